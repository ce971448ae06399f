// Replacement of GoKit's (prime31) Go: starts tweens; GoKitRunner advances them each frame.
public static class Go {
	public static GoUpdateType defaultUpdateType = GoUpdateType.Update;

	public static GoTween to(object _target, float _duration, GoTweenConfig _config) {
		GoTween tween = new GoTween(_target, _duration, _config);
		tween.play();
		return tween;
	}
}
