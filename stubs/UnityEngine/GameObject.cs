// Stand-in for the Unity engine's GameObject: a named node of the scene with its Transform and components; SetActive drives OnEnable/OnDisable.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GameObject : Object {
		public int layer;
		public string tag = "Untagged";

		internal List<Component> components = new List<Component>();
		internal bool m_active = true, isPrefab, dontDestroy, notifiedLive;
		Transform m_transform;

		public GameObject(string _name) {
			name = _name;
			m_transform = new Transform();
			Attach(m_transform);
			Engine.objects.Add(this);
			notifiedLive = true;
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_active; } }
		public bool activeInHierarchy { get { return m_active && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy); } }

		internal bool isAsset { get { return m_transform.root.gameObject.isPrefab; } }
		internal bool isLive { get { return !dying && activeInHierarchy && !isAsset; } }

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public void SetActive(bool _value) {
			if (m_active != _value) {
				m_active = _value;
				Engine.Sync(this);
			}
		}

		internal void Attach(Component _c) {
			_c.m_gameObject = this;
			components.Add(_c);
		}

		public Component AddComponent(Type _type) {
			if (_type == typeof(Transform)) {
				return m_transform;
			}
			foreach (RequireComponent r in _type.GetCustomAttributes(typeof(RequireComponent), true)) {
				foreach (Type req in new Type[] { r.m_Type0, r.m_Type1, r.m_Type2 }) {
					if (req != null && GetComponent(req) == null) {
						AddComponent(req);
					}
				}
			}
			Component c = (Component)Activator.CreateInstance(_type, true);
			Attach(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) {
				Engine.behaviours.Add(mb);
				if (notifiedLive) {
					Engine.Awake(mb);
					Engine.SyncEnabled(mb);
				}
			}
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type _type) {
			foreach (Component c in components) {
				if (_type.IsInstanceOfType(c)) {
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component[] GetComponents(Type _type) { return components.FindAll((Component _c) => _type.IsInstanceOfType(_c)).ToArray(); }

		public T[] GetComponents<T>() { return Cast<T>(GetComponents(typeof(T))); }

		// Depth first from this object; like Unity, inactive objects are skipped unless asked for.
		public Component[] GetComponentsInChildren(Type _type, bool _includeInactive = false) {
			List<Component> found = new List<Component>();
			Collect(m_transform, _type, _includeInactive, found);
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool _includeInactive = false) { return Cast<T>(GetComponentsInChildren(typeof(T), _includeInactive)); }

		public Component GetComponentInChildren(Type _type) {
			Component[] all = GetComponentsInChildren(_type);
			return all.Length > 0 ? all[0] : null;
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }

		public Component GetComponentInParent(Type _type) {
			for (Transform t = m_transform; t != null; t = t.m_parent) {
				Component c = t.gameObject.activeInHierarchy ? t.gameObject.GetComponent(_type) : null;
				if (c != null) {
					return c;
				}
			}
			return null;
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		static void Collect(Transform _t, Type _type, bool _includeInactive, List<Component> _found) {
			if (!_includeInactive && !_t.gameObject.activeInHierarchy) {
				return;
			}
			foreach (Component c in _t.gameObject.components) {
				if (_type.IsInstanceOfType(c)) {
					_found.Add(c);
				}
			}
			foreach (Transform child in _t.children) {
				Collect(child, _type, _includeInactive, _found);
			}
		}

		static T[] Cast<T>(Component[] _all) {
			T[] r = new T[_all.Length];
			for (int i = 0; i < _all.Length; i++) {
				r[i] = (T)(object)_all[i];
			}
			return r;
		}

		static Dictionary<PrimitiveType, Mesh> primitives = new Dictionary<PrimitiveType, Mesh>();

		// A shape of the engine's own: its mesh (one asset a shape), a renderer with the default material and a box collider.
		public static GameObject CreatePrimitive(PrimitiveType _type) {
			GameObject go = new GameObject(_type.ToString());
			Mesh mesh;
			if (!primitives.TryGetValue(_type, out mesh)) {
				primitives[_type] = mesh = new Mesh();
				mesh.name = _type.ToString();
			}
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>();
			// Every shape gets a box collider here, whereas Unity gives spheres a SphereCollider,
			// capsules and cylinders a CapsuleCollider, and planes and quads a MeshCollider.
			go.AddComponent<BoxCollider>();
			return go;
		}

		// By name among the active objects of the scene; "a/b" and "/a/b" are paths (the latter from a root).
		public static GameObject Find(string _name) {
			string[] parts = _name.Split('/');
			bool fromRoot = _name.StartsWith("/");
			string first = fromRoot ? parts[1] : parts[0];
			string rest = string.Join("/", parts, fromRoot ? 2 : 1, parts.Length - (fromRoot ? 2 : 1));
			foreach (GameObject go in Engine.objects.ToArray()) {
				if (!go.notifiedLive || go.name != first || (fromRoot && go.m_transform.m_parent != null)) {
					continue;
				}
				Transform t = rest.Length > 0 ? go.m_transform.Find(rest) : go.m_transform;
				if (t != null && t.gameObject.notifiedLive) {
					return t.gameObject;
				}
			}
			return null;
		}
	}
}
