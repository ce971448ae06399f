using UnityEngine;

// What the drivers (CarIA, FingerFollow, WheelController, KeyboardVehicleControl) steer: Vehicle (cars, wheel colliders) and SimpleCar (boats, plain rigidbody).
public abstract class IVehicle : MonoBehaviour {
	// Set on the player's car: its drivers pull the player's direction a little toward the road ahead (CarIA of the same object).
	[HideInInspector]
	public bool drivingHelp;

	// Turns toward a world direction.
	public abstract void Steer(Vector3 _dir);

	// Throttle, 1 = full, negative = reverse.
	public abstract void Accelerate(float _acceleration);

	// Releases the throttle and brakes.
	public abstract void Stop();

	// The player's direction, with drivingHelp pulled a quarter of the way toward the road ahead.
	public void SteerHelped(Vector3 _dir) {
		CarIA ia = GetComponent<CarIA>();
		if (drivingHelp && ia != null) {
			_dir = Vector3.Lerp(_dir, (ia.GetTargetPoint() - transform.position).normalized, 0.25f);
		}
		Steer(_dir);
	}
}
