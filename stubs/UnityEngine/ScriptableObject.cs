// Stand-in for the Unity engine's ScriptableObject: a data asset that is not in the scene.
namespace UnityEngine {
	public class ScriptableObject : Object {
	}
}
