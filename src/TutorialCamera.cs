/*
 * Copies a source camera's pose, projection, clip planes and viewport once in Set. After that,
 * only the orthographic size keeps following that camera, every frame.
 */
using UnityEngine;

public class TutorialCamera : MonoBehaviour 
{
	private Camera cameraTarget;

	public void Set(Camera _cam)
	{
		cameraTarget = _cam;

		this.transform.position = _cam.transform.position;
		this.transform.rotation = _cam.transform.rotation;

		this.camera.orthographic = _cam.orthographic;
		this.camera.orthographicSize = _cam.orthographicSize;
		this.camera.nearClipPlane = _cam.nearClipPlane;
		this.camera.farClipPlane = _cam.farClipPlane;
        this.camera.rect = _cam.rect;
	}

	public void Update()
	{
		if (cameraTarget != null)
		{
			this.camera.orthographicSize = cameraTarget.orthographicSize;
		}
	}
}
