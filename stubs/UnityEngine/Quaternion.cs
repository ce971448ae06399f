// Stand-in for the Unity engine's Quaternion: rotations with Unity's conventions (Euler order Z, X, Y; left-handed).
using System;

namespace UnityEngine {
	[Serializable]
	public struct Quaternion {
		public float x, y, z, w;

		public Quaternion(float _x, float _y, float _z, float _w) { x = _x; y = _y; z = _z; w = _w; }

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public Vector3 eulerAngles {
			get {
				float m12 = 2f * (y * z - w * x);
				float ex, ey, ez;
				if (Math.Abs(m12) < 0.99999f) {
					ex = (float)Math.Asin(-m12);
					ey = (float)Math.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y));
					ez = (float)Math.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z));
				} else {
					ex = m12 < 0f ? Mathf.PI * 0.5f : -Mathf.PI * 0.5f;
					ey = (float)Math.Atan2(-2f * (x * z - w * y), 1f - 2f * (y * y + z * z));
					ez = 0f;
				}
				return new Vector3(Mathf.Repeat(ex * Mathf.Rad2Deg, 360f), Mathf.Repeat(ey * Mathf.Rad2Deg, 360f), Mathf.Repeat(ez * Mathf.Rad2Deg, 360f));
			}
			set { this = Euler(value); }
		}

		public static Quaternion AngleAxis(float _angle, Vector3 _axis) {
			Vector3 n = _axis.normalized;
			float half = _angle * Mathf.Deg2Rad * 0.5f;
			float s = (float)Math.Sin(half);
			return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
		}

		public static Quaternion Euler(float _x, float _y, float _z) {
			return AngleAxis(_y, Vector3.up) * AngleAxis(_x, Vector3.right) * AngleAxis(_z, Vector3.forward);
		}
		public static Quaternion Euler(Vector3 _euler) { return Euler(_euler.x, _euler.y, _euler.z); }

		public static Quaternion LookRotation(Vector3 _forward) { return LookRotation(_forward, Vector3.up); }
		public static Quaternion LookRotation(Vector3 _forward, Vector3 _up) {
			Vector3 f = _forward.normalized;
			if (f.sqrMagnitude < 1e-10f) {
				return identity;
			}
			Vector3 r = Vector3.Cross(_up, f);
			if (r.sqrMagnitude < 1e-10f) {
				return FromToRotation(Vector3.forward, f);
			}
			r.Normalize();
			Vector3 u = Vector3.Cross(f, r);
			return FromBasis(r, u, f);
		}

		static Quaternion FromBasis(Vector3 _r, Vector3 _u, Vector3 _f) {
			float trace = _r.x + _u.y + _f.z;
			Quaternion q;
			if (trace > 0f) {
				float s = (float)Math.Sqrt(trace + 1f) * 2f;
				q = new Quaternion((_u.z - _f.y) / s, (_f.x - _r.z) / s, (_r.y - _u.x) / s, 0.25f * s);
			} else if (_r.x > _u.y && _r.x > _f.z) {
				float s = (float)Math.Sqrt(1f + _r.x - _u.y - _f.z) * 2f;
				q = new Quaternion(0.25f * s, (_u.x + _r.y) / s, (_f.x + _r.z) / s, (_u.z - _f.y) / s);
			} else if (_u.y > _f.z) {
				float s = (float)Math.Sqrt(1f + _u.y - _r.x - _f.z) * 2f;
				q = new Quaternion((_u.x + _r.y) / s, 0.25f * s, (_f.y + _u.z) / s, (_f.x - _r.z) / s);
			} else {
				float s = (float)Math.Sqrt(1f + _f.z - _r.x - _u.y) * 2f;
				q = new Quaternion((_f.x + _r.z) / s, (_f.y + _u.z) / s, 0.25f * s, (_r.y - _u.x) / s);
			}
			return Normalize(q);
		}

		public static Quaternion FromToRotation(Vector3 _from, Vector3 _to) {
			Vector3 a = _from.normalized, b = _to.normalized;
			float d = Vector3.Dot(a, b);
			if (d < -0.999999f) {
				Vector3 axis = Vector3.Cross(Vector3.right, a);
				if (axis.sqrMagnitude < 1e-6f) {
					axis = Vector3.Cross(Vector3.up, a);
				}
				return AngleAxis(180f, axis);
			}
			Vector3 c = Vector3.Cross(a, b);
			return Normalize(new Quaternion(c.x, c.y, c.z, 1f + d));
		}

		public static Quaternion Inverse(Quaternion _q) { return new Quaternion(-_q.x, -_q.y, -_q.z, _q.w); }
		public static float Dot(Quaternion _a, Quaternion _b) { return _a.x * _b.x + _a.y * _b.y + _a.z * _b.z + _a.w * _b.w; }

		public static float Angle(Quaternion _a, Quaternion _b) {
			float d = Math.Min(Math.Abs(Dot(_a, _b)), 1f);
			return d > 1f - 1e-6f ? 0f : (float)Math.Acos(d) * 2f * Mathf.Rad2Deg;
		}

		public static Quaternion Lerp(Quaternion _a, Quaternion _b, float _t) {
			_t = Mathf.Clamp01(_t);
			float sign = Dot(_a, _b) < 0f ? -1f : 1f;
			return Normalize(new Quaternion(_a.x + (sign * _b.x - _a.x) * _t, _a.y + (sign * _b.y - _a.y) * _t, _a.z + (sign * _b.z - _a.z) * _t, _a.w + (sign * _b.w - _a.w) * _t));
		}

		static Quaternion Normalize(Quaternion _q) {
			float mag = (float)Math.Sqrt(Dot(_q, _q));
			return mag < Mathf.Epsilon ? identity : new Quaternion(_q.x / mag, _q.y / mag, _q.z / mag, _q.w / mag);
		}

		public static Quaternion operator *(Quaternion _a, Quaternion _b) {
			return new Quaternion(
				_a.w * _b.x + _a.x * _b.w + _a.y * _b.z - _a.z * _b.y,
				_a.w * _b.y + _a.y * _b.w + _a.z * _b.x - _a.x * _b.z,
				_a.w * _b.z + _a.z * _b.w + _a.x * _b.y - _a.y * _b.x,
				_a.w * _b.w - _a.x * _b.x - _a.y * _b.y - _a.z * _b.z);
		}

		public static Vector3 operator *(Quaternion _q, Vector3 _v) {
			Vector3 u = new Vector3(_q.x, _q.y, _q.z);
			Vector3 t = 2f * Vector3.Cross(u, _v);
			return _v + _q.w * t + Vector3.Cross(u, t);
		}

		public static bool operator ==(Quaternion _a, Quaternion _b) { return Dot(_a, _b) > 0.999999f; }
		public static bool operator !=(Quaternion _a, Quaternion _b) { return !(_a == _b); }

		/// <summary>
		/// Unlike Unity, whose Equals compares the four components exactly, this Equals uses the
		/// approximate == above. Two quaternions whose dot product is above 0.999999, such as q and
		/// -q, count as equal here even though their components differ.
		/// </summary>
		public override bool Equals(object _other) { return _other is Quaternion && this == (Quaternion)_other; }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }
		public override string ToString() {
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
		}
	}
}
