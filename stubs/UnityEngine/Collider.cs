// Stand-in for the Unity engine's Collider: a shape (its local box) for raycasts, triggers and contacts.
using System;

namespace UnityEngine {
	public class Collider : Component {
		public bool enabled = true;
		public bool isTrigger;

		// The shape's box in the collider's own space; a bare Collider is a point.
		internal virtual Bounds localBounds { get { return new Bounds(Vector3.zero, Vector3.zero); } }

		internal bool isLive { get { return enabled && gameObject.activeInHierarchy; } }

		public Bounds bounds {
			get {
				Matrix4x4 m = transform.localToWorldMatrix;
				Bounds lb = localBounds;
				Vector3 lo = lb.min, hi = lb.max;
				Bounds b = new Bounds(m.MultiplyPoint3x4(lo), Vector3.zero);
				for (int i = 1; i < 8; i++) {
					b.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
				}
				return b;
			}
		}

		public Rigidbody attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) {
						return rb;
					}
				}
				return null;
			}
		}

		// Ray against the oriented local box; a ray starting inside the shape does not hit it (as in Unity).
		public bool Raycast(Ray _ray, out RaycastHit _hit, float _maxDistance) {
			_hit = new RaycastHit();
			if (!isLive) {
				return false;
			}
			Matrix4x4 toLocal = transform.worldToLocalMatrix;
			Vector3 o = toLocal.MultiplyPoint3x4(_ray.origin), d = toLocal.MultiplyVector(_ray.direction);
			Bounds lb = localBounds;
			Vector3 lo = lb.min, hi = lb.max;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			float side = 0f;
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(d[i]) < 1e-9f) {
					if (o[i] < lo[i] || o[i] > hi[i]) {
						return false;
					}
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				if (Math.Min(t1, t2) > tmin) {
					tmin = Math.Min(t1, t2);
					axis = i;
					side = t1 < t2 ? -1f : 1f;
				}
				tmax = Math.Min(tmax, Math.Max(t1, t2));
			}
			if (axis < 0 || tmin > tmax || tmin < 0f || tmin > _maxDistance) {
				return false;
			}
			Vector3 n = Vector3.zero;
			n[axis] = side;
			_hit.point = _ray.GetPoint(tmin);
			_hit.normal = new Vector3(toLocal.m00 * n.x + toLocal.m10 * n.y + toLocal.m20 * n.z,
				toLocal.m01 * n.x + toLocal.m11 * n.y + toLocal.m21 * n.z,
				toLocal.m02 * n.x + toLocal.m12 * n.y + toLocal.m22 * n.z).normalized;
			_hit.distance = tmin;
			_hit.collider = this;
			return true;
		}
	}
}
