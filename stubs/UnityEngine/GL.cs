// Stand-in for the Unity engine's GL: low-level rendering state; nothing is rendered.
using System;

namespace UnityEngine {
	public static class GL {
		public static void SetRevertBackfacing(bool _revertBackFaces) { }
	}
}
