/*
 * Top-down follow camera for a race car. Start creates an AudioListener if the scene has none,
 * turns the margins into a viewport area, and sets up water cameras when mirroring. FixedUpdate
 * keeps the target cached through SetTarget, drops the target when it is deactivated, and calls
 * Step. Step turns the camera toward the circuit direction a little ahead of the car. It then
 * moves the camera so the car's track point falls inside the margin area, on the side opposite its
 * heading.
 */
using UnityEngine;
using System;
using FyberPlugin;

public class RaceCamera : TRN2Camera
{
	[Serializable]
	public class Margins
	{
		public float top;
		public float bottom;
		public float left;
		public float right;
	}

	public Transform target = null;
	public float height = 10;
	public Margins margins;

	public int camDisp = 5;

	public float adjustForce = 1;
	public float camFilter = 0.02f;
	public float camFilterPos = 0.1f;
	
	public LapCounter lapCounter;

	/// <summary>
	/// Assigned only when Start creates its own listener; otherwise it stays null and is never
	/// reparented.
	/// </summary>
	private AudioListener audioListener;

	private Transform cachedTarget;
	private Transform targetCachedTransform = null;

	private Vector3 carViewportPos;
	private Vector2 areaCenter;
	private Vector2 areaDims;
	
	private Vector3 targetDir;
	private Vector3 targetPos;
	
	
	void Start()
	{
		AudioListener al = FindObjectOfType(typeof(AudioListener)) as AudioListener;
		if(al == null)
		{
			GameObject listenerObj = new GameObject("Audio Listener");
			audioListener = listenerObj.AddComponent<AudioListener>();
		}
		
		// Viewport y grows upward, so the top margin is measured down from 1. For example, margins
		// left 0.1, right 0.2, bottom 0.1, top 0.3 give dims (0.7, 0.6) and center (0.45, 0.4).
		areaDims = new Vector2(1 - margins.left - margins.right, 1 - margins.bottom - margins.top);
		areaCenter = new Vector2(margins.left + areaDims.x / 2, 1 - (margins.top + areaDims.y / 2));
		
		if(mirror)
		{
			Water water = (Water)FindObjectOfType(typeof(Water));
			if(water != null)
			{
				Camera reflectionCamera, refractionCamera;
				water.CreateWaterObjects(camera, out reflectionCamera, out refractionCamera);
				
				refractionCamera.gameObject.AddComponent<TRN2Camera>().mirror = mirror;
			}
		}
	}

	void FixedUpdate()
	{
		if(target != null)
		{
			if(cachedTarget != target)
				SetTarget(target);
				
			// Step still runs this frame, because targetCachedTransform is not cleared.
			if(!target.gameObject.activeSelf)
			{
				target = cachedTarget = null;
				if(audioListener != null)
					audioListener.transform.parent = null;
			}
			
			Step(adjustForce, camFilter, camFilterPos);
		}
	}
	
	/// <summary>
	/// The listener follows the target by becoming its child at the same pose.
	/// </summary>
	public void SetTarget(Transform _target)
	{
		target = _target;
		targetCachedTransform = _target;
		cachedTarget = _target;
		
		if(audioListener != null && cachedTarget != null)
		{
			audioListener.transform.parent = cachedTarget;
			audioListener.transform.position = cachedTarget.position;
			audioListener.transform.rotation = cachedTarget.rotation;
		}
	}
	
