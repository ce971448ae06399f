// Stand-in for the Unity engine's Touch: one finger on the screen, as the host or a test puts it there through Input.SetTouches.
namespace UnityEngine {
	public struct Touch {
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public float deltaTime;
		public int tapCount;
		public TouchPhase phase;

		public Touch(int _fingerId, Vector2 _position, TouchPhase _phase) {
			fingerId = _fingerId;
			position = _position;
			deltaPosition = Vector2.zero;
			deltaTime = 0f;
			tapCount = 1;
			phase = _phase;
		}
	}
}
