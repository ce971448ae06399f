using UnityEngine;

// The menu's rendering camera: MoveToTarget carries it in _seconds from where it is to the view of another camera
// (position, rotation, projection), then keeps to that camera's view.
public class CameraManager : MonoBehaviour
{
	Camera target;
	float duration;
	float time;
	Vector3 startPosition;
	Quaternion startRotation;
	float startFov;
	float startSize;

	public void MoveToTarget(Camera _target, int _seconds)
	{
		target = _target;
		duration = _seconds;
		time = 0;
		startPosition = transform.position;
		startRotation = transform.rotation;
		startFov = camera.fieldOfView;
		startSize = camera.orthographicSize;
		camera.orthographic = _target.orthographic;
	}

	void LateUpdate()
	{
		if (target == null)
			return;

		time += Time.deltaTime;
		float t = duration > 0 ? Mathf.Clamp01(time / duration) : 1f;
		t = t * t * (3f - 2f * t);

		transform.position = Vector3.Lerp(startPosition, target.transform.position, t);
		transform.rotation = Quaternion.Lerp(startRotation, target.transform.rotation, t);
		camera.fieldOfView = Mathf.Lerp(startFov, target.fieldOfView, t);
		camera.orthographicSize = Mathf.Lerp(startSize, target.orthographicSize, t);
	}
}
