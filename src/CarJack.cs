using UnityEngine;

// The workshop's jack: raises the car (Up) to show its chassis and engine and lowers it back (Down).
public class CarJack : MonoBehaviour {
	public enum Direction {
		Down,
		Up
	}

	public Direction direction = Direction.Down;
	public float height = 0.4f;
	public float speed = 1f;

	float lift;

	void Update() {
		float target = direction == Direction.Up ? height : 0f;
		float step = speed * Time.deltaTime;
		float newLift = Mathf.Clamp(target, lift - step, lift + step);
		transform.Translate(Vector3.up * (newLift - lift), Space.World);
		lift = newLift;
	}
}
