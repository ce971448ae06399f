// Stand-in for the Unity engine's Input: touches and keys come from the host or a test (SetTouches, SetKeyDown, SetKey).
using System.Collections.Generic;

namespace UnityEngine {
	public static class Input {
		static Touch[] m_touches = new Touch[0];
		static HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>();

		public static void SetTouches(params Touch[] _touches) { m_touches = (Touch[])_touches.Clone(); }

		// The key counts as pressed down during the next frame.
		public static void SetKeyDown(KeyCode _key) { pressed.Add(_key); }

		public static void SetKey(KeyCode _key, bool _held) {
			if (_held) {
				held.Add(_key);
			} else {
				held.Remove(_key);
			}
		}

		public static Touch[] touches { get { return (Touch[])m_touches.Clone(); } }

		public static bool GetKeyDown(KeyCode _key) { return down.Contains(_key); }
		public static bool GetKey(KeyCode _key) { return down.Contains(_key) || held.Contains(_key); }

		internal static void BeginFrame() {
			down = pressed;
			pressed = new HashSet<KeyCode>();
		}

		// A touch lasts past its frame as Unity reports it: a finger that began or moved is now stationary, a lifted one is gone.
		internal static void EndFrame() {
			List<Touch> next = new List<Touch>();
			foreach (Touch t in m_touches) {
				if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled) {
					Touch s = t;
					s.phase = TouchPhase.Stationary;
					s.deltaPosition = Vector2.zero;
					next.Add(s);
				}
			}
			m_touches = next.ToArray();
			down.Clear();
		}

		internal static void Reset() {
			m_touches = new Touch[0];
			pressed.Clear();
			down.Clear();
			held.Clear();
		}
	}
}
