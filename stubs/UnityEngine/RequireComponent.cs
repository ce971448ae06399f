// Stand-in for the Unity engine's RequireComponent attribute: AddComponent first adds the components the script requires.
using System;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		/// <summary>
		/// Only the one-type constructor exists, so m_Type1 and m_Type2 always stay null; Unity
		/// also takes two or three types.
		/// </summary>
		public Type m_Type0, m_Type1, m_Type2;

		public RequireComponent(Type _requiredComponent) { m_Type0 = _requiredComponent; }
	}
}
