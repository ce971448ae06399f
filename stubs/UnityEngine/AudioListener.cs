// Stand-in for the Unity engine's AudioListener: the ears of the scene; nothing is kept.
namespace UnityEngine {
	public class AudioListener : Behaviour {
	}
}
