/*
 * Chase camera updated each physics step. It snaps to the target's position and eases from its
 * last rotation toward the target's, zeroing any frozen axes. Then it tilts by `angle` and moves
 * back by `dist` and up by `height` in local space.
 */
using UnityEngine;

public class SpringCamera : MonoBehaviour {
	public Transform target;
	public float dist, angle, height, spring, damp;
	public bool freezeX, freezeY, freezeZ;
	/// <summary>
	/// Holds the rotation from before the tilt and offset, so the tilt is not applied again on top
	/// of itself the next step.
	/// </summary>
	private Quaternion cachedRotation;

	void FixedUpdate () {
		if(target != null){
			transform.position = target.position;
			transform.rotation = cachedRotation;
			float diff = Quaternion.Angle(transform.rotation, target.rotation);
			// The blend factor grows with the angle gap. For example, spring 0.01 and a 30° gap
			// give 0.3, and damp 0.5 lowers that to 0.15. Quaternion.Lerp clamps the factor to
			// 0..1.
			float lerpSpeed = spring * diff;
			transform.rotation = Quaternion.Lerp(transform.rotation, target.rotation, lerpSpeed - damp * lerpSpeed);
			transform.rotation = Quaternion.Euler(!freezeX ? transform.rotation.eulerAngles.x : 0, !freezeY ? transform.rotation.eulerAngles.y : 0, !freezeZ ? transform.rotation.eulerAngles.z : 0);
			cachedRotation = transform.rotation;
			transform.Rotate(Vector3.right, angle, Space.Self);
			transform.Translate(new Vector3(0,height,-dist), Space.Self);
		}
	}
}
