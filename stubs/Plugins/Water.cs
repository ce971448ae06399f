// Stand-in for Unity Standard Assets' Water: the reflection and refraction cameras are plain disabled child cameras (one pair per viewing camera), nothing is rendered.
using System.Collections.Generic;
using UnityEngine;

public class Water : MonoBehaviour {
	private Dictionary<Camera, Camera> reflectionCameras = new Dictionary<Camera, Camera>();
	private Dictionary<Camera, Camera> refractionCameras = new Dictionary<Camera, Camera>();

	public void CreateWaterObjects(Camera _currentCamera, out Camera _reflectionCamera, out Camera _refractionCamera) {
		_reflectionCamera = GetCamera(reflectionCameras, "Water Refl Camera", _currentCamera);
		_refractionCamera = GetCamera(refractionCameras, "Water Refr Camera", _currentCamera);
	}

	/// <summary>
	/// Unlike Standard Assets' Water, no render texture is made, and both cameras are made whatever
	/// the water mode.
	/// </summary>
	private Camera GetCamera(Dictionary<Camera, Camera> _cameras, string _name, Camera _currentCamera) {
		Camera cam;
		if (!_cameras.TryGetValue(_currentCamera, out cam) || cam == null) {
			GameObject go = new GameObject(_name + " for " + _currentCamera.name);
			go.transform.parent = transform;
			cam = go.AddComponent<Camera>();
			cam.enabled = false;
			_cameras[_currentCamera] = cam;
		}
		cam.fieldOfView = _currentCamera.fieldOfView;
		cam.nearClipPlane = _currentCamera.nearClipPlane;
		cam.farClipPlane = _currentCamera.farClipPlane;
		cam.orthographic = _currentCamera.orthographic;
		cam.orthographicSize = _currentCamera.orthographicSize;
		return cam;
	}
}
