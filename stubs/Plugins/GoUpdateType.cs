// Replacement of GoKit's (prime31) GoUpdateType: which clock advances a tween.
public enum GoUpdateType {
	Update,
	TimeScaleIndependentUpdate
}
