// Stand-in for the Unity engine's Texture: an image's size; no pixels are drawn.
namespace UnityEngine {
	public class Texture : Object {
		public int width;
		public int height;
	}
}
