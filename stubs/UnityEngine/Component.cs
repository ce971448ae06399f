// Stand-in for the Unity engine's Component: something attached to a GameObject; forwards the GetComponent family and the Unity 4 shortcuts to it.
using System;

namespace UnityEngine {
	public class Component : Object {
		[NonSerialized] internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }

		/// <summary>
		/// A component not attached to any object keeps its own name here, whereas in Unity every
		/// component belongs to a GameObject.
		/// </summary>
		public override string name { get { return m_gameObject != null ? m_gameObject.name : base.name; } set { m_gameObject.name = value; } }

		public Rigidbody rigidbody { get { return m_gameObject.rigidbody; } }
		public Renderer renderer { get { return m_gameObject.renderer; } }
		public Camera camera { get { return m_gameObject.camera; } }
		public Collider collider { get { return m_gameObject.collider; } }

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool _includeInactive = false) { return m_gameObject.GetComponentsInChildren<T>(_includeInactive); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
	}
}
