using UnityEngine;

// Drives the IVehicle of its object along a circuit: it follows the car's place on the path and steers toward a point ahead of it.
public class CarIA : MonoBehaviour {
	public enum Path {
		normalMaxVel,	// the easy path (the circuit's own line)
		HARD,			// the racing line
		nitro			// the racing line, through the nitro triggers
	}

	public Circuit easyCircuit;
	public Circuit hardCircuit;
	public Path path = Path.normalMaxVel;
	// Look-ahead: the car heads for the point of the path MIN_LOOK_AHEAD + speed * nextPointDist meters ahead of it.
	public float nextPointDist = 0.45f;
	public bool controEnabled = true;
	// Throttle multiplier (CarHandicap).
	[HideInInspector]
	public float speedFactor = 1f;

	const float MIN_LOOK_AHEAD = 6f;
	const float SLOW_ANGLE = 45f;

	IVehicle vehicle;
	// Last point of the path that the car has passed (both paths have the same number of points).
	int idx;

	void Start() {
		vehicle = GetComponent<IVehicle>();
		Reset();
	}

	Circuit GetCircuit() {
		return path == Path.normalMaxVel ? easyCircuit : hardCircuit;
	}

	// Finds the car's place on the path again (after it has been placed on the grid or put back on the circuit).
	public void Reset() {
		Circuit circuit = GetCircuit();
		Vector3 pos = transform.position;
		float best = float.MaxValue;
		for (int i = 0; i < circuit.GetNPoints(); i++) {
			float d = (circuit.GetPoint(i) - pos).sqrMagnitude;
			if (d < best) {
				best = d;
				idx = i;
			}
		}
		Track(circuit);
	}

	void Track(Circuit _circuit) {
		Vector3 pos = transform.position;
		int n = _circuit.GetNPoints();
		for (int i = 0; i < n && Vector3.Dot(pos - _circuit.GetPoint(idx + 1), _circuit.GetNormal(idx + 1)) > 0; i++) {
			idx++;
		}
		for (int i = 0; i < n && Vector3.Dot(pos - _circuit.GetPoint(idx), _circuit.GetNormal(idx)) < 0; i++) {
			idx--;
		}
		idx = BravoMaths.Mod(idx, n);
	}

	// The point of the path the car heads for.
	public Vector3 GetTargetPoint() {
		Circuit circuit = GetCircuit();
		float remaining = MIN_LOOK_AHEAD + rigidbody.velocity.magnitude * nextPointDist + Vector3.Dot(transform.position - circuit.GetPoint(idx), circuit.GetDir(idx));
		int i = idx;
		for (int n = 0; n < circuit.GetNPoints() && remaining > circuit.GetLength(i); n++) {
			remaining -= circuit.GetLength(i);
			i++;
		}
		return circuit.GetPoint(i) + circuit.GetDir(i) * remaining;
	}

	void FixedUpdate() {
		Track(GetCircuit());

		if (!controEnabled) {
			return;
		}

		Vector3 dir = GetTargetPoint() - transform.position;
		float angle = Mathf.Abs(BravoMaths.GetSignedAngle(transform.up, transform.forward, dir));
		vehicle.Steer(dir);
		vehicle.Accelerate(speedFactor * (angle > SLOW_ANGLE ? 0.5f : 1f));
	}
}
