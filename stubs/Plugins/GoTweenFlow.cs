// Replacement of GoKit's (prime31) GoTweenFlow: tweens that each start at their own time on one timeline.
public class GoTweenFlow : AbstractGoTweenCollection {
	public GoTweenFlow insert(float _startTime, AbstractGoTween _tween) {
		add(_startTime, _tween);
		return this;
	}
}
