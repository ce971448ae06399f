/*
 * Plays a 2D sound when the squared relative speed of a collision exceeds 0.3, a speed of about
 * 0.55.
 */
using UnityEngine;

public class CollisionSound : MonoBehaviour
{
	public AudioClip clip;

	public void OnCollisionEnter(Collision _collision)
	{
		if (_collision.relativeVelocity.sqrMagnitude > 0.3f)
		{
			SoundManager.Instance.Play2DSound(this.clip);
		}
	}
}
