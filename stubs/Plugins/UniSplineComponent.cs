// Replacement of UniSpline's scene component: holds the spline whose control points the scene sets.
using UnityEngine;

public class UniSplineComponent : MonoBehaviour {
	public UniSpline Spline = new UniSpline();
}
