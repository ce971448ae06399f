// Stand-in for the Unity engine's WheelCollider: a ray-cast wheel with a spring suspension, motor, brake and sideways grip.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class WheelCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f;
		public float suspensionDistance = 0.3f;
		public float motorTorque, brakeTorque, steerAngle;
		public WheelFrictionCurve forwardFriction = new WheelFrictionCurve { extremumSlip = 1f, extremumValue = 20000f, asymptoteSlip = 2f, asymptoteValue = 10000f, stiffness = 1f };
		public WheelFrictionCurve sidewaysFriction = new WheelFrictionCurve { extremumSlip = 1f, extremumValue = 20000f, asymptoteSlip = 2f, asymptoteValue = 10000f, stiffness = 1f };

		bool grounded;

		internal override Bounds localBounds { get { return new Bounds(center, Vector3.one * radius * 2f); } }

		public bool isGrounded { get { return grounded; } }

		public float rpm {
			get {
				Rigidbody body = attachedRigidbody;
				if (body == null) {
					return 0f;
				}
				Vector3 forward = Quaternion.AngleAxis(steerAngle, transform.up) * transform.forward;
				return Vector3.Dot(body.GetPointVelocity(transform.TransformPoint(center)), forward) / (2f * Mathf.PI * radius) * 60f;
			}
		}

		// One fixed step: find the ground under the wheel and push the body (suspension, motor, brake, sideways grip).
		internal void Step(Rigidbody _body, int _wheelCount, float _dt, List<Collider> _colliders) {
			Vector3 up = transform.up, pos = transform.TransformPoint(center);
			float reach = suspensionDistance + radius;
			RaycastHit rh = new RaycastHit();
			grounded = isLive && Physics.Cast(new Ray(pos + up * radius, -up), reach + radius, Physics.AllLayers, _body, false, _colliders, out rh);
			if (!grounded) {
				return;
			}
			float share = _body.mass / _wheelCount;
			float g = Physics.gravity.magnitude > 0f ? Physics.gravity.magnitude : 9.81f;
			// Unity takes the spring and damper from suspensionSpring; here they follow from the
			// body's mass share and suspensionDistance.
			float k = share * g / (0.5f * Math.Max(suspensionDistance, 0.1f));
			float damper = 1.4f * Mathf.Sqrt(k * share);
			Vector3 pv = _body.GetPointVelocity(pos);
			float support = Math.Max(0f, k * (reach - (rh.distance - radius)) - damper * Vector3.Dot(pv, up));
			_body.AddForceAtPosition(up * support, pos);

			Vector3 forward = Vector3.ProjectOnPlane(Quaternion.AngleAxis(steerAngle, up) * transform.forward, rh.normal).normalized;
			Vector3 sideways = Vector3.Cross(rh.normal, forward);
			float vf = Vector3.Dot(pv, forward), vs = Vector3.Dot(pv, sideways);
			// Only the stiffness of the friction curves is used, clamped to 0..1; the slip and
			// value points that shape grip in Unity are ignored.
			float grip = Mathf.Clamp01(forwardFriction.stiffness);
			float drive = motorTorque / radius * grip - Math.Sign(vf) * Math.Min(brakeTorque / radius * grip, Math.Abs(vf) * share / _dt);
			float lateral = -vs * share / _dt * 0.5f * Mathf.Clamp01(sidewaysFriction.stiffness);
			Vector3 com = _body.worldCenterOfMass;
			_body.AddForceAtPosition(forward * drive + sideways * lateral, pos + up * Vector3.Dot(com - pos, up));
		}
	}
}
