// Replacement of GoKit's (prime31) GoEaseType: the easing curves the game uses.
public enum GoEaseType {
	Linear,
	SineOut,
	QuadIn,
	QuadOut,
	CubicOut,
	QuintOut,
	QuintInOut,
	ExpoIn,
	ExpoOut,
	BackIn,
	BounceOut,
	BounceInOut
}
