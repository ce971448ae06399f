using UnityEngine;

// Marks the point of the road that a car heads for, pointing the way.
public class TrackHelper : MonoBehaviour {
	CarIA target;

	public void SetTarget(CarIA _target) {
		target = _target;
	}

	void LateUpdate() {
		Vector3 point = target.GetTargetPoint();
		transform.position = point;
		transform.rotation = Quaternion.LookRotation(point - target.transform.position);
	}
}
