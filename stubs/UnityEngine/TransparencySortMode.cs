// Stand-in for the Unity engine's TransparencySortMode: how a camera sorts transparent objects.
namespace UnityEngine {
	public enum TransparencySortMode {
		Orthographic = 2
	}
}
