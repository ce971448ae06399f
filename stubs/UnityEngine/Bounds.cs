// Stand-in for the Unity engine's Bounds: an axis-aligned box (center and extents) with an overlap test.
namespace UnityEngine {
	/// <summary>
	/// Box maths only: unlike Unity's Bounds, it has no Contains, Expand, IntersectRay,
	/// Encapsulate(Bounds) or equality operators.
	/// </summary>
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

		public bool Intersects(Bounds _b) {
			Vector3 lo = min, hi = max, blo = _b.min, bhi = _b.max;
			return lo.x <= bhi.x && hi.x >= blo.x && lo.y <= bhi.y && hi.y >= blo.y && lo.z <= bhi.z && hi.z >= blo.z;
		}

		public override string ToString() { return "Center: " + m_Center + ", Extents: " + m_Extents; }
	}
}
