// Stand-in for the Unity engine's BoxCollider: a box (center, size) in the object's local space.
using System;

namespace UnityEngine {
	public class BoxCollider : Collider {
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override Bounds localBounds { get { return new Bounds(center, size); } }
	}
}
