// Stand-in for the Unity engine's Touch: one finger on the screen, as the host or a test puts it there through Input.SetTouches.
namespace UnityEngine {
	public struct Touch {
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}
}
