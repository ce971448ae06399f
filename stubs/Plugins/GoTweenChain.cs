// Replacement of GoKit's (prime31) GoTweenChain: tweens played one after another.
public class GoTweenChain : AbstractGoTweenCollection {
	public GoTweenChain append(AbstractGoTween _tween) {
		add(duration, _tween);
		return this;
	}
}
