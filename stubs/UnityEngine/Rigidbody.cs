// Stand-in for the Unity engine's Rigidbody: a body that Physics.Simulate integrates (gravity, forces, torques, drag).
// A kinematic body is moved only by its transform: it keeps no velocity.
using System;

namespace UnityEngine {
	public class Rigidbody : Component {
		Vector3 linearVelocity, spin;
		bool kinematic;

		public Vector3 velocity { get { return linearVelocity; } set { if (!kinematic) linearVelocity = value; } }
		public Vector3 angularVelocity { get { return spin; } set { if (!kinematic) spin = value; } }
		public float mass = 1f;
		public float drag = 0f;
		public float angularDrag = 0.05f;
		public float maxAngularVelocity = 7f;
		public bool useGravity = true;
		public bool isKinematic {
			get { return kinematic; }
			set {
				if (value) {
					linearVelocity = spin = Vector3.zero;
				}
				kinematic = value;
			}
		}
		/// <summary>
		/// Unity works this out from the attached colliders unless it is set; here it stays at the
		/// body's origin (zero) until it is set.
		/// </summary>
		public Vector3 centerOfMass;

		Vector3 acceleration, torque, angularAcceleration;

		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

		public void AddForce(Vector3 _force, ForceMode _mode = ForceMode.Force) {
			switch (_mode) {
			case ForceMode.Force: acceleration += _force / mass; break;
			case ForceMode.Acceleration: acceleration += _force; break;
			case ForceMode.Impulse: velocity += _force / mass; break;
			case ForceMode.VelocityChange: velocity += _force; break;
			}
		}

		public void AddTorque(Vector3 _torque, ForceMode _mode = ForceMode.Force) {
			switch (_mode) {
			case ForceMode.Force: torque += _torque; break;
			case ForceMode.Acceleration: angularAcceleration += _torque; break;
			case ForceMode.Impulse: angularVelocity += InverseInertia(_torque); break;
			case ForceMode.VelocityChange: angularVelocity += _torque; break;
			}
		}

		public void AddRelativeTorque(Vector3 _torque, ForceMode _mode = ForceMode.Force) { AddTorque(transform.TransformDirection(_torque), _mode); }

		public void AddForceAtPosition(Vector3 _force, Vector3 _position, ForceMode _mode = ForceMode.Force) {
			AddForce(_force, _mode);
			AddTorque(Vector3.Cross(_position - worldCenterOfMass, _force), _mode);
		}

		public Vector3 GetPointVelocity(Vector3 _worldPoint) {
			return velocity + Vector3.Cross(angularVelocity, _worldPoint - worldCenterOfMass);
		}

		/// <summary>
		/// Unity applies MoveRotation at the next physics step, but here the rotation is set on the
		/// transform at once.
		/// </summary>
		public void MoveRotation(Quaternion _rotation) { transform.rotation = _rotation; }

		// Diagonal inertia of a solid box around the body's colliders, in the body's local axes.
		Vector3 InverseInertia(Vector3 _worldTorque) {
			Bounds lb = new Bounds();
			bool any = false;
			foreach (Collider c in GetComponentsInChildren<Collider>()) {
				if (c.isTrigger || c is WheelCollider || c.attachedRigidbody != this) {
					continue;
				}
				Bounds cb = c.localBounds;
				for (int i = 0; i < 8; i++) {
					Vector3 corner = new Vector3((i & 1) != 0 ? cb.max.x : cb.min.x, (i & 2) != 0 ? cb.max.y : cb.min.y, (i & 4) != 0 ? cb.max.z : cb.min.z);
					Vector3 p = transform.InverseTransformPoint(c.transform.TransformPoint(corner));
					if (any) {
						lb.Encapsulate(p);
					} else {
						lb = new Bounds(p, Vector3.zero);
						any = true;
					}
				}
			}
			Vector3 s = any ? lb.size : Vector3.one;
			Vector3 inertia = new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (mass / 12f);
			Vector3 local = transform.InverseTransformDirection(_worldTorque);
			return transform.TransformDirection(new Vector3(local.x / Math.Max(inertia.x, 1e-4f), local.y / Math.Max(inertia.y, 1e-4f), local.z / Math.Max(inertia.z, 1e-4f)));
		}

		/// <summary>
		/// No body ever sleeps here, unlike in Unity, so a body at rest is still integrated on each
		/// step.
		/// </summary>
		internal void Integrate(float _dt) {
			if (!isKinematic) {
				if (useGravity) {
					velocity += Physics.gravity * _dt;
				}
				velocity += acceleration * _dt;
				angularVelocity += (InverseInertia(torque) + angularAcceleration) * _dt;
				velocity *= Mathf.Clamp01(1f - drag * _dt);
				angularVelocity = Vector3.ClampMagnitude(angularVelocity * Mathf.Clamp01(1f - angularDrag * _dt), maxAngularVelocity);
				Vector3 com = worldCenterOfMass;
				float angle = angularVelocity.magnitude * _dt;
				Quaternion dq = angle > 0f ? Quaternion.AngleAxis(angle * Mathf.Rad2Deg, angularVelocity) : Quaternion.identity;
				transform.rotation = dq * transform.rotation;
				transform.position = com + dq * (transform.position - com) + velocity * _dt;
			}
			acceleration = torque = angularAcceleration = Vector3.zero;
		}
	}
}
