using UnityEngine;

// The controls tutorial's thumb marker on the race HUD: it stays on the screen point of the road where the thumb
// should be (TutorialControls.SuggestedFingerPos ahead of the player's car) and raises onFingerChanged when that
// point moves to the other half of the screen, so the player swaps thumbs.
public class TutorialFingerGuide : UIControl
{
	public enum Direction
	{
		Left,
		Right
	}

	public delegate void OnFingerChanged(Direction _direction);
	public event OnFingerChanged onFingerChanged;

	// Thumbs put on the guide so far.
	[System.NonSerialized] public int nTouches;

	RaceState raceState;
	Direction direction;

	void Start()
	{
		raceState = FindObjectOfType<RaceState>();
		transform.position = GetGuidePosition(out direction);
	}

	void Update()
	{
		Direction newDirection;
		transform.position = GetGuidePosition(out newDirection);

		if (newDirection != direction)
		{
			direction = newDirection;
			if (onFingerChanged != null)
				onFingerChanged(direction);
		}
	}

	public override void OnTouchDown(InputManager.TouchCollision _collisionInfo)
	{
		nTouches++;
	}

	Vector3 GetGuidePosition(out Direction _direction)
	{
		Display display = raceState.display;
		LapCounter.TargetData data = raceState.lapCounter.GetTargetData(display.target);
		Vector3 point = TutorialControls.SuggestedFingerPos(data, display.raceCamera.camDisp, raceState.lapCounter.circuit);

		Camera camera3D = display.raceCamera.camera;
		_direction = camera3D.WorldToScreenPoint(point).x < Screen.width / 2 ? Direction.Left : Direction.Right;

		return TRN2Utils.GetTargetOnPlaneFromCamera(camera3D, display.camera2D, new Plane(transform.forward, transform.position), point);
	}
}
