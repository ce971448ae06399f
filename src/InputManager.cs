using UnityEngine;
using System.Collections.Generic;
using System.Linq;

// Sits on a camera's object and carries the touches of the screen to the UIControls that camera shows.
// One InputManager a frame dispatches for all: a new touch goes to the managers in order of camera depth (highest
// first; only the top pop-up's own managers while a pop-up is shown); the first whose camera ray hits a collider on
// its culling mask takes it: the nearest enabled UIControl gets OnTouchDown, a collider without UIControl blocks it.
// The control keeps the touch: moves and release go to it, with the point where the ray meets its collisionPlane.
// Escape presses the backUIControl of the first manager that has one.
public class InputManager : MonoBehaviour
{
	public class TouchInfo
	{
		public Vector3 collPoint;
		public InputManager inputManager;
		public UIControl uicontrol;
	}

	public class TouchCollision
	{
		public TouchInfo touchInfo;
		public Ray touchRay;

		public TouchCollision(TouchInfo _touchInfo, Ray _touchRay)
		{
			touchInfo = _touchInfo;
			touchRay = _touchRay;
		}
	}

	public UIControl backUIControl;

	static List<InputManager> managers = new List<InputManager>();
	static Dictionary<int, TouchInfo> touches = new Dictionary<int, TouchInfo>();

	void OnEnable()
	{
		managers.Add(this);
	}

	void OnDisable()
	{
		managers.Remove(this);
	}

	void Update()
	{
		managers.RemoveAll((InputManager _m) => _m == null);
		if (managers[0] == this)
			Dispatch();
	}

	static void Dispatch()
	{
		Touch[] current = Input.touches;

		foreach (int id in touches.Keys.ToArray())
		{
			TouchInfo info = touches[id];
			if (!current.Any((Touch _t) => _t.fingerId == id) || info.uicontrol == null || !info.uicontrol.gameObject.activeInHierarchy
				|| info.inputManager == null || !info.inputManager.enabled || !info.inputManager.gameObject.activeInHierarchy)
				Cancel(id);
		}

		foreach (Touch touch in current)
		{
			switch (touch.phase)
			{
				case TouchPhase.Began:
					Begin(touch);
					break;
				case TouchPhase.Moved:
				case TouchPhase.Stationary:
					Move(touch);
					break;
				case TouchPhase.Ended:
					End(touch);
					break;
				case TouchPhase.Canceled:
					Cancel(touch.fingerId);
					break;
			}
		}

		if (Input.GetKeyDown(KeyCode.Escape))
			Back();
	}

	static List<InputManager> Candidates()
	{
		IEnumerable<InputManager> list = managers;
		TRN2PopUp top = TRN2PopUpManager.Instantiated() ? TRN2PopUpManager.Instance.GetTop() : null;
		if (top != null && top.GetComponentInChildren<InputManager>() != null)
			list = list.Where((InputManager _m) => _m.GetComponentInParent<TRN2PopUp>() == top);
		return list.OrderByDescending((InputManager _m) => _m.camera.depth).ToList();
	}

	static void Begin(Touch _touch)
	{
		if (touches.ContainsKey(_touch.fingerId))
			Cancel(_touch.fingerId);

		foreach (InputManager manager in Candidates())
		{
			Camera cam = manager.camera;
			if (!cam.pixelRect.Contains(_touch.position))
				continue;

			Ray ray = cam.ScreenPointToRay(_touch.position);
			RaycastHit[] hits = Physics.RaycastAll(ray, Mathf.Infinity, cam.cullingMask);
			if (hits.Length == 0)
				continue;

			foreach (RaycastHit hit in hits.OrderBy((RaycastHit _h) => _h.distance))
			{
				UIControl control = hit.collider.GetComponent<UIControl>();
				if (control != null && !control.enabled)
					continue;
				if (control != null)
					Deliver(_touch.fingerId, manager, control, hit.point, ray);
				return;
			}
			return;
		}
	}

	static void Deliver(int _fingerId, InputManager _manager, UIControl _control, Vector3 _point, Ray _ray)
	{
		TouchInfo info = new TouchInfo();
		info.inputManager = _manager;
		info.uicontrol = _control;
		info.collPoint = _point;

		if (_control.touchesIds.Count == 0)
		{
			_control.collisionPlane.SetNormalAndPosition(_control.transform.forward.normalized, _point);
			_control.relativeHitPosition = _control.transform.position - _point;
		}

		_control.touchesIds.Add(_fingerId);
		touches[_fingerId] = info;
		_control.OnTouchDown(new TouchCollision(info, _ray));
	}

	// The ray of a held touch comes from the camera of the manager the touch now belongs to (a tutorial may hand it on).
	static Ray Follow(TouchInfo _info, Touch _touch)
	{
		Ray ray = _info.inputManager.camera.ScreenPointToRay(_touch.position);
		float distance;
		if (_info.uicontrol.collisionPlane.Raycast(ray, out distance))
			_info.collPoint = ray.GetPoint(distance);
		return ray;
	}

	static void Move(Touch _touch)
	{
		TouchInfo info;
		if (!touches.TryGetValue(_touch.fingerId, out info))
			return;

		Ray ray = Follow(info, _touch);
		info.uicontrol.OnTouchMoved(new TouchCollision(info, ray));
	}

	static void End(Touch _touch)
	{
		TouchInfo info;
		if (!touches.TryGetValue(_touch.fingerId, out info))
			return;

		touches.Remove(_touch.fingerId);
		Ray ray = Follow(info, _touch);
		info.uicontrol.touchesIds.Remove(_touch.fingerId);
		info.uicontrol.OnTouchUp(new TouchCollision(info, ray));
	}

	static void Cancel(int _fingerId)
	{
		TouchInfo info;
		if (!touches.TryGetValue(_fingerId, out info))
			return;

		touches.Remove(_fingerId);
		if (info.uicontrol != null)
		{
			info.uicontrol.touchesIds.Remove(_fingerId);
			info.uicontrol.OnTouchCancelled();
		}
	}

	static void Back()
	{
		foreach (InputManager manager in Candidates())
		{
			UIControl control = manager.backUIControl;
			if (control == null || !control.gameObject.activeInHierarchy)
				continue;

			Camera cam = manager.camera;
			Vector3 point = control.collider.bounds.center;
			Ray ray = cam.ScreenPointToRay(cam.WorldToScreenPoint(point));

			TouchInfo info = new TouchInfo();
			info.inputManager = manager;
			info.uicontrol = control;
			info.collPoint = point;
			control.collisionPlane.SetNormalAndPosition(control.transform.forward.normalized, point);
			control.relativeHitPosition = control.transform.position - point;

			TouchCollision collision = new TouchCollision(info, ray);
			control.OnTouchDown(collision);
			control.OnTouchUp(collision);
			return;
		}
	}
}
