/*
 * Orbit camera that looks at a target transform from a distance and a pair of angles relative to
 * that target's rotation. Set starts a blend from the pose shown last frame to the new settings.
 * AddSpeed adds angular momentum that decays by drag. Pitch is always clamped to 10–60; yaw is
 * clamped only after SetAngleXLim, since Set disables the yaw limit with -9999.
 */
using UnityEngine;

public class MenuCamera : MonoBehaviour
{
	[System.Serializable]
	public class Data
	{
		[HideInInspector]
		public Vector3 target;
		public float distance;
		public Vector2 ang;
		public Vector2 vpPos;
		
		public void Copy(Data _data)
		{
			target = _data.target;
			distance = _data.distance;
			vpPos = _data.vpPos;
			ang = _data.ang;
		}
	};

	public float drag;
	public AnimationCurve interpolationCurve;
	public Data data;
	
	private float t;
	private Data data0 = new Data();
	private Data frameData = new Data();
	private Vector2 speed = new Vector2();
	private Vector2 angleXLim = new Vector2();

	[HideInInspector]
	public Transform target;

	public void Set(Transform _target, float _distance, Vector2 _angle, Vector2 _vpPos)
	{
		t = 0;
		// frameData holds the pose actually shown last frame, so a Set during a running blend
		// continues from the current view without a jump.
		data0.Copy(frameData);
		
		target = _target;
		data.ang = _angle;
		data.distance = _distance;
		data.vpPos = _vpPos;
		angleXLim.x = -9999;
		speed = Vector2.zero;
	}
	
	public void SetAngleXLim(float _minX, float _maxX)
	{
		angleXLim.x = _minX;
		angleXLim.y = _maxX;
	}
	
	public void AddSpeed(Vector2 _speed)
	{
		speed += _speed;
	}
	
	public Vector2 Angle {
		get {
			return data.ang;
		}
		set {
			data.ang = value;
		}
	}

	void Update()
	{
		// The step is proportional to the speed's length, so speed decays by drag*deltaTime of
		// itself each frame: drag 2 at 60 fps removes about 3.3% per frame.
		speed = Vector3.MoveTowards(speed, Vector3.zero, speed.magnitude * drag * Time.deltaTime);
		data.ang += speed;
		data.ang.y = Mathf.Clamp(data.ang.y, 10, 60);
		
		if (angleXLim.x != -9999)
			data.ang.x = Mathf.Clamp(data.ang.x, angleXLim.x, angleXLim.y);
		
		frameData.Copy(data);

		frameData.target = target.position;
		// Adds the target's yaw and pitch so the configured angles follow the target's
		// orientation.
		frameData.ang.Set(frameData.ang.x + target.rotation.eulerAngles.y, frameData.ang.y + target.rotation.eulerAngles.x);
		
		if (t < 1)
		{
			float speed = 0.5f;
			
			// t advances 0.5 per second, so a blend lasts 2 seconds, shaped by interpolationCurve.
			t = Mathf.Clamp(t + speed * Time.deltaTime, 0, 1);
			float v = interpolationCurve.Evaluate(t);
			
			frameData.target = Vector3.Lerp(data0.target, frameData.target, v);
			frameData.distance = Mathf.Lerp(data0.distance, frameData.distance, v);
			frameData.vpPos = Vector2.Lerp(data0.vpPos, frameData.vpPos, v);
			frameData.ang.x = Mathf.LerpAngle(data0.ang.x, frameData.ang.x, v);
			frameData.ang.y = Mathf.LerpAngle(data0.ang.y, frameData.ang.y, v);
		}

		transform.position = frameData.target;
		transform.localRotation = Quaternion.Euler(frameData.ang.y, frameData.ang.x, 0);
		transform.Translate(0, 0, -frameData.distance, Space.Self);
		// The orbit position is replaced by a position from TRN2Utils, computed from vpPos and the
		// target.
		transform.position = TRN2Utils.GetCameraPosToFitObj(camera, frameData.vpPos, frameData.target);
	}
}
