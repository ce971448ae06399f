// Stand-in for the Unity player loop: keeps the scene's objects and, one Step at a time, calls the scripts' lifecycle methods and resumes their coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		public static int frameCount;
		public static bool quitRequested;
		public static Action<string> onLoadLevel;
		// Every exception logged (a script's exception is caught and logged as Unity does, and the frame goes on): tests look here.
		public static List<Exception> exceptions = new List<Exception>();
		// While the end-of-frame coroutines run: the frame is drawn, its pixels can be read.
		internal static bool drawingFrame;

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static List<MonoBehaviour> starting = new List<MonoBehaviour>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<Object> doomed = new List<Object>();
		static Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static float fixedTime;

		const int NextFrame = 0, FixedStep = 1, EndOfFrame = 2;

		// One frame: Start of new scripts, fixed steps (FixedUpdate + physics), Update, coroutines, LateUpdate, end-of-frame coroutines, then the Destroy()ed objects go.
		public static void Step(float _deltaTime) {
			frameCount++;
			Time.BeginFrame(_deltaTime);
			Input.BeginFrame();
			RunStarts();
			float frameDelta = Time.deltaTime;
			fixedTime += frameDelta;
			while (fixedTime >= Time.fixedDeltaTime - 0.0001f) {
				fixedTime -= Time.fixedDeltaTime;
				Time.m_deltaTime = Time.fixedDeltaTime;
				Broadcast("FixedUpdate");
				Physics.Simulate(Time.fixedDeltaTime);
				Resume(FixedStep);
			}
			Time.m_deltaTime = frameDelta;
			Broadcast("Update");
			Resume(NextFrame);
			Broadcast("LateUpdate");
			drawingFrame = true;
			Resume(EndOfFrame);
			drawingFrame = false;
			RemoveDoomed();
			Input.EndFrame();
		}

		// Marks a hierarchy as an asset (a prefab): never updated, not found; Instantiate gives live copies of it.
		public static void MakePrefab(GameObject _go) {
			_go.transform.root.gameObject.isPrefab = true;
			Sync(_go.transform.root.gameObject);
		}

		// Unity's scene change: every object of the scene goes but those kept by DontDestroyOnLoad (and the assets).
		public static void UnloadScene() {
			foreach (GameObject go in objects.ToArray()) {
				if (go.transform.parent == null && !go.dontDestroy && !go.isPrefab) {
					DestroyNow(go);
				}
			}
		}

		// For tests: every scene object goes (the assets stay), time and input start again.
		public static void Reset() {
			foreach (GameObject go in objects.ToArray()) {
				if (go.transform.parent == null && !go.isPrefab) {
					DestroyNow(go);
				}
			}
			doomed.Clear();
			coroutines.Clear();
			starting.Clear();
			exceptions.Clear();
			frameCount = 0;
			fixedTime = 0f;
			quitRequested = false;
			Time.Reset();
			Input.Reset();
			Application.loadedLevelName = "";
		}

		// Calls the method (with no or one parameter) on each enabled script of the object, as Unity's messages do.
		public static void SendMessage(GameObject _go, string _method, object _arg) {
			// Unlike Unity's SendMessage, this also reaches scripts of inactive objects, and it
			// stays silent when no script has the method, where Unity's default logs an error.
			foreach (Component c in _go.components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.enabled && !mb.destroyed) {
					Call(mb, _method, _arg);
				}
			}
		}

		internal static MethodInfo Method(Type _type, string _name) {
			Dictionary<string, MethodInfo> known;
			if (!methods.TryGetValue(_type, out known)) {
				methods[_type] = known = new Dictionary<string, MethodInfo>();
			}
			MethodInfo found;
			if (!known.TryGetValue(_name, out found)) {
				for (Type t = _type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType) {
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (m.Name == _name && m.GetParameters().Length <= 1) {
							found = m;
							break;
						}
					}
				}
				known[_name] = found;
			}
			return found;
		}

		static void Call(MonoBehaviour _mb, string _name, object _arg = null) {
			MethodInfo m = Method(_mb.GetType(), _name);
			if (m == null) {
				return;
			}
			try {
				IEnumerator routine = m.Invoke(_mb, m.GetParameters().Length == 1 ? new object[] { _arg } : null) as IEnumerator;
				if (routine != null) {
					_mb.StartCoroutine(routine);
				}
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
		}

		static void Broadcast(string _name) {
			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				if (mb.enabledNotified && mb.started && !mb.destroyed && !Doomed(mb) && !Doomed(mb.gameObject)) {
					Call(mb, _name);
				}
			}
		}

		// Destroy()ed without delay: no more updates before it goes at the end of the frame.
		static bool Doomed(Object _obj) {
			return _obj.destroyQueued && _obj.destroyAt <= Time.time;
		}

		static void RunStarts() {
			while (starting.Count > 0) {
				MonoBehaviour[] batch = starting.ToArray();
				starting.Clear();
				foreach (MonoBehaviour mb in batch) {
					mb.startQueued = false;
					if (!mb.started && mb.enabledNotified && !mb.destroyed) {
						mb.started = true;
						Call(mb, "Start");
					}
				}
			}
		}

		// Brings the objects of a hierarchy in line with whether they now take part in the scene: Awake, OnEnable, OnDisable.
		internal static void Sync(GameObject _root) {
			List<GameObject> all = new List<GameObject>();
			Collect(_root.transform, all);
			foreach (GameObject go in all) {
				bool live = go.isLive;
				if (go.destroyed || live == go.notifiedLive) {
					continue;
				}
				go.notifiedLive = live;
				foreach (Component c in go.components.ToArray()) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null) {
						continue;
					}
					if (go.notifiedLive && !mb.awoken) {
						Awake(mb);
					}
					SyncEnabled(mb);
					if (!go.notifiedLive) {
						StopCoroutines(mb, null);
					}
				}
			}
		}

		static void Collect(Transform _t, List<GameObject> _all) {
			_all.Add(_t.gameObject);
			foreach (Transform child in _t.children) {
				Collect(child, _all);
			}
		}

		internal static void Awake(MonoBehaviour _mb) {
			_mb.awoken = true;
			Call(_mb, "Awake");
		}

		internal static void SyncEnabled(MonoBehaviour _mb) {
			bool on = _mb.enabled && _mb.awoken && !_mb.dying && !_mb.destroyed && _mb.gameObject.notifiedLive;
			if (on == _mb.enabledNotified) {
				return;
			}
			_mb.enabledNotified = on;
			if (!on) {
				Call(_mb, "OnDisable");
				return;
			}
			Call(_mb, "OnEnable");
			if (!_mb.started && !_mb.startQueued) {
				_mb.startQueued = true;
				starting.Add(_mb);
			}
		}

		internal static void QueueDestroy(Object _obj, float _at) {
			if (!_obj.destroyQueued) {
				_obj.destroyQueued = true;
				_obj.destroyAt = _at;
				doomed.Add(_obj);
			}
		}

		static void RemoveDoomed() {
			List<Object> ready;
			while ((ready = doomed.FindAll((Object _o) => _o.destroyAt <= Time.time)).Count > 0) {
				doomed.RemoveAll((Object _o) => _o.destroyAt <= Time.time);
				foreach (Object o in ready) {
					DestroyNow(o);
				}
			}
		}

		// OnDisable then OnDestroy for the scripts that were awake; a GameObject takes its children along.
		internal static void DestroyNow(Object _obj) {
			if (ReferenceEquals(_obj, null) || _obj.destroyed) {
				return;
			}
			GameObject go = _obj as GameObject;
			Component comp = _obj as Component;
			if (go != null) {
				List<GameObject> all = new List<GameObject>();
				Collect(go.transform, all);
				foreach (GameObject g in all) {
					g.dying = true;
				}
				Sync(go);
				foreach (GameObject g in all) {
					foreach (Component c in g.components.ToArray()) {
						Dispose(c);
					}
					g.destroyed = true;
					objects.Remove(g);
				}
				go.transform.Attach(null);
			} else if (comp is Transform) {
				Debug.LogError("Destroying the transform component is not allowed.");
			} else if (comp != null) {
				comp.dying = true;
				if (comp is MonoBehaviour) {
					SyncEnabled((MonoBehaviour)comp);
				}
				Dispose(comp);
				comp.gameObject.components.Remove(comp);
			} else {
				_obj.destroyed = true;
			}
		}

		static void Dispose(Component _c) {
			MonoBehaviour mb = _c as MonoBehaviour;
			if (mb != null) {
				if (mb.awoken) {
					Call(mb, "OnDestroy");
				}
				StopCoroutines(mb, null);
				behaviours.Remove(mb);
			}
			_c.destroyed = true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour _owner, IEnumerator _routine, string _methodName) {
			if (!_owner.gameObject.notifiedLive) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + _owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.owner = _owner;
			c.routine = _routine;
			c.methodName = _methodName;
			c.stack.Push(_routine);
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour _owner, Predicate<Coroutine> _match) {
			foreach (Coroutine c in coroutines) {
				if (c.owner == _owner && (_match == null || _match(c))) {
					c.done = true;
				}
			}
		}

		// Runs the coroutine up to its next yield; a yielded IEnumerator runs nested at once, as Unity does.
		static void Advance(Coroutine _c) {
			while (!_c.done) {
				IEnumerator top = _c.stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					_c.done = true;
					return;
				}
				if (_c.done) {
					return;
				}
				if (!more) {
					_c.stack.Pop();
					if (_c.stack.Count == 0) {
						Finish(_c);
					}
					continue;
				}
				if (top.Current is IEnumerator) {
					_c.stack.Push((IEnumerator)top.Current);
					continue;
				}
				if (top.Current is Coroutine && ((Coroutine)top.Current).done) {
					continue;
				}
				_c.waitFor = top.Current;
				_c.frame = frameCount;
				if (_c.waitFor is WaitForSeconds) {
					_c.resumeTime = Time.time + ((WaitForSeconds)_c.waitFor).seconds;
				}
				return;
			}
		}

		// A coroutine that waited for this one goes on at once, as in Unity.
		static void Finish(Coroutine _c) {
			_c.done = true;
			foreach (Coroutine w in coroutines.ToArray()) {
				if (w.waitFor == _c && !w.done) {
					Advance(w);
				}
			}
		}

		static void Resume(int _phase) {
			foreach (Coroutine c in coroutines.ToArray()) {
				if (!c.done && Phase(c.waitFor) == _phase && Ready(c)) {
					Advance(c);
				}
			}
			coroutines.RemoveAll((Coroutine _c) => _c.done);
		}

		static int Phase(object _wait) { return _wait is WaitForEndOfFrame ? EndOfFrame : _wait is WaitForFixedUpdate ? FixedStep : NextFrame; }

		static bool Ready(Coroutine _c) {
			if (_c.waitFor is WaitForEndOfFrame || _c.waitFor is WaitForFixedUpdate) {
				return true;
			}
			if (_c.frame >= frameCount) {
				return false;
			}
			if (_c.waitFor is WaitForSeconds) {
				return Time.time >= _c.resumeTime;
			}
			return !(_c.waitFor is Coroutine) || ((Coroutine)_c.waitFor).done;
		}
	}
}
