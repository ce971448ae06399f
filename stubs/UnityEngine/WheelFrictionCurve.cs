// Stand-in for the Unity engine's WheelFrictionCurve: tyre friction settings of a WheelCollider (stiffness scales the grip).
using System;

namespace UnityEngine {
	public struct WheelFrictionCurve {
		public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness;
	}
}
