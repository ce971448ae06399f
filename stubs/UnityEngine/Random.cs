// Stand-in for the Unity engine's Random: a reseedable generator (Random.seed = n makes runs repeatable).
using System;

namespace UnityEngine {
	public static class Random {
		static int currentSeed = Environment.TickCount;
		static System.Random rnd = new System.Random(currentSeed);

		public static int seed {
			get { return currentSeed; }
			set { currentSeed = value; rnd = new System.Random(value); }
		}

		public static float value { get { return (float)rnd.NextDouble(); } }

		/// <summary>
		/// Unlike Unity, whose float Range can return _max, this one never does, because NextDouble
		/// stays below 1; value likewise never reaches 1 here.
		/// </summary>
		public static float Range(float _min, float _max) { return _min + (_max - _min) * (float)rnd.NextDouble(); }
		public static int Range(int _min, int _max) { return _min < _max ? rnd.Next(_min, _max) : _min; }

		public static Vector3 insideUnitSphere {
			get {
				Vector3 v;
				do {
					v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				} while (v.sqrMagnitude > 1f);
				return v;
			}
		}

		public static Vector3 onUnitSphere {
			get {
				Vector3 v;
				do {
					v = insideUnitSphere;
				} while (v.sqrMagnitude < 1e-4f);
				return v.normalized;
			}
		}

		public static Quaternion rotation {
			get {
				float u1 = value, u2 = value * 2f * Mathf.PI, u3 = value * 2f * Mathf.PI;
				float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
				return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
			}
		}
	}
}
