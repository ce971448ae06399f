// Stand-in for the Unity engine's Keyframe: one key of an AnimationCurve (time, value, tangents).
using System;

namespace UnityEngine {
	[Serializable]
	public struct Keyframe {
		public float time, value, inTangent, outTangent;

		public Keyframe(float _time, float _value) { time = _time; value = _value; inTangent = 0f; outTangent = 0f; }
	}
}
