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

		public void SetNormalAndPosition(Vector3 _normal, Vector3 _point) {
			m_Normal = _normal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, _point);
		}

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
