// Stand-in for the Unity engine's Vector3: left-handed 3D vector math with Unity's conventions.
using System;

namespace UnityEngine {
	[Serializable]
	public struct Vector3 {
		public const float kEpsilon = 1e-5f;
		public float x, y, z;

		public Vector3(float _x, float _y, float _z) { x = _x; y = _y; z = _z; }

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
		public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }

		public float this[int _i] {
			get { return _i == 0 ? x : _i == 1 ? y : _i == 2 ? z : throw new IndexOutOfRangeException("Invalid Vector3 index!"); }
			set { if (_i == 0) x = value; else if (_i == 1) y = value; else if (_i == 2) z = value; else throw new IndexOutOfRangeException("Invalid Vector3 index!"); }
		}

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
		public Vector3 normalized { get { Vector3 v = this; v.Normalize(); return v; } }

		public void Normalize() {
			float mag = magnitude;
			if (mag > kEpsilon) {
				x /= mag; y /= mag; z /= mag;
			} else {
				x = y = z = 0f;
			}
		}

		public void Set(float _x, float _y, float _z) { x = _x; y = _y; z = _z; }

		public static float Dot(Vector3 _a, Vector3 _b) { return _a.x * _b.x + _a.y * _b.y + _a.z * _b.z; }
		public static Vector3 Cross(Vector3 _a, Vector3 _b) {
			return new Vector3(_a.y * _b.z - _a.z * _b.y, _a.z * _b.x - _a.x * _b.z, _a.x * _b.y - _a.y * _b.x);
		}
		public static Vector3 Lerp(Vector3 _a, Vector3 _b, float _t) {
			_t = Mathf.Clamp01(_t);
			return new Vector3(_a.x + (_b.x - _a.x) * _t, _a.y + (_b.y - _a.y) * _t, _a.z + (_b.z - _a.z) * _t);
		}
		public static Vector3 MoveTowards(Vector3 _current, Vector3 _target, float _maxDelta) {
			Vector3 d = _target - _current;
			float mag = d.magnitude;
			if (mag <= _maxDelta || mag == 0f) {
				return _target;
			}
			return _current + d / mag * _maxDelta;
		}
		public static Vector3 Project(Vector3 _v, Vector3 _normal) {
			float sqr = Dot(_normal, _normal);
			return sqr < Mathf.Epsilon ? zero : _normal * Dot(_v, _normal) / sqr;
		}
		public static Vector3 ProjectOnPlane(Vector3 _v, Vector3 _normal) { return _v - Project(_v, _normal); }
		public static Vector3 ClampMagnitude(Vector3 _v, float _max) {
			return _v.sqrMagnitude > _max * _max ? _v.normalized * _max : _v;
		}
		public static Vector3 Min(Vector3 _a, Vector3 _b) { return new Vector3(Math.Min(_a.x, _b.x), Math.Min(_a.y, _b.y), Math.Min(_a.z, _b.z)); }
		public static Vector3 Max(Vector3 _a, Vector3 _b) { return new Vector3(Math.Max(_a.x, _b.x), Math.Max(_a.y, _b.y), Math.Max(_a.z, _b.z)); }

		public static Vector3 operator +(Vector3 _a, Vector3 _b) { return new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z); }
		public static Vector3 operator -(Vector3 _a, Vector3 _b) { return new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z); }
		public static Vector3 operator -(Vector3 _a) { return new Vector3(-_a.x, -_a.y, -_a.z); }
		public static Vector3 operator *(Vector3 _a, float _d) { return new Vector3(_a.x * _d, _a.y * _d, _a.z * _d); }
		public static Vector3 operator *(float _d, Vector3 _a) { return new Vector3(_a.x * _d, _a.y * _d, _a.z * _d); }
		public static Vector3 operator /(Vector3 _a, float _d) { return new Vector3(_a.x / _d, _a.y / _d, _a.z / _d); }
		public static bool operator ==(Vector3 _a, Vector3 _b) { return (_a - _b).sqrMagnitude < kEpsilon * kEpsilon; }
		public static bool operator !=(Vector3 _a, Vector3 _b) { return !(_a == _b); }

		public override bool Equals(object _other) {
			return _other is Vector3 && x.Equals(((Vector3)_other).x) && y.Equals(((Vector3)_other).y) && z.Equals(((Vector3)_other).z);
		}
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
		public override string ToString() {
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}
}
