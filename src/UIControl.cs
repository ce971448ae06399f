using UnityEngine;
using System.Collections.Generic;

// Something on screen that takes touches: InputManager hands it the touches that go down on its collider and keeps
// sending it their moves and release. collisionPlane (through the first hit point, facing the control) gives the
// touch's point while it moves; relativeHitPosition is the control's position minus that first hit point.
public class UIControl : MonoBehaviour
{
	[HideInInspector] public Plane collisionPlane;
	[HideInInspector] public Vector3 relativeHitPosition;
	[HideInInspector] public List<int> touchesIds = new List<int>();

	public virtual void OnTouchDown(InputManager.TouchCollision _collisionInfo) { }
	public virtual void OnTouchMoved(InputManager.TouchCollision _collisionInfo) { }
	public virtual void OnTouchUp(InputManager.TouchCollision _collisionInfo) { }
	public virtual void OnTouchCancelled() { }
}