	public void Step(float _adjustForce, float _camFilter, float _camFilterPos)
	{
		if(lapCounter != null)
		{
			LapCounter.TargetData data = lapCounter.GetTargetData(targetCachedTransform);
			if(data != null)
			{
				Circuit circuit = lapCounter.circuit;
				
				int idx = data.currentIdx;
				// Gives the distance from the start of the current segment to a point camDisp
				// ahead. The loop carries the excess into later segments. With camDisp 5, segment
				// lengths 4 and 10, and percent 0.5, value is 7. That exceeds 4, so value becomes
				// 3 in the next segment, and the direction is lerped at 0.3.
				float value = camDisp + circuit.GetLength(idx) * data.percent;
				
				for(; value > circuit.GetLength(idx); value -= circuit.GetLength(idx), idx++);
				
				targetDir = Vector3.Lerp(circuit.GetDir(idx), circuit.GetDir(idx + 1), value / circuit.GetLength(idx));
				
				// The x component is made non-negative and z is negated before the angle is
				// measured.
				Vector3 authenticTargetDir;
				if(targetDir.x > 0)
					authenticTargetDir = new Vector3(targetDir.x, 0, -targetDir.z);
				else
					authenticTargetDir = new Vector3(-targetDir.x, 0, -targetDir.z);

                float signedAngle = BravoMaths.GetSignedAngle(Vector3.up, transform.right * Screen.width - transform.forward * Screen.height, authenticTargetDir);

				// Turning by only a _camFilter fraction of the angle each step smooths the
				// rotation.
				transform.Rotate(Vector3.up, signedAngle * _camFilter, Space.World);

                Vector3 targetCircuitPoint = Vector3.Lerp(circuit.GetPoint(data.currentIdx), circuit.GetPoint(data.currentIdx + 1), data.percent);
				// targetPos closes a _camFilterPos share of the gap to the car's track point each
				// step; 0.1 closes 10%. Its height is always taken from the car.
				targetPos += (targetCircuitPoint - targetPos) * _camFilterPos;
				targetPos.y = targetCachedTransform.position.y;
			}
			DebugDrawer.Instance.DrawPoint(targetPos, Color.green);
		}
		else
		{
			// Without a lap counter, the car's own heading and position are used directly.
			targetDir = targetCachedTransform.forward;
			targetPos = targetCachedTransform.position;
		}
		
		// The camera is held at a constant height above the car.
		transform.position = new Vector3(transform.position.x, targetCachedTransform.position.y + height, transform.position.z);
		
		
		// The heading is moved into camera space, flattened and normalized, then placed opposite
		// itself within the area. des.x = 1, des.z = 0 gives viewport (center.x - dims.x/2,
		// center.y), the left edge of the area.
		Vector3 des = BravoMaths.VectorProjectionOverPlane(InverseTransformVector(targetDir), Vector3.up).normalized;
		des = new Vector3(areaCenter.x, areaCenter.y, 0) + new Vector3(-des.x * 0.5f * areaDims.x, -des.z * 0.5f * areaDims.y, 0);

		// carViewportPos eases toward des; an _adjustForce of 1 snaps it there.
		carViewportPos += (des - carViewportPos) * _adjustForce;
		
		// A ray through that viewport point meets the horizontal plane at car height. Shifting the
		// camera by the difference puts targetPos under that viewport point.
		Ray ray = camera.ViewportPointToRay(carViewportPos);
		Plane plane = new Plane(Vector3.up, targetCachedTransform.position);
		
		float dist;
		plane.Raycast(ray, out dist);
		
		Vector3 pos = ray.GetPoint(dist);
		
		transform.position += targetPos - pos;
	}
	
	/// <summary>
	/// Outlines the margin area one unit beyond the near clip plane.
	/// </summary>
	public void OnDrawGizmosSelected()
	{
		Vector3 topLeftPoint = camera.ViewportToWorldPoint(new Vector3(margins.left, 1 - margins.top, camera.nearClipPlane + 1));
		Vector3 topRightPoint = camera.ViewportToWorldPoint(new Vector3(1 - margins.right, 1 - margins.top, camera.nearClipPlane + 1));
		
		Vector3 bottomLeftPoint = camera.ViewportToWorldPoint(new Vector3(margins.left, margins.bottom, camera.nearClipPlane + 1));
		Vector3 bottomRightPoint = camera.ViewportToWorldPoint(new Vector3(1 - margins.right, margins.bottom, camera.nearClipPlane + 1));
		
		
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(topLeftPoint, topRightPoint);
		Gizmos.DrawLine(topRightPoint, bottomRightPoint);
		Gizmos.DrawLine(bottomRightPoint, bottomLeftPoint);
		Gizmos.DrawLine(bottomLeftPoint, topLeftPoint);
	}
	
	/// <summary>
	/// Marks the position TutorialControls suggests for the finger, in red.
	/// </summary>
	public void OnDrawGizmos()
	{
		if(lapCounter != null)
		{
			LapCounter.TargetData data = lapCounter.GetTargetData(targetCachedTransform);
			if(data != null)
			{
				Gizmos.color = Color.red;
				Gizmos.DrawWireSphere(TutorialControls.SuggestedFingerPos(data, camDisp, lapCounter.circuit), 0.1f);
			}
		}
	}
	
}
