// Stand-in for the Unity engine's Transform: local position/rotation/scale in a parent-child hierarchy, with the world pose and conversions worked out from it.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Transform : Component, IEnumerable {
		internal Vector3 m_localPosition = Vector3.zero;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = Vector3.one;
		internal Transform m_parent;
		internal List<Transform> children = new List<Transform>();

		internal Transform() { }

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
		public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }

		public Vector3 position {
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		/// <summary>
		/// This is the componentwise product of the local scales up the chain, ignoring rotations.
		/// Unity derives lossyScale from the world matrix, so under a rotated parent with
		/// non-uniform scale the two can differ.
		/// </summary>
		public Vector3 lossyScale { get { return m_parent == null ? m_localScale : Scale(m_parent.lossyScale, m_localScale); } }

		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

		public Matrix4x4 localToWorldMatrix {
			get {
				Matrix4x4 m = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
				return m_parent == null ? m : m_parent.localToWorldMatrix * m;
			}
		}

		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }

		public Transform root { get { return m_parent == null ? this : m_parent.root; } }

		/// <summary>
		/// A bad index throws the List's ArgumentOutOfRangeException here, whereas Unity throws a
		/// UnityException about the child being out of bounds.
		/// </summary>
		public Transform GetChild(int _index) { return children[_index]; }

		/// <summary>
		/// The children are copied to an array first, so reparenting or destroying children inside
		/// a foreach does not change what is visited. Unity's enumerator reads the live child list
		/// by index, so such changes can skip children there.
		/// </summary>
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public void SetParent(Transform _parent, bool _worldPositionStays) {
			if (_parent != null && _parent.IsChildOf(this)) {
				Debug.LogError("Cannot make " + name + " a child of itself");
				return;
			}
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			Attach(_parent);
			if (_worldPositionStays) {
				position = pos;
				rotation = rot;
				m_localScale = _parent == null ? scale : Unscale(scale, _parent.lossyScale);
			}
			Engine.Sync(gameObject);
		}

		internal void Attach(Transform _parent) {
			if (m_parent != null) {
				m_parent.children.Remove(this);
			}
			m_parent = _parent;
			if (_parent != null) {
				_parent.children.Add(this);
			}
		}

		public bool IsChildOf(Transform _parent) {
			for (Transform t = this; t != null; t = t.m_parent) {
				if (t == _parent) {
					return true;
				}
			}
			return false;
		}

		// A child by name, or a path of names "a/b/c"; inactive children are found too.
		public Transform Find(string _name) {
			Transform t = this;
			foreach (string part in _name.Split('/')) {
				Transform next = null;
				foreach (Transform child in t.children) {
					if (child.name == part) {
						next = child;
						break;
					}
				}
				if (next == null) {
					return null;
				}
				t = next;
			}
			return t;
		}

		public Transform FindChild(string _name) { return Find(_name); }

		public Vector3 TransformPoint(float _x, float _y, float _z) {
			return TransformPoint(new Vector3(_x, _y, _z));
		}

		public Vector3 TransformPoint(Vector3 _position) {
			Vector3 p = m_localRotation * Scale(m_localScale, _position) + m_localPosition;
			return m_parent == null ? p : m_parent.TransformPoint(p);
		}

		public Vector3 TransformDirection(Vector3 _direction) { return rotation * _direction; }

		public Vector3 InverseTransformPoint(Vector3 _position) {
			Vector3 p = m_parent == null ? _position : m_parent.InverseTransformPoint(_position);
			return Unscale(Quaternion.Inverse(m_localRotation) * (p - m_localPosition), m_localScale);
		}

		public Vector3 InverseTransformDirection(Vector3 _direction) { return Quaternion.Inverse(rotation) * _direction; }

		public void Translate(Vector3 _translation, Space _relativeTo = Space.Self) {
			position += _relativeTo == Space.Self ? TransformDirection(_translation) : _translation;
		}

		public void Translate(float _x, float _y, float _z, Space _relativeTo = Space.Self) { Translate(new Vector3(_x, _y, _z), _relativeTo); }

		public void Rotate(Vector3 _eulerAngles, Space _relativeTo = Space.Self) { Turn(Quaternion.Euler(_eulerAngles), _relativeTo); }

		public void Rotate(Vector3 _axis, float _angle, Space _relativeTo = Space.Self) { Turn(Quaternion.AngleAxis(_angle, _axis), _relativeTo); }

		void Turn(Quaternion _q, Space _relativeTo) {
			if (_relativeTo == Space.Self) {
				m_localRotation = m_localRotation * _q;
			} else {
				rotation = _q * rotation;
			}
		}

		static Vector3 Scale(Vector3 _a, Vector3 _b) { return new Vector3(_a.x * _b.x, _a.y * _b.y, _a.z * _b.z); }

		static Vector3 Unscale(Vector3 _a, Vector3 _b) {
			return new Vector3(_b.x == 0f ? 0f : _a.x / _b.x, _b.y == 0f ? 0f : _a.y / _b.y, _b.z == 0f ? 0f : _a.z / _b.z);
		}
	}
}
