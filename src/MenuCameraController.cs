/*
 * Touch surface for the menu camera. Drags become angular speed, scaled by screen size, k and
 * frame time. A touch that stays within about 31.6 local units of its start raycasts against the
 * HUD layer on release, reports the hit transform and plays the click sound.
 */
using UnityEngine;

public class MenuCameraController : UIControl
{
	public MenuCamera menuCamera;
	public float k;
	public AudioClip clickSound;
	
	private Vector3 collPoint;
	private bool moved;
	
	public delegate void OnTransformClicked(Transform _t);
	public event OnTransformClicked onTransformClicked;

    public override void OnTouchMoved(InputManager.TouchCollision _collisionInfo)
	{
		Vector2 delta;
		
		// Reads the first tracked touch's delta rather than the collision info.
		delta.x = InputHandler.Touches[0].deltaPosition.x / Screen.width * k * Time.deltaTime;
		delta.y = -InputHandler.Touches[0].deltaPosition.y / Screen.height * k * Time.deltaTime;
		menuCamera.AddSpeed(delta);
		
		if (!moved)
		{
			Vector3 v;
			
			v = transform.InverseTransformPoint(_collisionInfo.touchInfo.collPoint);
			// Squared distance 1000 corresponds to about 31.6 units in this transform's local
			// space.
			if ((collPoint - v).sqrMagnitude > 1000)
				moved = true;
		}
	}
	
	public override void OnTouchDown(InputManager.TouchCollision _collisionInfo)
	{
		collPoint = transform.InverseTransformPoint(_collisionInfo.touchInfo.collPoint);
		moved = false;
	}
	
	public override void OnTouchUp(InputManager.TouchCollision _collisionInfo)
	{
		if (!moved)
		{
			RaycastHit hit;
			
			if (Physics.Raycast(_collisionInfo.touchRay, out hit, float.PositiveInfinity, 1 << LayerMask.NameToLayer("HUD")))
			{
				if (onTransformClicked != null)
				{
					onTransformClicked(hit.transform);
					// The sound plays only when something is subscribed to onTransformClicked.
					SoundManager.Instance.Play2DSound(clickSound);
				}
			}
		}
	}
}
