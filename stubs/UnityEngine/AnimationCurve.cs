// Stand-in for the Unity engine's AnimationCurve: keys sorted by time, evaluated as Hermite segments, clamped at both ends.
using System;

namespace UnityEngine {
	[Serializable]
	public class AnimationCurve {
		Keyframe[] m_Keys;

		public AnimationCurve() { m_Keys = new Keyframe[0]; }
		public AnimationCurve(params Keyframe[] _keys) { keys = _keys; }

		public Keyframe[] keys {
			get { return (Keyframe[])m_Keys.Clone(); }
			set {
				m_Keys = (Keyframe[])value.Clone();
				Array.Sort(m_Keys, (Keyframe _a, Keyframe _b) => _a.time.CompareTo(_b.time));
			}
		}

		public Keyframe this[int _i] { get { return m_Keys[_i]; } }

		public float Evaluate(float _time) {
			if (m_Keys.Length == 0) {
				return 0f;
			}
			// Both ends always clamp here, whereas Unity follows preWrapMode and postWrapMode,
			// which can also loop or ping-pong.
			if (_time <= m_Keys[0].time) {
				return m_Keys[0].value;
			}
			if (_time >= m_Keys[m_Keys.Length - 1].time) {
				return m_Keys[m_Keys.Length - 1].value;
			}
			int i = 1;
			while (m_Keys[i].time < _time) {
				i++;
			}
			Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) {
				return k0.value;
			}
			float dt = k1.time - k0.time;
			float s = (_time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
				+ (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
		}
	}
}
