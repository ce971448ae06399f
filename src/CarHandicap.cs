using UnityEngine;

// Keeps a CPU car near its place relative to another car (the player or the next CPU): it speeds up when it falls behind
// that place and slows down when it gets ahead, within [minHandicap, maxHandicap], and takes the racing line when far behind.
public class CarHandicap : MonoBehaviour {
	// Meters off its place at which the car gets the whole handicap.
	const float HANDICAP_DISTANCE = 20f;

	[HideInInspector]
	public float handicap;

	LapCounter.TargetData me;
	LapCounter.TargetData target;
	float minHandicap;
	float maxHandicap;
	float offset;
	float hardOffset;
	bool changePath;
	CarIA ia;

	public void Set(Blackboard.ScenarioType _category, LapCounter.TargetData _me, LapCounter.TargetData _target, float _minHandicap, float _maxHandicap, float _offset, float _hardOffset) {
		Set(_category, _me, _target, _minHandicap, _maxHandicap, _offset, _hardOffset, true);
	}

	// _offset: meters ahead of the target where the car should be; _hardOffset: behind that point it takes the racing line; _changePath: whether it may switch paths.
	public void Set(Blackboard.ScenarioType _category, LapCounter.TargetData _me, LapCounter.TargetData _target, float _minHandicap, float _maxHandicap, float _offset, float _hardOffset, bool _changePath) {
		me = _me;
		target = _target;
		minHandicap = _minHandicap;
		maxHandicap = _maxHandicap;
		offset = _offset;
		hardOffset = _hardOffset;
		changePath = _changePath;
		ia = GetComponent<CarIA>();
	}

	void Update() {
		float behind = target.GetRealDistance() - me.GetRealDistance();
		handicap = Mathf.Clamp((behind + offset) / HANDICAP_DISTANCE, minHandicap, maxHandicap);
		ia.speedFactor = 1f + handicap;

		if (changePath) {
			ia.path = behind + hardOffset > 0f ? CarIA.Path.HARD : CarIA.Path.normalMaxVel;
		}
	}
}
