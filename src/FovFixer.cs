using UnityEngine;

// Keeps the width the HUD was laid out for (designAspect) in view on narrower screens by widening the camera.
public class FovFixer : MonoBehaviour
{
	public Camera cam;
	public float designAspect = 16f / 9f;

	void Awake()
	{
		if (cam == null)
			cam = GetComponent<Camera>();

		float k = Mathf.Max(1f, designAspect / cam.aspect);
		if (cam.orthographic)
			cam.orthographicSize *= k;
		else
			cam.fieldOfView = 2f * Mathf.Atan(Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) * k) * Mathf.Rad2Deg;
	}
}
