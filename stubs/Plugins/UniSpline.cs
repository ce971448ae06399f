// Replacement of UniSpline's spline: a closed Catmull-Rom curve through control points (local space).
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UniSpline {
	public List<Vector3> points = new List<Vector3>();

	// _divs points per segment, then the first point again: the curve drawn as a closed polyline.
	public Vector3[] GenerateDrawPoints(int _divs) {
		int n = points.Count;
		Vector3[] result = new Vector3[n * _divs + 1];
		for (int i = 0; i < n; i++) {
			Vector3 p0 = points[(i + n - 1) % n];
			Vector3 p1 = points[i];
			Vector3 p2 = points[(i + 1) % n];
			Vector3 p3 = points[(i + 2) % n];
			for (int d = 0; d < _divs; d++) {
				float t = (float)d / _divs;
				float t2 = t * t;
				float t3 = t2 * t;
				result[i * _divs + d] = 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
			}
		}
		result[n * _divs] = result[0];
		return result;
	}
}
