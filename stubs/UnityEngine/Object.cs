// Stand-in for the Unity engine's Object: the base of every engine object; a destroyed object compares equal to null, Instantiate clones like Unity's serializer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
#pragma warning disable CS0660, CS0661, SYSLIB0050
	public class Object {
		[NonSerialized] internal bool destroyed, dying, destroyQueued;
		[NonSerialized] internal float destroyAt;
		string m_name = "";

		public virtual string name { get { return m_name; } set { m_name = value; } }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool Alive(Object _o) { return !ReferenceEquals(_o, null) && !_o.destroyed; }

		public static implicit operator bool(Object _o) { return Alive(_o); }

		public static bool operator ==(Object _a, Object _b) {
			if (!Alive(_a) || !Alive(_b)) {
				return !Alive(_a) && !Alive(_b);
			}
			return ReferenceEquals(_a, _b);
		}

		public static bool operator !=(Object _a, Object _b) { return !(_a == _b); }

		public static void Destroy(Object _obj) { Destroy(_obj, 0f); }

		public static void Destroy(Object _obj, float _t) {
			if (Alive(_obj)) {
				Engine.QueueDestroy(_obj, Time.time + _t);
			}
		}

		public static void DestroyImmediate(Object _obj) { Engine.DestroyNow(_obj); }

		public static void DontDestroyOnLoad(Object _target) {
			GameObject go = _target is Component ? ((Component)_target).gameObject : _target as GameObject;
			if (go != null) {
				// Unity ignores DontDestroyOnLoad on an object that is not a root and only warns.
				// This stub instead marks that object's root, so the whole hierarchy survives a
				// level load.
				go.transform.root.gameObject.dontDestroy = true;
			}
		}

		public static Object FindObjectOfType(Type _type) {
			Object[] all = FindObjectsOfType(_type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		// Like Unity: only objects of the scene that are active (no assets, no inactive objects), in creation order.
		public static Object[] FindObjectsOfType(Type _type) {
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.objects.ToArray()) {
				if (!go.notifiedLive) {
					continue;
				}
				if (_type.IsInstanceOfType(go)) {
					found.Add(go);
				}
				foreach (Component c in go.components) {
					if (_type.IsInstanceOfType(c)) {
						found.Add(c);
					}
				}
			}
			// An array of the type asked for, as Unity gives: callers cast it (`(Water[])FindObjectsOfType(typeof(Water))`).
			Object[] typed = (Object[])Array.CreateInstance(_type, found.Count);
			found.CopyTo(typed);
			return typed;
		}

		public static T[] FindObjectsOfType<T>() where T : Object {
			Object[] all = FindObjectsOfType(typeof(T));
			T[] r = new T[all.Length];
			Array.Copy(all, r, all.Length);
			return r;
		}

		public static Object Instantiate(Object _original) { return Clone(_original, false, Vector3.zero, Quaternion.identity); }

		public static Object Instantiate(Object _original, Vector3 _position, Quaternion _rotation) { return Clone(_original, true, _position, _rotation); }

		public static T Instantiate<T>(T _original) where T : Object { return (T)Clone(_original, false, Vector3.zero, Quaternion.identity); }

		// Assets other than scene objects (materials, textures, ...) are copied member by member.
		internal virtual Object CloneAsset() { return (Object)MemberwiseClone(); }

		static Object Clone(Object _original, bool _placed, Vector3 _position, Quaternion _rotation) {
			if (!Alive(_original)) {
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = _original is Component ? ((Component)_original).gameObject : _original as GameObject;
			if (source == null) {
				Object copy = _original.CloneAsset();
				copy.destroyQueued = false;
				copy.name = _original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CloneTree(source, null, map);
			root.name = source.name + "(Clone)";
			root.transform.m_localPosition = _placed ? _position : source.transform.position;
			root.transform.m_localRotation = _placed ? _rotation : source.transform.rotation;
			foreach (KeyValuePair<Object, Object> pair in map) {
				if (pair.Key is Component && !(pair.Key is Transform)) {
					CopyFields(pair.Key, pair.Value, map, 0);
				}
			}
			Engine.Sync(root);
			return map[_original];
		}

		static GameObject CloneTree(GameObject _source, Transform _parent, Dictionary<Object, Object> _map) {
			GameObject go = new GameObject(_source.name);
			go.layer = _source.layer;
			go.tag = _source.tag;
			go.m_active = _source.m_active;
			go.notifiedLive = false;
			Transform st = _source.transform, t = go.transform;
			t.Attach(_parent);
			t.m_localPosition = st.m_localPosition;
			t.m_localRotation = st.m_localRotation;
			t.m_localScale = st.m_localScale;
			_map[_source] = go;
			_map[st] = t;
			foreach (Component c in _source.components) {
				if (c is Transform) {
					continue;
				}
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(copy);
				if (copy is MonoBehaviour) {
					Engine.behaviours.Add((MonoBehaviour)copy);
				}
				_map[c] = copy;
			}
			foreach (Transform child in st.children) {
				CloneTree(child.gameObject, t, _map);
			}
			return go;
		}

		// The fields Unity serializes: for the game's types public or [SerializeField] ones, for the engine's own components all their state.
		static void CopyFields(object _from, object _to, Dictionary<Object, Object> _map, int _depth) {
			for (Type t = _from.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType) {
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) {
						continue;
					}
					if (engine || f.IsPublic || f.IsDefined(typeof(SerializeField), true)) {
						f.SetValue(_to, CloneValue(f.GetValue(_from), _map, _depth));
					}
				}
			}
		}

		static object CloneValue(object _v, Dictionary<Object, Object> _map, int _depth) {
			if (_v == null) {
				return null;
			}
			Object o = _v as Object;
			if (!ReferenceEquals(o, null)) {
				Object mapped;
				return _map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = _v.GetType();
			if (t.IsPrimitive || t.IsEnum || _v is string) {
				return _v;
			}
			Array a = _v as Array;
			if (a != null) {
				// Unity does not serialize multidimensional arrays, so a Unity clone keeps the
				// field's initial value. Here the clone shares the original's array.
				if (a.Rank != 1) {
					return _v;
				}
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) {
					copy.SetValue(CloneValue(a.GetValue(i), _map, _depth), i);
				}
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)_v) {
					copy.Add(CloneValue(item, _map, _depth));
				}
				return copy;
			}
			if ((t.Attributes & TypeAttributes.Serializable) != 0 && t.Assembly != typeof(object).Assembly && t.Assembly != typeof(Object).Assembly && _depth < 8) {
				object copy = t.IsValueType ? _v : (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t));
				CopyFields(_v, copy, _map, _depth + 1);
				return copy;
			}
			// Any other value, such as a dictionary or an instance of a class without
			// [Serializable], is shared by reference with the original. Unity does not serialize
			// these, so a Unity clone keeps the value its constructor gave.
			return _v;
		}
	}
}
