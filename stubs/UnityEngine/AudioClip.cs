// Stand-in for the Unity engine's AudioClip: a sound asset, silent; it lasts `length` seconds (1 s for a blank placeholder).
namespace UnityEngine {
	public class AudioClip : Object {
		public float length = 1f;
	}
}
