// Stand-in for the Unity engine's Screen: the size of the (virtual) screen, settable by the host or a test.
namespace UnityEngine {
	public static class Screen {
		public static int width = 1280;
		public static int height = 720;
	}
}
