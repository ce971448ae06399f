/*
 * Tracks how far each registered transform has moved along a Circuit's indexed points, and from
 * that works out lap completions, race positions, wrong-way state and sideways offset, which it
 * reports through events. AddTarget wraps a transform in a TargetData. Each frame, Update advances
 * every TargetData against the planes at the circuit points, then sorts the list by distance so
 * that the list index becomes the race position. ResetTarget moves a transform back onto the
 * circuit and rewinds its index. Events fire from inside Update, so handlers run partway through
 * the frame.
 */
using UnityEngine;
using System.Collections.Generic;
using TRN2;

public class LapCounter : MonoBehaviour {
	public delegate void OnLapCompleted (TargetData _target, int _nLaps);
	public delegate void OnPositionChanged (TargetData _target, int position);
	public delegate void OnTargetOutOfCircuit (TargetData _target, float _offset);
	public delegate void OnWrongWayChanged (TargetData _target, bool _value);

	/// <summary>
	/// currentIdx counts points without wrapping, so it goes past the point count after each lap
	/// and can be negative; GetDistance (currentIdx + percent) is the sort key for positions.
	/// </summary>
	[System.Serializable]
	public class TargetData
	{
		public Transform target;
		public int currentIdx;	// punto inmediato anterior del circuito
		/// <summary>
		/// Fraction of the way from point currentIdx to currentIdx + 1, measured in the horizontal
		/// plane.
		/// </summary>
		public float percent;
		public float maxDistance;
		public int maxIdx;
		public int position;
		public float circuitOffset;

		/// <summary>
		/// Marker for wrong-way detection. Going forward, it stays two points behind. Example: at
		/// 10 the marker is 8; backing to 7 raises true and moves it to 9, then to 8 at 6. Driving
		/// forward again, reaching 8 raises false.
		/// </summary>
		public int wrongWayIdx;

		private LapCounter lapCounter;

		public LapCounter LapCounter {
			get { return lapCounter; }
		}

		public TargetData(LapCounter _lapCounter, Transform _transform)
		{
			lapCounter = _lapCounter;
			target = _transform;
			Reset();
		}

		public void Reset()
		{
			currentIdx = 0;
			
			// Steps back while the target lies behind point currentIdx's plane (negative dot with
			// its normal), so a target placed before the start gets a negative index.
			while(Vector3.Dot(target.position - lapCounter.circuit.GetPoint(currentIdx), lapCounter.circuit.GetNormal(currentIdx)) < 0)
			{
				currentIdx--;
			}

			wrongWayIdx = currentIdx - 2;
			
			percent = 0;
			maxDistance = 0;
			maxIdx = 0;
		}

		/// <summary>
		/// Respawn reset: clears wrong-way through the event, but keeps maxIdx and maxDistance, so
		/// laps already reported are not reported again.
		/// </summary>
		public void Reset(int _pointIdx)
		{
			currentIdx = _pointIdx;
			wrongWayIdx = currentIdx - 2;
			
			if(lapCounter.onWrongWayChanged != null)
				lapCounter.onWrongWayChanged(this, false);

			percent = 0;
		}

		public float GetDistance()
		{
			return currentIdx + percent;
		}

		public float GetRealDistance()
		{
			if(currentIdx >= 0) {
				return lapCounter.circuit.GetDistance(currentIdx) + lapCounter.circuit.GetLength(currentIdx) * percent;
			} else {
				return lapCounter.circuit.GetDistance(currentIdx) + lapCounter.circuit.GetLength(currentIdx) * percent;
			}
		}

		public int GetPosition()
		{
			return position;
		}

		public float GetCircuitPercent()
		{
			// Laps as a fraction, e.g. with 20 points, index 25 and percent 0.5 give 25.5 / 20 =
			// 1.275.
			return (currentIdx + percent) / (lapCounter.circuit.GetNPoints());
		}

		public void Update()
		{
			Circuit circuit = lapCounter.circuit;

			// Repeats while the target is past the next point's plane, so several points can be
			// passed in one frame.
			while(Vector3.Dot(target.position - lapCounter.circuit.GetPoint(currentIdx + 1), lapCounter.circuit.GetNormal(currentIdx + 1)) > 0)
			{
				currentIdx++;

				// Fires only when the index lands on a multiple of the point count beyond the best
				// so far; with 20 points, first reaching 40 reports 2, and rocking across 20 again
				// reports nothing. At the start, index 0 is not above maxIdx 0.
				if(currentIdx % lapCounter.circuit.GetNPoints() == 0 && currentIdx > maxIdx && lapCounter.onLapCompleted != null) {
					lapCounter.onLapCompleted(this, currentIdx / lapCounter.circuit.GetNPoints());
				}
				maxIdx = Mathf.Max(currentIdx, maxIdx);

				if(currentIdx >= wrongWayIdx)
				{
					if(wrongWayIdx == currentIdx && lapCounter.onWrongWayChanged != null) {
						lapCounter.onWrongWayChanged(this, false);
					}

					wrongWayIdx = currentIdx - 2;
				}
			}

			// Runs after the forward loop so currentIdx ends at the last plane the target is in
			// front of.
			while(Vector3.Dot(target.position - lapCounter.circuit.GetPoint(currentIdx), lapCounter.circuit.GetNormal(currentIdx)) < 0)
			{
				currentIdx--;

				if(currentIdx < wrongWayIdx)
				{
					if(wrongWayIdx == currentIdx + 1 && lapCounter.onWrongWayChanged != null) {
						lapCounter.onWrongWayChanged(this, true);
					}

					wrongWayIdx = currentIdx + 2;
				}
			}

			// Best progress only; it does not drop when the target reverses.
			maxDistance = Mathf.Max(GetDistance(), maxDistance);

			float dot = Vector3.Dot(target.position - lapCounter.circuit.GetPoint(currentIdx), lapCounter.circuit.GetDir(currentIdx));
			// Sideways distance from the line through point currentIdx along GetDir, found by
			// subtracting the projection and ignoring height via NullY.
			circuitOffset = TRN2Utils.NullY(target.position - (circuit.GetPoint(currentIdx) + circuit.GetDir(currentIdx) * dot)).magnitude;

			// a and b are shifted off the line by that same offset and side, using GetCotg at each
			// end, so percent compares target-to-a with the a-to-b length on a matching line.
			float offsetSign = Vector3.Dot(target.position - lapCounter.circuit.GetPoint(currentIdx), TRN2Utils.Perp(lapCounter.circuit.GetDir(currentIdx))) > 0 ? -1 : 1;
			Vector3 a = lapCounter.circuit.GetPoint(currentIdx) - lapCounter.circuit.GetCotg(currentIdx) * circuitOffset * offsetSign;
			Vector3 b = lapCounter.circuit.GetPoint(currentIdx + 1) - lapCounter.circuit.GetCotg(currentIdx + 1) * circuitOffset * offsetSign;
			percent = TRN2Utils.NullY(target.position - a).magnitude / TRN2Utils.NullY(b - a).magnitude;
		}
	};

