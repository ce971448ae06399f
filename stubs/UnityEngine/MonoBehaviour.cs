// Stand-in for the Unity engine's MonoBehaviour: the base of the game's scripts; the Engine calls their Awake/Start/Update... and runs their coroutines.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine {
	public class MonoBehaviour : Behaviour {
		[NonSerialized] internal bool awoken, started, startQueued, enabledNotified;

		public Coroutine StartCoroutine(IEnumerator _routine) { return Engine.StartCoroutine(this, _routine, null); }

		public Coroutine StartCoroutine(string _methodName) { return StartCoroutine(_methodName, null); }

		public Coroutine StartCoroutine(string _methodName, object _value) {
			MethodInfo m = Engine.Method(GetType(), _methodName);
			if (m == null) {
				Debug.LogError("Coroutine '" + _methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new object[] { _value } : null);
			return Engine.StartCoroutine(this, routine, _methodName);
		}

		public void StopAllCoroutines() { Engine.StopCoroutines(this, null); }
	}
}
