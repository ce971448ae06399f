// Stand-in for the Unity engine's Camera: projection and viewport/screen/world conversions (perspective and orthographic); renders nothing.
using System;

namespace UnityEngine {
	public class Camera : Behaviour {
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public int cullingMask = -1;
		public float depth;
		public TransparencySortMode transparencySortMode;

		Matrix4x4 customProjection;
		bool hasCustomProjection;

		public Rect pixelRect {
			get {
				float x0 = Mathf.Clamp01(rect.xMin), x1 = Mathf.Clamp01(rect.xMax), y0 = Mathf.Clamp01(rect.yMin), y1 = Mathf.Clamp01(rect.yMax);
				return new Rect(x0 * Screen.width, y0 * Screen.height, (x1 - x0) * Screen.width, (y1 - y0) * Screen.height);
			}
		}

		/// <summary>
		/// Unity lets aspect be assigned, and the assigned value holds until ResetAspect. This stub
		/// has no setter and always uses the pixel rect's ratio, giving 1 when that rect has zero
		/// height.
		/// </summary>
		public float aspect {
			get {
				Rect pr = pixelRect;
				return pr.height > 0f ? pr.width / pr.height : 1f;
			}
		}

		public Matrix4x4 projectionMatrix {
			get {
				if (hasCustomProjection) {
					return customProjection;
				}
				if (orthographic) {
					float w = orthographicSize * aspect;
					return Matrix4x4.Ortho(-w, w, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
				}
				return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
			set {
				customProjection = value;
				hasCustomProjection = true;
			}
		}

		public void ResetProjectionMatrix() { hasCustomProjection = false; }

		// Camera space looks down -z (OpenGL convention), as in Unity.
		public Matrix4x4 worldToCameraMatrix {
			get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
		}

		public Vector3 WorldToViewportPoint(Vector3 _p) {
			Vector3 cam = worldToCameraMatrix.MultiplyPoint3x4(_p);
			Vector4 clip = projectionMatrix * new Vector4(cam.x, cam.y, cam.z, 1f);
			float w = clip.w != 0f ? clip.w : 1e-6f;
			return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -cam.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 _v) {
			Matrix4x4 view = worldToCameraMatrix;
			Matrix4x4 inv = (projectionMatrix * view).inverse;
			float nx = 2f * _v.x - 1f, ny = 2f * _v.y - 1f;
			Vector3 a = inv.MultiplyPoint(new Vector3(nx, ny, -1f)), b = inv.MultiplyPoint(new Vector3(nx, ny, 1f));
			float da = -view.MultiplyPoint3x4(a).z, db = -view.MultiplyPoint3x4(b).z;
			return a + (b - a) * ((_v.z - da) / (db - da));
		}

		public Vector3 ViewportToScreenPoint(Vector3 _v) {
			Rect pr = pixelRect;
			return new Vector3(pr.x + _v.x * pr.width, pr.y + _v.y * pr.height, _v.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 _p) {
			Rect pr = pixelRect;
			return new Vector3((_p.x - pr.x) / pr.width, (_p.y - pr.y) / pr.height, _p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 _p) { return ViewportToScreenPoint(WorldToViewportPoint(_p)); }

		public Ray ViewportPointToRay(Vector3 _v) {
			Vector3 near = ViewportToWorldPoint(new Vector3(_v.x, _v.y, nearClipPlane));
			Vector3 far = ViewportToWorldPoint(new Vector3(_v.x, _v.y, farClipPlane));
			return new Ray(near, far - near);
		}

		public Ray ScreenPointToRay(Vector3 _p) { return ViewportPointToRay(ScreenToViewportPoint(_p)); }
	}
}
