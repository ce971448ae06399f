// Stand-in for the Unity engine's KeyCode (Unity's values): the keys the host or a test can press.
namespace UnityEngine {
	public enum KeyCode {
		Escape = 27,
		A = 97, D = 100, H = 104, S = 115, W = 119,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276
	}
}
