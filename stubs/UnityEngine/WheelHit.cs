// Stand-in for the Unity engine's WheelHit: the ground contact of a WheelCollider.
using System;

namespace UnityEngine {
	public struct WheelHit {
		public Vector3 point;
		public Vector3 normal;
		public float force;
		public Collider collider;
	}
}
