// Stand-in for the Unity engine's TextureFormat (Unity's values): how a texture stores its pixels.
namespace UnityEngine {
	public enum TextureFormat {
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}
}
