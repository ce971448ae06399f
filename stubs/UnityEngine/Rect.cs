// Stand-in for the Unity engine's Rect: a 2D rectangle (camera viewports, pixel areas, slider limits).
using System;

namespace UnityEngine {
	[Serializable]
	public struct Rect {
		public float x, y, width, height;

		public Rect(float _x, float _y, float _width, float _height) { x = _x; y = _y; width = _width; height = _height; }

		public float xMin { get { return x; } set { float xm = xMax; x = value; width = xm - x; } }
		public float yMin { get { return y; } set { float ym = yMax; y = value; height = ym - y; } }
		public float xMax { get { return x + width; } set { width = value - x; } }
		public float yMax { get { return y + height; } set { height = value - y; } }
		public Vector2 center {
			get { return new Vector2(x + width / 2f, y + height / 2f); }
			set { x = value.x - width / 2f; y = value.y - height / 2f; }
		}

		public bool Contains(Vector2 _p) { return _p.x >= xMin && _p.x < xMax && _p.y >= yMin && _p.y < yMax; }

		public static bool operator ==(Rect _a, Rect _b) { return _a.x == _b.x && _a.y == _b.y && _a.width == _b.width && _a.height == _b.height; }
		public static bool operator !=(Rect _a, Rect _b) { return !(_a == _b); }

		public override bool Equals(object _other) { return _other is Rect && this == (Rect)_other; }
		public override int GetHashCode() { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }
		public override string ToString() {
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
		}
	}
}
