// Stand-in for the Unity engine's HideInInspector attribute: a serialized field not shown in the inspector (still copied by Instantiate).
using System;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute {
	}
}
