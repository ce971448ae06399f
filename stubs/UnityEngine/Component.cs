// Stand-in for the Unity engine's Component: something attached to a GameObject; forwards the GetComponent family and the Unity 4 shortcuts to it.
using System;

namespace UnityEngine {
	public class Component : Object {
		[NonSerialized] internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }

		public override string name { get { return m_gameObject != null ? m_gameObject.name : base.name; } set { m_gameObject.name = value; } }

		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }

		public bool CompareTag(string _tag) { return m_gameObject.tag == _tag; }

		public Rigidbody rigidbody { get { return m_gameObject.rigidbody; } }
		public Renderer renderer { get { return m_gameObject.renderer; } }
		public Camera camera { get { return m_gameObject.camera; } }
		public Collider collider { get { return m_gameObject.collider; } }
		public ParticleSystem particleSystem { get { return m_gameObject.particleSystem; } }
		public AudioSource audio { get { return m_gameObject.audio; } }
		public Animation animation { get { return m_gameObject.animation; } }

		public Component GetComponent(Type _type) { return m_gameObject.GetComponent(_type); }
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public Component GetComponent(string _type) { return m_gameObject.GetComponent(_type); }
		public Component[] GetComponents(Type _type) { return m_gameObject.GetComponents(_type); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public Component GetComponentInChildren(Type _type) { return m_gameObject.GetComponentInChildren(_type); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public Component[] GetComponentsInChildren(Type _type, bool _includeInactive = false) { return m_gameObject.GetComponentsInChildren(_type, _includeInactive); }
		public T[] GetComponentsInChildren<T>(bool _includeInactive = false) { return m_gameObject.GetComponentsInChildren<T>(_includeInactive); }
		public Component GetComponentInParent(Type _type) { return m_gameObject.GetComponentInParent(_type); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }

		public void SendMessage(string _methodName, object _value = null) { Engine.SendMessage(m_gameObject, _methodName, _value); }
	}
}
