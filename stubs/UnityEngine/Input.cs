// Stand-in for the Unity engine's Input: touches and keys come from the host or a test (SetTouches, SetKeyDown, SetKey); the mouse follows the first touch, as on a phone.
using System.Collections.Generic;

namespace UnityEngine {
	public static class Input {
		static Touch[] m_touches = new Touch[0];
		static HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>();
		static Vector3 lastMouse;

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
		public static int touchCount { get { return m_touches.Length; } }
		public static Touch GetTouch(int _index) { return m_touches[_index]; }

		public static bool GetKeyDown(KeyCode _key) { return down.Contains(_key); }
		public static bool GetKey(KeyCode _key) { return down.Contains(_key) || held.Contains(_key); }

		public static Vector3 mousePosition {
			get {
				if (m_touches.Length > 0) {
					lastMouse = new Vector3(m_touches[0].position.x, m_touches[0].position.y, 0f);
				}
				return lastMouse;
			}
		}

		public static bool GetMouseButton(int _button) { return _button == 0 && m_touches.Length > 0 && m_touches[0].phase != TouchPhase.Ended && m_touches[0].phase != TouchPhase.Canceled; }
		public static bool GetMouseButtonDown(int _button) { return _button == 0 && m_touches.Length > 0 && m_touches[0].phase == TouchPhase.Began; }
		public static bool GetMouseButtonUp(int _button) { return _button == 0 && m_touches.Length > 0 && m_touches[0].phase == TouchPhase.Ended; }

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
			lastMouse = Vector3.zero;
		}
	}
}
