// Replacement of GoKit's (prime31) GoTween: animates fields or properties of a target (found by reflection) with an ease curve.
using System;
using System.Reflection;
using UnityEngine;

public class GoTween : AbstractGoTween {
	public object target;
	public GoEaseType easeType;

	private GoTweenConfig config;
	private MemberInfo[] members;
	private Vector3[] startValues;
	private Vector3[] endValues;

	public GoTween(object _target, float _duration, GoTweenConfig _config) {
		target = _target;
		duration = _duration;
		config = _config;
		easeType = _config.easeType;
		iterations = _config.iterations;
		loopType = _config.loopType;
		onStartHandler = _config.onStartHandler;
		onCompleteHandler = _config.onCompleteHandler;
	}

	// Start values are read when the tween first runs (GoKit keeps them for restarts).
	protected override void begin() {
		if (targetGone() || members != null)
			return;
		int n = config.properties.Count;
		members = new MemberInfo[n];
		startValues = new Vector3[n];
		endValues = new Vector3[n];
		for (int i = 0; i < n; i++) {
			GoTweenConfig.Property p = config.properties[i];
			Type type = target.GetType();
			members[i] = (MemberInfo)type.GetProperty(p.name, BindingFlags.Public | BindingFlags.Instance) ?? type.GetField(p.name, BindingFlags.Public | BindingFlags.Instance);
			object current = members[i] is PropertyInfo ? ((PropertyInfo)members[i]).GetValue(target) : ((FieldInfo)members[i]).GetValue(target);
			Vector3 start = p.isFloat ? new Vector3(Convert.ToSingle(current), 0, 0) : (Vector3)current;
			Vector3 end = p.isRelative ? start + p.value : p.value;
			startValues[i] = config.isFrom ? end : start;
			endValues[i] = config.isFrom ? start : end;
		}
	}

	protected override void apply(bool _done) {
		if (targetGone())
			return;
		float t;
		int iteration;
		if (_done) {
			t = duration;
			iteration = iterations - 1;
		} else {
			iteration = (int)(totalElapsedTime / duration);
			t = totalElapsedTime - iteration * duration;
		}
		if (loopType == GoLoopType.PingPong && iteration % 2 == 1)
			t = duration - t;
		float e = duration > 0 ? ease(easeType, t / duration) : 1;
		for (int i = 0; i < members.Length; i++) {
			Vector3 v = startValues[i] + (endValues[i] - startValues[i]) * e;
			if (members[i] is PropertyInfo) {
				PropertyInfo pi = (PropertyInfo)members[i];
				pi.SetValue(target, config.properties[i].isFloat ? Convert.ChangeType(v.x, pi.PropertyType) : v);
			} else {
				FieldInfo fi = (FieldInfo)members[i];
				fi.SetValue(target, config.properties[i].isFloat ? Convert.ChangeType(v.x, fi.FieldType) : v);
			}
		}
	}

	// A target destroyed with its scene ends the tween.
	private bool targetGone() {
		if (target is UnityEngine.Object && (UnityEngine.Object)target == null)
			destroy();
		return isDestroyed;
	}

	// Robert Penner's easing equations, as GoKit uses them: _t in [0, 1] -> eased progress.
	public static float ease(GoEaseType _type, float _t) {
		switch (_type) {
			case GoEaseType.SineOut: return (float)Math.Sin(_t * Math.PI / 2);
			case GoEaseType.QuadIn: return _t * _t;
			case GoEaseType.QuadOut: return -_t * (_t - 2);
			case GoEaseType.CubicOut: return (_t - 1) * (_t - 1) * (_t - 1) + 1;
			case GoEaseType.QuintOut: return (float)Math.Pow(_t - 1, 5) + 1;
			case GoEaseType.QuintInOut: return _t < 0.5f ? 16 * (float)Math.Pow(_t, 5) : 16 * (float)Math.Pow(_t - 1, 5) + 1;
			case GoEaseType.ExpoIn: return _t == 0 ? 0 : (float)Math.Pow(2, 10 * (_t - 1));
			case GoEaseType.ExpoOut: return _t == 1 ? 1 : 1 - (float)Math.Pow(2, -10 * _t);
			case GoEaseType.BackIn: return _t * _t * ((1.70158f + 1) * _t - 1.70158f);
			case GoEaseType.BounceOut: return bounceOut(_t);
			case GoEaseType.BounceInOut: return _t < 0.5f ? (1 - bounceOut(1 - 2 * _t)) * 0.5f : bounceOut(2 * _t - 1) * 0.5f + 0.5f;
			default: return _t;
		}
	}

	private static float bounceOut(float _t) {
		if (_t < 1 / 2.75f)
			return 7.5625f * _t * _t;
		if (_t < 2 / 2.75f) {
			_t -= 1.5f / 2.75f;
			return 7.5625f * _t * _t + 0.75f;
		}
		if (_t < 2.5f / 2.75f) {
			_t -= 2.25f / 2.75f;
			return 7.5625f * _t * _t + 0.9375f;
		}
		_t -= 2.625f / 2.75f;
		return 7.5625f * _t * _t + 0.984375f;
	}
}
