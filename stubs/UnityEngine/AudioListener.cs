// Stand-in for the Unity engine's AudioListener: the ears of the scene; only the global volume and pause are kept.
namespace UnityEngine {
	public class AudioListener : Behaviour {
		public static float volume = 1f;
		public static bool pause;
	}
}
