// Replacement of GoKit's (prime31) AbstractGoTween: time, iterations, state and callbacks shared by tweens, chains and flows.
using System;

public abstract class AbstractGoTween {
	public float duration;
	public int iterations = 1;
	public GoLoopType loopType = GoLoopType.RestartFromBeginning;
	public GoUpdateType updateType = Go.defaultUpdateType;
	public float totalElapsedTime;
	public bool isDone;
	public bool isDestroyed;

	internal AbstractGoTween parent;
	private bool started;
	protected Action<AbstractGoTween> onStartHandler;
	protected Action<AbstractGoTween> onCompleteHandler;

	public float totalDuration {
		get { return iterations < 0 ? float.PositiveInfinity : duration * iterations; }
	}

	public void play() {
		if (!isDestroyed && parent == null)
			GoKitRunner.Add(this);
	}

	/// <summary>
	/// _skipDelay is ignored in this stub, which has no delay; GoKit's restart waits out the
	/// tween's delay again when it is false.
	/// </summary>
	public void restart(bool _skipDelay = true) {
		reset();
		play();
	}

	public virtual void destroy() {
		isDestroyed = true;
		GoKitRunner.Remove(this);
	}

	public void setOnCompleteHandler(Action<AbstractGoTween> _onComplete) {
		onCompleteHandler = _onComplete;
	}

	public void setUpdateType(GoUpdateType _updateType) {
		updateType = _updateType;
	}

	internal virtual void reset() {
		totalElapsedTime = 0;
		isDone = false;
		started = false;
	}

	// Advances the tween by _dt seconds; true when it has stopped (done or destroyed).
	internal bool update(float _dt) {
		if (isDestroyed || isDone)
			return true;
		return goTo(totalElapsedTime + _dt);
	}

	internal bool goTo(float _time) {
		totalElapsedTime = Math.Min(_time, totalDuration);
		if (!started) {
			started = true;
			begin();
			if (onStartHandler != null)
				onStartHandler(this);
		}
		if (isDestroyed)
			return true;
		bool done = totalElapsedTime >= totalDuration;
		apply(done);
		if (done && !isDestroyed) {
			isDone = true;
			if (onCompleteHandler != null)
				onCompleteHandler(this);
		}
		return done || isDestroyed;
	}

	protected virtual void begin() {
	}

	protected abstract void apply(bool _done);
}
