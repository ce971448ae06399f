// Stand-in for the Unity engine's Physics: raycasts against collider shapes, and the fixed-step simulation
// (wheels, rigidbody integration, push-out from static boxes, trigger and collision messages). No constraint solver.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public static class Physics {
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = -1;

		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		static bool[,] ignoredLayers = new bool[32, 32];
		static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

		public static bool Raycast(Ray _ray, out RaycastHit _hit, float _maxDistance = Mathf.Infinity, int _layerMask = DefaultRaycastLayers) {
			return Cast(_ray, _maxDistance, _layerMask, null, true, LiveColliders(), out _hit);
		}

		public static bool Raycast(Vector3 _origin, Vector3 _direction, out RaycastHit _hit, float _maxDistance = Mathf.Infinity, int _layerMask = DefaultRaycastLayers) {
			return Cast(new Ray(_origin, _direction), _maxDistance, _layerMask, null, true, LiveColliders(), out _hit);
		}

		/// <summary>
		/// Unlike Unity, whose RaycastAll gives its hits in no set order, this one gives them
		/// sorted by distance, nearest first.
		/// </summary>
		public static RaycastHit[] RaycastAll(Ray _ray, float _maxDistance = Mathf.Infinity, int _layerMask = DefaultRaycastLayers) {
			return CastAll(_ray, _maxDistance, _layerMask, null, true, LiveColliders()).ToArray();
		}

		static List<Collider> LiveColliders() {
			List<Collider> list = new List<Collider>();
			foreach (Object o in Object.FindObjectsOfType(typeof(Collider))) {
				Collider c = (Collider)o;
				if (c.isLive) {
					list.Add(c);
				}
			}
			return list;
		}

		// Hits nearest first; wheel colliders are never hit, nor colliders of the excluded body.
		static List<RaycastHit> CastAll(Ray _ray, float _maxDistance, int _layerMask, Rigidbody _exclude, bool _hitTriggers, List<Collider> _colliders) {
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in _colliders) {
				RaycastHit hit;
				if (c is WheelCollider || (_layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !_hitTriggers)) {
					continue;
				}
				if ((_exclude == null || c.attachedRigidbody != _exclude) && c.Raycast(_ray, out hit, _maxDistance)) {
					hits.Add(hit);
				}
			}
			hits.Sort((RaycastHit _a, RaycastHit _b) => _a.distance.CompareTo(_b.distance));
			return hits;
		}

		internal static bool Cast(Ray _ray, float _maxDistance, int _layerMask, Rigidbody _exclude, bool _hitTriggers, List<Collider> _colliders, out RaycastHit _hit) {
			List<RaycastHit> hits = CastAll(_ray, _maxDistance, _layerMask, _exclude, _hitTriggers, _colliders);
			_hit = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}

		// One fixed step, called by the engine loop after FixedUpdate.
		public static void Simulate(float _dt) {
			List<Rigidbody> bodies = new List<Rigidbody>();
			foreach (Object o in Object.FindObjectsOfType(typeof(Rigidbody))) {
				Rigidbody rb = (Rigidbody)o;
				if (rb.gameObject.activeInHierarchy) {
					bodies.Add(rb);
				}
			}
			List<Collider> cols = LiveColliders();
			foreach (Rigidbody rb in bodies) {
				if (!rb.isKinematic) {
					WheelCollider[] wheels = rb.GetComponentsInChildren<WheelCollider>();
					foreach (WheelCollider w in wheels) {
						w.Step(rb, wheels.Length, _dt, cols);
					}
				}
			}
			Dictionary<Rigidbody, Vector3> impactVelocity = new Dictionary<Rigidbody, Vector3>();
			foreach (Rigidbody rb in bodies) {
				rb.Integrate(_dt);
				impactVelocity[rb] = rb.velocity;
			}

			cols.RemoveAll((Collider _c) => _c is WheelCollider);
			Rigidbody[] owners = new Rigidbody[cols.Count];
			for (int i = 0; i < cols.Count; i++) {
				owners[i] = cols[i].attachedRigidbody;
			}
			// Unlike Unity, a dynamic body is only pushed out of static BoxColliders here, so it
			// passes through other bodies and through static colliders of any other shape.
			for (int i = 0; i < cols.Count; i++) {
				if (owners[i] == null || owners[i].isKinematic || cols[i].isTrigger) {
					continue;
				}
				for (int j = 0; j < cols.Count; j++) {
					if (owners[j] == null && !cols[j].isTrigger && cols[j] is BoxCollider && !ignoredLayers[cols[i].gameObject.layer, cols[j].gameObject.layer]) {
						PushOut(cols[i], (BoxCollider)cols[j], owners[i]);
					}
				}
			}

			// Contacts here come from overlapping world bounds, each grown by 0.01 on every side,
			// not from the shapes themselves as in Unity, so a sphere beside a box's corner can
			// report a touch that Unity would not.
			Bounds[] bounds = new Bounds[cols.Count];
			for (int i = 0; i < cols.Count; i++) {
				bounds[i] = cols[i].bounds;
				bounds[i].extents += Vector3.one * 0.01f;
			}
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			List<(Collider, Collider)> entered = new List<(Collider, Collider)>(), exited = new List<(Collider, Collider)>();
			for (int i = 0; i < cols.Count; i++) {
				for (int j = i + 1; j < cols.Count; j++) {
					Rigidbody a = owners[i], b = owners[j];
					if (a == b || ignoredLayers[cols[i].gameObject.layer, cols[j].gameObject.layer] || !bounds[i].Intersects(bounds[j])) {
						continue;
					}
					bool trigger = cols[i].isTrigger || cols[j].isTrigger;
					if (!trigger && (a == null || a.isKinematic) && (b == null || b.isKinematic)) {
						continue;
					}
					(Collider, Collider) key = contacts.Contains((cols[j], cols[i])) ? (cols[j], cols[i]) : (cols[i], cols[j]);
					now.Add(key);
					if (!contacts.Contains(key)) {
						entered.Add(key);
					}
				}
			}
			foreach ((Collider, Collider) key in contacts) {
				if (!now.Contains(key) && key.Item1 != null && key.Item2 != null && key.Item1.isLive && key.Item2.isLive) {
					exited.Add(key);
				}
			}
			contacts = now;
			// Only Enter and Exit messages are sent here, while Unity also sends OnCollisionStay
			// and OnTriggerStay on each step that a contact lasts.
			foreach ((Collider, Collider) key in entered) {
				Notify(key.Item1, key.Item2, "Enter", impactVelocity);
				Notify(key.Item2, key.Item1, "Enter", impactVelocity);
			}
			foreach ((Collider, Collider) key in exited) {
				Notify(key.Item1, key.Item2, "Exit", impactVelocity);
				Notify(key.Item2, key.Item1, "Exit", impactVelocity);
			}
		}

		// Moves a body out of a static box along the shortest way (in the box's space) and drops its velocity into the box.
		static void PushOut(Collider _c, BoxCollider _box, Rigidbody _body) {
			Matrix4x4 toBox = _box.transform.worldToLocalMatrix * _c.transform.localToWorldMatrix;
			Bounds cb = _c.localBounds, lb = new Bounds(toBox.MultiplyPoint3x4(cb.min), Vector3.zero);
			for (int i = 1; i < 8; i++) {
				lb.Encapsulate(toBox.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? cb.max.x : cb.min.x, (i & 2) != 0 ? cb.max.y : cb.min.y, (i & 4) != 0 ? cb.max.z : cb.min.z)));
			}
			Bounds sb = _box.localBounds;
			Matrix4x4 toWorld = _box.transform.localToWorldMatrix;
			Vector3 push = Vector3.zero;
			float best = float.PositiveInfinity;
			for (int i = 0; i < 3; i++) {
				float up = sb.max[i] - lb.min[i], down = lb.max[i] - sb.min[i];
				if (up <= 0f || down <= 0f) {
					return;
				}
				Vector3 axis = Vector3.zero;
				axis[i] = up < down ? up : -down;
				Vector3 worldAxis = toWorld.MultiplyVector(axis);
				if (worldAxis.magnitude < best) {
					best = worldAxis.magnitude;
					push = worldAxis;
				}
			}
			_body.transform.position += push;
			Vector3 n = push.normalized;
			float vn = Vector3.Dot(_body.velocity, n);
			if (vn < 0f) {
				_body.velocity -= n * vn;
			}
		}

		static void Notify(Collider _self, Collider _other, string _phase, Dictionary<Rigidbody, Vector3> _velocities) {
			Rigidbody self = _self.attachedRigidbody, other = _other.attachedRigidbody;
			string method;
			object arg;
			if (_self.isTrigger || _other.isTrigger) {
				method = "OnTrigger" + _phase;
				arg = _other;
			} else {
				Vector3 v0 = self != null && _velocities.ContainsKey(self) ? _velocities[self] : Vector3.zero;
				Vector3 v1 = other != null && _velocities.ContainsKey(other) ? _velocities[other] : Vector3.zero;
				method = "OnCollision" + _phase;
				arg = new Collision { collider = _other, relativeVelocity = v0 - v1 };
			}
			Engine.SendMessage(_self.gameObject, method, arg);
			if (self != null && self.gameObject != _self.gameObject) {
				Engine.SendMessage(self.gameObject, method, arg);
			}
		}
	}
}
