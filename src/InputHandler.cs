using UnityEngine;

// The touches of this frame as the device gives them.
public static class InputHandler
{
	public static Touch[] Touches
	{
		get { return Input.touches; }
	}
}
