// Stand-in for the Unity engine's Coroutine: a running IEnumerator of a MonoBehaviour (nested IEnumerators on a stack) and what it waits for.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitFor;
		internal int frame;
		internal float resumeTime;
		internal bool done;

		internal Coroutine() { }
	}
}
