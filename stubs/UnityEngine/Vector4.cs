// Stand-in for the Unity engine's Vector4: homogeneous vectors for Matrix4x4 rows and columns.
using System;

namespace UnityEngine {
	[Serializable]
	public struct Vector4 {
		public float x, y, z, w;

		public Vector4(float _x, float _y, float _z, float _w) { x = _x; y = _y; z = _z; w = _w; }

		public override string ToString() {
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
		}
	}
}
