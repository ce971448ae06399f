using UnityEngine;

// Touch driving: while a finger is on the screen the car heads for the point of the road under it.
public class FingerFollow : MonoBehaviour {
	// Also follow fingers that a UI control holds (the controls tutorial's finger guide covers the screen).
	public bool alwaysWork;

	GameObject fingerMarker;
	IVehicle vehicle;
	Camera cam;

	void Start() {
		vehicle = GetComponent<IVehicle>();
		cam = ((RaceCamera)FindObjectOfType(typeof(RaceCamera))).camera;
	}

	public void CreateFingerMarker(GameObject _prefab) {
		fingerMarker = (GameObject)Instantiate(_prefab);
		fingerMarker.SetActive(false);
	}

	void FixedUpdate() {
		Vector3 point;
		if (!GetTouchedPoint(out point)) {
			vehicle.Stop();
			fingerMarker.SetActive(false);
			return;
		}

		fingerMarker.SetActive(true);
		fingerMarker.transform.position = point;

		Vector3 dir = (point - transform.position).normalized;
		vehicle.SteerHelped(dir);
		vehicle.Accelerate(1f);
	}

	bool GetTouchedPoint(out Vector3 _point) {
		_point = Vector3.zero;
		foreach (Touch touch in Input.touches) {
			if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled || (!alwaysWork && IsOnUI(touch.fingerId))) {
				continue;
			}

			Ray ray = cam.ScreenPointToRay(touch.position);
			Plane road = new Plane(Vector3.up, transform.position);
			float dist;
			if (road.Raycast(ray, out dist)) {
				_point = ray.GetPoint(dist);
				return true;
			}
		}
		return false;
	}

	bool IsOnUI(int _fingerId) {
		foreach (Object o in FindObjectsOfType(typeof(UIControl))) {
			if (((UIControl)o).touchesIds.Contains(_fingerId)) {
				return true;
			}
		}
		return false;
	}

	void OnDisable() {
		if (fingerMarker != null) {
			fingerMarker.SetActive(false);
		}
	}

	void OnDestroy() {
		Destroy(fingerMarker);
	}
}
