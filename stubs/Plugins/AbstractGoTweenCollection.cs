// Replacement of GoKit's (prime31) AbstractGoTweenCollection: tweens placed at start times and driven by the collection alone.
using System;
using System.Collections.Generic;

public abstract class AbstractGoTweenCollection : AbstractGoTween {
	protected List<float> startTimes = new List<float>();
	protected List<AbstractGoTween> tweens = new List<AbstractGoTween>();

	protected void add(float _startTime, AbstractGoTween _tween) {
		GoKitRunner.Remove(_tween);
		_tween.parent = this;
		startTimes.Add(_startTime);
		tweens.Add(_tween);
		duration = Math.Max(duration, _startTime + _tween.totalDuration);
	}

	protected override void apply(bool _done) {
		for (int i = 0; i < tweens.Count; i++) {
			AbstractGoTween tween = tweens[i];
			if (!tween.isDone && !tween.isDestroyed && totalElapsedTime >= startTimes[i])
				tween.goTo(_done ? float.PositiveInfinity : totalElapsedTime - startTimes[i]);
		}
	}

	internal override void reset() {
		base.reset();
		foreach (AbstractGoTween tween in tweens)
			tween.reset();
	}

	public override void destroy() {
		base.destroy();
		foreach (AbstractGoTween tween in tweens)
			tween.destroy();
	}
}
