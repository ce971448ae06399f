// Stand-in for the Unity engine's SerializeField attribute: a private field that Unity serializes (Instantiate copies it).
using System;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute {
	}
}
