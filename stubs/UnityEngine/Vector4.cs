// Stand-in for the Unity engine's Vector4: homogeneous vectors for Matrix4x4 rows and columns.
using System;

namespace UnityEngine {
	[Serializable]
	public struct Vector4 {
		public float x, y, z, w;

		public Vector4(float _x, float _y, float _z, float _w) { x = _x; y = _y; z = _z; w = _w; }

		public float this[int _i] {
			get { return _i == 0 ? x : _i == 1 ? y : _i == 2 ? z : _i == 3 ? w : throw new IndexOutOfRangeException("Invalid Vector4 index!"); }
			set { if (_i == 0) x = value; else if (_i == 1) y = value; else if (_i == 2) z = value; else if (_i == 3) w = value; else throw new IndexOutOfRangeException("Invalid Vector4 index!"); }
		}

		public static implicit operator Vector4(Vector3 _v) { return new Vector4(_v.x, _v.y, _v.z, 0f); }
		public static implicit operator Vector3(Vector4 _v) { return new Vector3(_v.x, _v.y, _v.z); }

		public override string ToString() {
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
		}
	}
}
