// Stand-in for the Unity engine's MeshFilter: holds the mesh its renderer draws.
namespace UnityEngine {
	public class MeshFilter : Component {
		public Mesh sharedMesh;
	}
}
