// Stand-in for the Unity engine's Renderer: keeps its switch and materials (material gives the renderer its own copy, as in Unity); draws nothing.
namespace UnityEngine {
	public class Renderer : Component {
		public bool enabled = true;
		/// <summary>
		/// A new renderer starts with a Diffuse material here; one that Unity's AddComponent makes
		/// has no material.
		/// </summary>
		public Material sharedMaterial = new Material(Shader.Find("Diffuse"));

		bool ownMaterial;

		public Material material {
			get {
				if (!ownMaterial && sharedMaterial != null) {
					sharedMaterial = new Material(sharedMaterial);
					ownMaterial = true;
				}
				return sharedMaterial;
			}
			set {
				sharedMaterial = value;
				ownMaterial = true;
			}
		}

		// Without meshes: a unit box around the object, scaled as it is.
		public Bounds bounds {
			get {
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}
	}
}
