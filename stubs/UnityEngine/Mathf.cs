// Stand-in for the Unity engine's Mathf: float math helpers with Unity's semantics (clamped Lerp, Sign(0) = 1, banker's Round).
using System;

namespace UnityEngine {
	public static class Mathf {
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public static readonly float Epsilon = float.Epsilon;

		public static float Sin(float _f) { return (float)Math.Sin(_f); }
		public static float Cos(float _f) { return (float)Math.Cos(_f); }
		public static float Tan(float _f) { return (float)Math.Tan(_f); }
		public static float Atan(float _f) { return (float)Math.Atan(_f); }
		public static float Atan2(float _y, float _x) { return (float)Math.Atan2(_y, _x); }
		public static float Sqrt(float _f) { return (float)Math.Sqrt(_f); }
		public static float Abs(float _f) { return Math.Abs(_f); }
		public static float Min(float _a, float _b) { return _a < _b ? _a : _b; }
		public static int Min(int _a, int _b) { return _a < _b ? _a : _b; }
		public static float Max(float _a, float _b) { return _a > _b ? _a : _b; }
		public static int Max(int _a, int _b) { return _a > _b ? _a : _b; }
		public static float Sign(float _f) { return _f >= 0f ? 1f : -1f; }
		public static float Floor(float _f) { return (float)Math.Floor(_f); }
		public static int FloorToInt(float _f) { return (int)Math.Floor(_f); }
		public static int CeilToInt(float _f) { return (int)Math.Ceiling(_f); }
		public static int RoundToInt(float _f) { return (int)Math.Round(_f); }

		public static float Clamp(float _v, float _min, float _max) { return _v < _min ? _min : _v > _max ? _max : _v; }
		public static int Clamp(int _v, int _min, int _max) { return _v < _min ? _min : _v > _max ? _max : _v; }
		public static float Clamp01(float _v) { return _v < 0f ? 0f : _v > 1f ? 1f : _v; }

		public static float Lerp(float _a, float _b, float _t) { return _a + (_b - _a) * Clamp01(_t); }
		public static float LerpAngle(float _a, float _b, float _t) {
			float delta = Repeat(_b - _a, 360f);
			if (delta > 180f) {
				delta -= 360f;
			}
			return _a + delta * Clamp01(_t);
		}
		/// <summary>
		/// Unity clamps this result into [0, _length]; this stub does not clamp, so float rounding
		/// can leave the result slightly outside that range.
		/// </summary>
		public static float Repeat(float _t, float _length) { return _t - Floor(_t / _length) * _length; }
		public static bool Approximately(float _a, float _b) {
			return Math.Abs(_b - _a) < Math.Max(1e-6f * Math.Max(Math.Abs(_a), Math.Abs(_b)), Epsilon * 8f);
		}
	}
}
