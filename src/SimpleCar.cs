using UnityEngine;

// A vehicle without wheel colliders (the boats): the rigidbody is pushed forward up to topSpeed, turned toward the steering
// direction and its sideways slide is damped by grip; squidSound plays while it slides.
public class SimpleCar : IVehicle {
	public float topSpeed = 25f;
	public float acceleration = 12f;
	// Degrees per second.
	public float turnSpeed = 120f;
	public float grip = 4f;
	public AudioSource squidSound;

	public override void Steer(Vector3 _dir) {
		// Signed angle around the car's up axis. At 120°/s and 0.02 s per call, it turns at most
		// 2.4°.
		float angle = BravoMaths.GetSignedAngle(transform.up, transform.forward, _dir);
		float maxTurn = turnSpeed * Time.deltaTime;
		transform.Rotate(Vector3.up, Mathf.Clamp(angle, -maxTurn, maxTurn), Space.World);

		Vector3 localVelocity = transform.InverseTransformDirection(rigidbody.velocity);
		float slide = localVelocity.x;
		// At grip 4 and 0.02 s, this removes 8% of the sideways speed per call.
		localVelocity.x = Mathf.Lerp(localVelocity.x, 0f, grip * Time.deltaTime);
		rigidbody.velocity = transform.TransformDirection(localVelocity);

		// The slide is measured before damping. At topSpeed 25, the sound starts above 6.25.
		if (squidSound != null && Mathf.Abs(slide) > topSpeed * 0.25f && !squidSound.isPlaying) {
			squidSound.Play();
		}
	}

	public override void Accelerate(float _acceleration) {
		float speed = Vector3.Dot(rigidbody.velocity, transform.forward);
		// Thrust applies only below topSpeed scaled by throttle: half throttle caps at 12.5.
		// Reverse is mirrored.
		if (speed * Mathf.Sign(_acceleration) < topSpeed * Mathf.Abs(_acceleration)) {
			rigidbody.velocity += transform.forward * acceleration * _acceleration * Time.deltaTime;
		}
	}

	public override void Stop() {
		rigidbody.velocity = Vector3.Lerp(rigidbody.velocity, Vector3.zero, Time.deltaTime);
	}
}
