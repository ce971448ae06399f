/*
 * Places four corner transforms on the rectangle of a bounds, with min at bottom-left and max at
 * top-right.
 */
using UnityEngine;

public class RectangleMarker : MonoBehaviour 
{
	public Transform topLeft;
	public Transform topRight;
	public Transform bottomLeft;
	public Transform bottomRight;

	public void SetBounds(Bounds _bounds)
	{
		bottomLeft.position = _bounds.min;
		topRight.position = _bounds.max;
		// The two mixed corners copy x and y from those two placed corners and keep their own
		// current z.
		bottomRight.position = new Vector3(topRight.position.x, bottomLeft.position.y, bottomRight.position.z);
		topLeft.position = new Vector3(bottomLeft.position.x, topRight.position.y, topLeft.position.z);
	}
}