	public Circuit				circuit;
	public List<TargetData>		data = new List<TargetData>();
	public Transform 			debugTarget;

	public event OnLapCompleted	onLapCompleted;
	public event OnPositionChanged	onPositionChanged;
	public event OnTargetOutOfCircuit	onTargetOutOfCircuit;
	public event OnWrongWayChanged	onWrongWayChanged;

	public void AddTarget(Transform _target)
	{
		data.Add(new TargetData(this, _target));
	}

	void Update()
	{
		if(circuit == null)
			return;
		
		foreach(TargetData t in data)
		{
			t.Update();
		}
		
		// Descending sort, so index 0 holds the target furthest ahead.
		data.Sort(delegate(TargetData l1, TargetData l2)
		          { 
					return l2.GetDistance().CompareTo(l1.GetDistance());
				}
		          );

		for(int i = 0; i < data.Count; i++)
		{
			// New targets start at position 0, so whichever sorts first raises no position event.
			if(i != data[i].position)
			{
				if(onPositionChanged != null)
					onPositionChanged(data[i], i);
				data[i].position = i;
			}
		}

		if(onTargetOutOfCircuit != null) {
			for(int i = 0; i < data.Count; i++)
			{
				// Raised every frame while the offset is above 5, not once per exit.
				if(data[i].circuitOffset > 5)
					onTargetOutOfCircuit(data[i], data[i].circuitOffset);
			}
		}
	}

	/// <summary>
	/// Draws only for debugTarget: a line to the next point, yellow and green crossbars at the
	/// current and next points, and a red one at wrongWayIdx.
	/// </summary>
	public void OnDrawGizmos()
	{
		foreach(TargetData t in data)
		{
			if(t.target.transform != debugTarget)
				continue;

			Gizmos.color = Color.white;
			Gizmos.DrawLine(t.target.position, circuit.GetPoint(t.currentIdx + 1));
			
			for(int i = t.currentIdx; i < t.currentIdx + 2; i++)
			{
				Gizmos.color = (i != t.currentIdx) ? Color.green : Color.yellow;
				
				// Builds a 30-unit horizontal perpendicular to the normal by swapping x and z and
				// negating one of them.
				Vector3 dir = new Vector3(-circuit.GetNormal(i).z, circuit.GetNormal(i).y, circuit.GetNormal(i).x) * 30;
				Gizmos.DrawLine(circuit.GetPoint(i) - dir, circuit.GetPoint(i) + dir);
			}

			Gizmos.color = Color.red;
			
			Vector3 dir2 = new Vector3(-circuit.GetNormal(t.wrongWayIdx).z, circuit.GetNormal(t.wrongWayIdx).y, circuit.GetNormal(t.wrongWayIdx).x) * 30;
			Gizmos.DrawLine(circuit.GetPoint(t.wrongWayIdx) - dir2, circuit.GetPoint(t.wrongWayIdx) + dir2);
		}

		circuit.OnDrawGizmos();
	}

	public void ResetTarget(Transform _target)
	{
		int goId = 0;

		for(; goId < data.Count; goId++) {
			if(data[goId].target == _target)
				break;
		}

		if(goId < data.Count)
		{
			// Rounds down to a multiple of divs; with divs 10 and maxIdx 27 it gives 20.
			int idx = (data[goId].maxIdx / circuit.divs) * circuit.divs;
			 
			Vector3 pos = circuit.GetPoint(idx);

			Ray r = new Ray(pos, -Vector3.up);
			RaycastHit hit;

			// Drops the point onto Default or Water geometry below it; if nothing is hit, the raw
			// circuit point is used.
			if(Physics.Raycast(r, out hit, Mathf.Infinity, ((1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("Water"))))) {
				pos = hit.point;
			}

			_target.position = pos;
			
			_target.rotation = Quaternion.LookRotation(circuit.GetPoint(idx + 1) - circuit.GetPoint(idx));

			data[goId].Reset(idx);
		}
	}

	public TargetData GetTargetData(Transform _t)
	{
		foreach(TargetData t in data)
		{
			if(t.target == _t)
				return t;
		}
		return null;
	}

	public TargetData GetTargetData(int _pos)
	{
		// Indexes the sorted list, so _pos is the race position from the last Update.
		return data[_pos];
	}
}
