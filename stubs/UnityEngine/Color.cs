// Stand-in for the Unity engine's Color: RGBA floats with Unity's named colours.
using System;

namespace UnityEngine {
	[Serializable]
	public struct Color {
		public float r, g, b, a;

		public Color(float _r, float _g, float _b, float _a) { r = _r; g = _g; b = _b; a = _a; }
		public Color(float _r, float _g, float _b) { r = _r; g = _g; b = _b; a = 1f; }

		public static Color red { get { return new Color(1f, 0f, 0f); } }
		public static Color green { get { return new Color(0f, 1f, 0f); } }
		public static Color blue { get { return new Color(0f, 0f, 1f); } }
		public static Color white { get { return new Color(1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f); } }
		public static Color yellow { get { return new Color(1f, 235f / 255f, 4f / 255f); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f); } }

		/// <summary>
		/// Compares exactly, float by float, whereas Unity compares colours as Vector4s and counts
		/// very small differences as equal.
		/// </summary>
		public static bool operator ==(Color _x, Color _y) { return _x.r == _y.r && _x.g == _y.g && _x.b == _y.b && _x.a == _y.a; }
		public static bool operator !=(Color _x, Color _y) { return !(_x == _y); }

		public override bool Equals(object _other) { return _other is Color && this == (Color)_other; }
		public override int GetHashCode() { return r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1); }
		public override string ToString() {
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
		}
	}
}
