// Stand-in for the Unity engine's ScriptableObject: a data asset that is not in the scene.
using System;

namespace UnityEngine {
	public class ScriptableObject : Object {
		public static ScriptableObject CreateInstance(Type _type) { return (ScriptableObject)Activator.CreateInstance(_type, true); }

		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}
}
