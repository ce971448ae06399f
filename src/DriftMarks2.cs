using System;
using UnityEngine;

// Measures drifts: while the car slides (its velocity more than minAngle away from where it points, above minSpeed)
// the distance it covers is added up; when the slide ends its length is reported.
public class DriftMarks2 : MonoBehaviour {
	public event Action<float> onWheelMarkFinished;

	public float minAngle = 15f;
	public float minSpeed = 5f;

	float length;

	void FixedUpdate() {
		Vector3 velocity = BravoMaths.VectorProjectionOverPlane(rigidbody.velocity, transform.up);
		float angle = Mathf.Abs(BravoMaths.GetSignedAngle(transform.up, transform.forward, velocity));

		if (!rigidbody.isKinematic && velocity.magnitude > minSpeed && angle > minAngle && angle < 180f - minAngle) {
			length += velocity.magnitude * Time.deltaTime;
		} else if (length > 0f) {
			if (onWheelMarkFinished != null) {
				onWheelMarkFinished(length);
			}
			length = 0f;
		}
	}
}
