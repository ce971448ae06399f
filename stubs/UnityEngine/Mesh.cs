// Stand-in for the Unity engine's Mesh: a shape asset, known by its name; no vertices are kept.
namespace UnityEngine {
	public class Mesh : Object {
	}
}
