// Stand-in for the Unity engine's Gizmos: editor debug drawing; keeps colour and matrix, draws nothing.
using System;

namespace UnityEngine {
	public static class Gizmos {
		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;

		public static void DrawLine(Vector3 _from, Vector3 _to) { }
		public static void DrawRay(Vector3 _from, Vector3 _direction) { }
		public static void DrawWireCube(Vector3 _center, Vector3 _size) { }
		public static void DrawWireSphere(Vector3 _center, float _radius) { }
	}
}
