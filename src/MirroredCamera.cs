/*
 * Each frame after updates, copies the target camera mirrored across the y = 0 plane, flipping the
 * projection vertically and negating position y and pitch.
 */
using UnityEngine;

public class MirroredCamera : MonoBehaviour 
{
	public Camera target;
	
	private void LateUpdate () 
	{
		this.camera.projectionMatrix = this.target.projectionMatrix * Matrix4x4.Scale(new Vector3(1, -1, 1));
		
		this.transform.position = new Vector3(
			target.transform.position.x,
			-target.transform.position.y,
			target.transform.position.z);
		
		this.transform.rotation = Quaternion.Euler(
			-target.transform.rotation.eulerAngles.x,
			target.transform.rotation.eulerAngles.y,
			target.transform.rotation.eulerAngles.z);
	}
}
