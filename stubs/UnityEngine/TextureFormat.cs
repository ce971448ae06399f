// Stand-in for the Unity engine's TextureFormat (Unity's values): how a texture stores its pixels.
namespace UnityEngine {
	public enum TextureFormat {
		RGB24 = 3,
		RGBA32 = 4
	}
}
