using UnityEngine;

public static class BravoMaths {
	public static int Mod(int _a, int _b) {
		int r = _a % _b;
		return r < 0 ? r + _b : r;
	}

	public static Vector3 VectorProjectionOverPlane(Vector3 _v, Vector3 _normal) {
		return _v - _normal * (Vector3.Dot(_v, _normal) / Vector3.Dot(_normal, _normal));
	}

	// Angle in degrees from _from to _to around _normal, both projected on the plane of _normal (clockwise seen from the normal's tip is positive, as Unity's rotations).
	public static float GetSignedAngle(Vector3 _normal, Vector3 _from, Vector3 _to) {
		Vector3 n = _normal.normalized;
		Vector3 a = VectorProjectionOverPlane(_from, n);
		Vector3 b = VectorProjectionOverPlane(_to, n);
		return Mathf.Atan2(Vector3.Dot(Vector3.Cross(a, b), n), Vector3.Dot(a, b)) * Mathf.Rad2Deg;
	}

	// Puts every object of the hierarchy that the camera does not render on the first layer the camera renders.
	public static void SetCameraRenderRecursive(Transform _t, Camera _camera) {
		int layer = 0;
		while (layer < 31 && (_camera.cullingMask & (1 << layer)) == 0) {
			layer++;
		}
		SetLayerRecursive(_t, _camera.cullingMask, layer);
	}

	static void SetLayerRecursive(Transform _t, int _mask, int _layer) {
		if ((_mask & (1 << _t.gameObject.layer)) == 0) {
			_t.gameObject.layer = _layer;
		}
		foreach (Transform child in _t) {
			SetLayerRecursive(child, _mask, _layer);
		}
	}
}
