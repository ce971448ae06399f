// Replacement of GoKit's (prime31) GoTweenConfig: the fluent description of what a tween animates and how.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoTweenConfig {
	public class Property {
		public string name;
		public bool isFloat;
		public Vector3 value;
		public bool isRelative;
	}

	public List<Property> properties = new List<Property>();
	public GoEaseType easeType = GoEaseType.Linear;
	public bool isFrom;
	public int iterations = 1;
	public GoLoopType loopType = GoLoopType.RestartFromBeginning;
	public Action<AbstractGoTween> onStartHandler;
	public Action<AbstractGoTween> onCompleteHandler;

	private GoTweenConfig add(string _name, bool _isFloat, Vector3 _value, bool _isRelative) {
		properties.Add(new Property() { name = _name, isFloat = _isFloat, value = _value, isRelative = _isRelative });
		return this;
	}

	public GoTweenConfig position(Vector3 _endValue, bool _isRelative = false) {
		return add("position", false, _endValue, _isRelative);
	}

	public GoTweenConfig localPosition(Vector3 _endValue, bool _isRelative = false) {
		return add("localPosition", false, _endValue, _isRelative);
	}

	public GoTweenConfig scale(Vector3 _endValue, bool _isRelative = false) {
		return add("localScale", false, _endValue, _isRelative);
	}

	public GoTweenConfig scale(float _endValue, bool _isRelative = false) {
		return add("localScale", false, new Vector3(_endValue, _endValue, _endValue), _isRelative);
	}

	public GoTweenConfig floatProp(string _propertyName, float _endValue, bool _isRelative = false) {
		return add(_propertyName, true, new Vector3(_endValue, 0, 0), _isRelative);
	}

	public GoTweenConfig setEaseType(GoEaseType _easeType) {
		easeType = _easeType;
		return this;
	}

	public GoTweenConfig setIsFrom() {
		isFrom = true;
		return this;
	}

	public GoTweenConfig setIterations(int _iterations, GoLoopType _loopType) {
		iterations = _iterations;
		loopType = _loopType;
		return this;
	}

	public GoTweenConfig onStart(Action<AbstractGoTween> _onStart) {
		onStartHandler = _onStart;
		return this;
	}

	public GoTweenConfig onComplete(Action<AbstractGoTween> _onComplete) {
		onCompleteHandler = _onComplete;
		return this;
	}
}
