// Stand-in for the Unity engine's PrimitiveType: the shapes GameObject.CreatePrimitive builds.
namespace UnityEngine {
	public enum PrimitiveType {
		Cube = 3
	}
}
