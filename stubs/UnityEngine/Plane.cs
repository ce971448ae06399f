// Stand-in for the Unity engine's Plane: normal and distance, ray intersection like Unity's.
using System;

namespace UnityEngine {
	public struct Plane {
		Vector3 m_Normal;
		float m_Distance;

		public Plane(Vector3 _normal, Vector3 _point) {
			m_Normal = _normal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, _point);
		}

		public Plane(Vector3 _normal, float _d) {
			m_Normal = _normal.normalized;
			m_Distance = _d;
		}

		public Plane(Vector3 _a, Vector3 _b, Vector3 _c) {
			m_Normal = Vector3.Cross(_b - _a, _c - _a).normalized;
			m_Distance = -Vector3.Dot(m_Normal, _a);
		}

		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }

		public void SetNormalAndPosition(Vector3 _normal, Vector3 _point) {
			m_Normal = _normal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, _point);
		}

		public float GetDistanceToPoint(Vector3 _p) { return Vector3.Dot(m_Normal, _p) + m_Distance; }
		public bool GetSide(Vector3 _p) { return GetDistanceToPoint(_p) > 0f; }

		public bool Raycast(Ray _ray, out float _enter) {
			float vdot = Vector3.Dot(_ray.direction, m_Normal);
			float ndot = -Vector3.Dot(_ray.origin, m_Normal) - m_Distance;
			if (Mathf.Approximately(vdot, 0f)) {
				_enter = 0f;
				return false;
			}
			_enter = ndot / vdot;
			return _enter > 0f;
		}
	}
}
