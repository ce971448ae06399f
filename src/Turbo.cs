/*
 * Boost applied to a rigidbody by a TurboTrigger. Reset stops the body, faces it along the trigger
 * and pushes it along `dir`. It also turns off its collider and gravity and cuts the wheels'
 * forward friction. The next FixedUpdate turns gravity and the collider back on. After `time`
 * seconds, FixedUpdate restores friction, drag and particles and disables the component. Each pad
 * that counts raises onNitroTaken with the current chain number, which resets when a boost ends.
 */
using UnityEngine;

public class Turbo : MonoBehaviour {
  public delegate void OnNitroTaken (Turbo _turbo, TurboTrigger _trigged, int _chained);
  public event OnNitroTaken onNitroTaken;

  public float time, force, maxSpeed;
  public ParticleSystem particles;

  [SerializeField]
  private float currentTime;
  private WheelCollider[] wheels;

  private float cachedDrag, cachedAngularDrag;
  public Vector3 dir;

  /// <summary>
  /// Counts the pads hit during one continuous boost. For example, two back-to-back pads report 1
  /// and then 2.
  /// </summary>
  private int nitroChain;
  private State status = State.Positioning;
  /// <summary>
  /// Blocks a second count within 0.3 s, so one pad overlapping several colliders or frames is
  /// counted only once.
  /// </summary>
  private float coolDown = 0;

  private enum State {
    Positioning,
    Turbo,
    SlowingDown
  }

  public void SetTurboParticles (GameObject _particlesPrefab) {
    particles = (Instantiate(_particlesPrefab, transform.position, transform.rotation) as GameObject).GetComponent<ParticleSystem>();
    particles.transform.parent = transform;
    particles.enableEmission = false;
  }

  public void Reset (float _time, Vector3 _dir, float _force, float _maxSpeed, TurboTrigger _trigger) {
    time = _time;
    dir = _dir;
    force = _force;
    maxSpeed = _maxSpeed;

		if(particles != null){
	    particles.gameObject.SetActive(true);
	    particles.enableEmission = true;
		}

    if(coolDown <= 0) {
      nitroChain++;
      if(onNitroTaken != null) {
        onNitroTaken(this, _trigger, nitroChain);
      }
    }

    // Drag is cached and friction reduced only when no boost is running. A pad hit mid-boost would
    // otherwise cache the zero drag and scale stiffness by 0.001 a second time, which the single
    // division at the end would not undo.
    if(!enabled) {
      cachedDrag = rigidbody.drag;
      cachedAngularDrag = rigidbody.angularDrag;
      wheels = gameObject.GetComponentsInChildren<WheelCollider>();

      foreach(WheelCollider w in wheels) {
        WheelFrictionCurve wfc = w.forwardFriction;
        wfc.stiffness *= 0.001f;
        w.forwardFriction = wfc;
      }
    }

    enabled = true;
    rigidbody.velocity = Vector3.zero;
    rigidbody.angularVelocity = Vector3.zero;
    rigidbody.drag = 0;

    rigidbody.isKinematic = true;
    rigidbody.isKinematic = false;

    rigidbody.AddForce(_dir * force);
    rigidbody.collider.enabled = false;
    rigidbody.useGravity = false;
    currentTime = 0;

    rigidbody.transform.rotation = Quaternion.LookRotation(_trigger.transform.forward, _trigger.transform.up);

    status = State.Positioning;
    coolDown = 0.3f;
  }

  /// <summary>
  /// Inside FixedUpdate, Unity's Time.deltaTime returns the fixed timestep.
  /// </summary>
  private void FixedUpdate () {
    coolDown -= Time.deltaTime;
    currentTime += Time.deltaTime;
    if (status == State.Positioning) {
      rigidbody.useGravity = true;
      rigidbody.collider.enabled = true;

      status = State.Turbo;
    }
    else if(status == State.Turbo){
      if(currentTime > time) {
        // Disabling the component stops FixedUpdate, and the next Reset sees it as a fresh boost.
        enabled = false;
        foreach(WheelCollider w in wheels) {
          w.enabled = true;
          WheelFrictionCurve wfc = w.forwardFriction;
          // Divides by the same factor used in Reset, which restores the original stiffness.
          wfc.stiffness /= 0.001f;
          w.forwardFriction = wfc;
        }
        rigidbody.drag = cachedDrag;
        rigidbody.angularDrag = cachedAngularDrag;
				if(particles != null){
	        particles.enableEmission = false;
				}
        nitroChain = 0;
      }
    }
    else if(status == State.SlowingDown){
      Vector3 localV = transform.InverseTransformDirection(rigidbody.velocity);
      if(localV.z > maxSpeed) {
        localV.z = localV.z * 0.85f;
        rigidbody.velocity = transform.TransformDirection(localV);
      }
      else {
        enabled = false;
      }
    }
  }
}
