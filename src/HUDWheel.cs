/*
 * Turns the on-screen wheel around z to face the touch. The angle comes from Atan2 of the offset,
 * so a touch straight above gives 90 degrees.
 */
using UnityEngine;

public class HUDWheel : UIControl 
{
	public override void OnTouchMoved(InputManager.TouchCollision _collisionInfo) 
    {
		Vector3 distance = _collisionInfo.touchInfo.collPoint - transform.position;

        float radian = Mathf.Atan2 (distance.y, distance.x);
        float angle = radian * Mathf.Rad2Deg;

        transform.rotation = Quaternion.Euler(new Vector3(0, 0, angle));
    }

}
