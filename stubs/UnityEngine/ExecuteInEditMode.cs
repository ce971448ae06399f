// Stand-in for the Unity engine's ExecuteInEditMode attribute: marks scripts that also run in the editor (no meaning here).
using System;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute {
	}
}
