/*
 * Bobs a pointer sprite 50 units up and back in a looping ping-pong, and places it on the top or
 * bottom edge of the target bounds.
 */
using UnityEngine;

public class TutorialPointer : MonoBehaviour 
{
	public exSprite sprite;
	public RectangleMarker rectangle;

	void Start()
	{
		Go.to(sprite.transform, 0.3f, new GoTweenConfig().localPosition(Vector3.up * 50, false).setIterations(-1, GoLoopType.PingPong).setEaseType(GoEaseType.SineOut));
	}

	public void SetBounds(Bounds _bounds)
	{
		Vector3 pos = transform.parent.position;
		// With parent y at 0 and centre y at 100 the difference is -100, so the pointer sits
		// upright on the top edge. With centre y at 300 it is -300, so the pointer sits flipped on
		// the bottom edge.
		if (pos.y - _bounds.center.y > -213f)
		{
			transform.position = _bounds.center + Vector3.up * _bounds.size.y * 0.5f;
			transform.rotation = Quaternion.identity;
		}
		else
		{
			transform.position = _bounds.center - Vector3.up * _bounds.size.y * 0.5f;
			transform.rotation = Quaternion.Euler(0, 0, 180);
		}
	}
}
