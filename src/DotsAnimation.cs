/*
 * Tweens an object 10 units along x and back over 0.4 seconds, treating its position when enabled
 * as home and restoring it on disable.
 */
using UnityEngine;

public class DotsAnimation : MonoBehaviour 
{
	private Vector3 initPos;
	private Vector3 endPos;

    private void OnEnable()
    {
        initPos = transform.position;
        endPos = transform.position + new Vector3(10, 0, 0);
    }

    private void OnDisable()
    {
        transform.position = initPos;
    }

	public void Reset()
	{ 
		Go.to(transform, 0.4f, new GoTweenConfig().position(initPos).setEaseType(GoEaseType.BackIn));
	}

	public void Move()
	{
		Go.to(transform, 0.4f, new GoTweenConfig().position(endPos).setEaseType(GoEaseType.BackIn));
	}
}
