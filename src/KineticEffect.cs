/*
 * Turns the attached particle system against the object's smoothed motion, tracking a point one
 * unit ahead of the transform each frame, and starts the particles when OnNitroTaken is called.
 */
using UnityEngine;

public class KineticEffect : MonoBehaviour {

	public ParticleSystem	kineticParticles;
	
	private Vector3			deltaPosition;
	private Vector3			prevPosition;
	public float			filter;
	
	void Start () {
		prevPosition = transform.position;
	}
	
	void Update () {
		Vector3 position = transform.position + transform.forward;
		
		// filter weights this frame's step in an exponential moving average: 1 uses only this
		// frame, 0 keeps the previous value unchanged.
		deltaPosition = (prevPosition - position) * filter + deltaPosition * (1 - filter);
		
		if(kineticParticles.isPlaying && deltaPosition.sqrMagnitude > 0.0001f && prevPosition != position)
			kineticParticles.transform.rotation = Quaternion.LookRotation(deltaPosition, transform.up);

		prevPosition = position;
	}
	
	public void OnNitroTaken(Turbo _turbo, TurboTrigger _trigger, int _chain, int coins) {
		if(kineticParticles != null)
			kineticParticles.Play();
	}
}
