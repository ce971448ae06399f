// Stand-in for the Unity engine's Bounds: an axis-aligned box (center and extents) with ray and overlap tests.
using System;

namespace UnityEngine {
	public struct Bounds {
		Vector3 m_Center, m_Extents;

		public Bounds(Vector3 _center, Vector3 _size) {
			m_Center = _center;
			m_Extents = _size * 0.5f;
		}

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
		public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
		public Vector3 min { get { return m_Center - m_Extents; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return m_Center + m_Extents; } set { SetMinMax(min, value); } }

		public void SetMinMax(Vector3 _min, Vector3 _max) {
			m_Extents = (_max - _min) * 0.5f;
			m_Center = _min + m_Extents;
		}

		public void Encapsulate(Vector3 _p) { SetMinMax(Vector3.Min(min, _p), Vector3.Max(max, _p)); }
		public void Encapsulate(Bounds _b) {
			Encapsulate(_b.min);
			Encapsulate(_b.max);
		}

		public bool Contains(Vector3 _p) {
			Vector3 lo = min, hi = max;
			return _p.x >= lo.x && _p.x <= hi.x && _p.y >= lo.y && _p.y <= hi.y && _p.z >= lo.z && _p.z <= hi.z;
		}

		public bool Intersects(Bounds _b) {
			Vector3 lo = min, hi = max, blo = _b.min, bhi = _b.max;
			return lo.x <= bhi.x && hi.x >= blo.x && lo.y <= bhi.y && hi.y >= blo.y && lo.z <= bhi.z && hi.z >= blo.z;
		}

		public bool IntersectRay(Ray _ray) {
			float d;
			return IntersectRay(_ray, out d);
		}

		// Slab test; the distance is negative when the ray starts inside.
		public bool IntersectRay(Ray _ray, out float _distance) {
			Vector3 lo = min, hi = max, o = _ray.origin, dir = _ray.direction;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(dir[i]) < 1e-9f) {
					if (o[i] < lo[i] || o[i] > hi[i]) {
						_distance = 0f;
						return false;
					}
				} else {
					float t1 = (lo[i] - o[i]) / dir[i], t2 = (hi[i] - o[i]) / dir[i];
					tmin = Math.Max(tmin, Math.Min(t1, t2));
					tmax = Math.Min(tmax, Math.Max(t1, t2));
				}
			}
			_distance = tmin;
			return tmax >= tmin && tmax >= 0f;
		}

		public override string ToString() { return "Center: " + m_Center + ", Extents: " + m_Extents; }
	}
}
