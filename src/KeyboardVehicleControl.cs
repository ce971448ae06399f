using UnityEngine;

// Drives the car with the arrow keys or WASD: up/W accelerates, down/S brakes and reverses, left/right turn the car.
public class KeyboardVehicleControl : MonoBehaviour {
	public RaceCamera cam;

	const float TURN_ANGLE = 45f;

	IVehicle vehicle;

	void Start() {
		vehicle = GetComponent<IVehicle>();
	}

	void FixedUpdate() {
		float throttle = (Pressed(KeyCode.UpArrow, KeyCode.W) ? 1f : 0f) - (Pressed(KeyCode.DownArrow, KeyCode.S) ? 1f : 0f);
		float turn = (Pressed(KeyCode.RightArrow, KeyCode.D) ? 1f : 0f) - (Pressed(KeyCode.LeftArrow, KeyCode.A) ? 1f : 0f);

		// A mirrored race shows the screen flipped: left on screen is right in the world
		if (cam.mirror) {
			turn = -turn;
		}

		if (throttle == 0f) {
			vehicle.Stop();
		} else {
			vehicle.Accelerate(throttle);
		}
		vehicle.Steer(Quaternion.Euler(0f, turn * TURN_ANGLE, 0f) * transform.forward);
	}

	bool Pressed(KeyCode _key, KeyCode _alt) {
		return Input.GetKey(_key) || Input.GetKey(_alt);
	}
}
