using UnityEngine;

// Steering with the HUD wheel: the wheel's angle on screen is the direction the car heads for (0 = screen right, 90 = screen up),
// seen on the road from the race camera. The car always accelerates; the direction marker shows the heading.
public class WheelController : MonoBehaviour {
	public RaceCamera cam;
	public HUDWheel hudWheel;

	const float MARKER_DIST = 3f;

	GameObject directionMarker;
	IVehicle vehicle;

	void Awake() {
		vehicle = GetComponent<IVehicle>();
	}

	// Turns the wheel so that it points to a world direction.
	public void Set(Vector3 _dir) {
		float x = Vector3.Dot(_dir, ScreenRight());
		float y = Vector3.Dot(_dir, ScreenUp());
		hudWheel.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(y, x) * Mathf.Rad2Deg);
	}

	public void CreateDirectionMarker(GameObject _prefab) {
		directionMarker = (GameObject)Instantiate(_prefab);
	}

	Vector3 GetDirection() {
		float angle = hudWheel.transform.rotation.eulerAngles.z * Mathf.Deg2Rad;
		return (ScreenRight() * Mathf.Cos(angle) + ScreenUp() * Mathf.Sin(angle)).normalized;
	}

	// World directions on the road of the screen's right and up.
	Vector3 ScreenRight() {
		Vector3 right = BravoMaths.VectorProjectionOverPlane(cam.transform.right, Vector3.up).normalized;
		return cam.mirror ? -right : right;
	}

	Vector3 ScreenUp() {
		return BravoMaths.VectorProjectionOverPlane(cam.transform.up, Vector3.up).normalized;
	}

	void FixedUpdate() {
		Vector3 dir = GetDirection();
		vehicle.SteerHelped(dir);
		vehicle.Accelerate(1f);

		directionMarker.SetActive(true);
		directionMarker.transform.position = transform.position + dir * MARKER_DIST;
		directionMarker.transform.rotation = Quaternion.LookRotation(dir);
	}

	void OnDisable() {
		if (directionMarker != null) {
			directionMarker.SetActive(false);
		}
	}

	void OnDestroy() {
		Destroy(directionMarker);
	}
}
