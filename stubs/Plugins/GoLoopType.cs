// Replacement of GoKit's (prime31) GoLoopType: how a tween with several iterations repeats.
public enum GoLoopType {
	RestartFromBeginning,
	PingPong
}
