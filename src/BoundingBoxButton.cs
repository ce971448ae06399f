using UnityEngine;

// A button: onTouch fires when a touch that went down on it is released while still over its collider.
public class BoundingBoxButton : UIControl
{
	public delegate void TouchHandler(BoundingBoxButton _button);
	public event TouchHandler onTouch;

	bool pressed;

	public override void OnTouchDown(InputManager.TouchCollision _collisionInfo)
	{
		pressed = true;
	}

	public override void OnTouchCancelled()
	{
		pressed = false;
	}

	public override void OnTouchUp(InputManager.TouchCollision _collisionInfo)
	{
		if (!pressed)
			return;
		pressed = false;

		RaycastHit hit;
		if (collider.Raycast(_collisionInfo.touchRay, out hit, Mathf.Infinity) && onTouch != null)
			onTouch(this);
	}
}
