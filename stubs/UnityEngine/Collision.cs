// Stand-in for the Unity engine's Collision: the other side of a contact, passed to OnCollisionEnter/Exit.
using System;

namespace UnityEngine {
	public class Collision {
		public Vector3 relativeVelocity;
		public Collider collider;
	}
}
