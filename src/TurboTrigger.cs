/*
 * Speed pad. When a rigidbody enters the trigger, it makes sure the body has a Turbo and adds
 * particles at quality level 3 or higher if none exist. It then resets the boost with this pad's
 * forward, force and time, using the car's top speed, or 0 without a SimpleCar. It plays the sound
 * from a pool of three sources.
 */
using UnityEngine;

public class TurboTrigger : MonoBehaviour {
  public float force, time;
  public AudioClip turboSound;
  public GameObject particlesPrefab;

  private AudioSourcePool audioSources;

  private void Start(){
    audioSources = new AudioSourcePool(3, gameObject, false);
  }

  private void OnTriggerEnter(Collider _other) {
    Rigidbody otherRigidBody = _other.rigidbody;
    if(otherRigidBody != null) {
      Turbo t = otherRigidBody.GetComponent<Turbo>();
      if(t == null) {
        t = otherRigidBody.gameObject.AddComponent<Turbo>();
        // Added disabled so Turbo.Reset treats it as a new boost and caches drag and friction.
        t.enabled = false;
      }

      if (QualitySettings.GetQualityLevel() >= 3 && t.particles == null) {
        t.SetTurboParticles(particlesPrefab);
      }

      SimpleCar cc = otherRigidBody.GetComponent<SimpleCar>();
      t.Reset(time, transform.forward, force, cc == null ? 0 : cc.topSpeed, this);

      if(turboSound != null)
        SoundManager.Instance.Play3DSound(turboSound, audioSources.getAudioSource());
    }
  }

  /// <summary>
  /// Draws two 60-unit rays from the box's side edges along the pad's forward direction.
  /// </summary>
  private void OnDrawGizmosSelected() {
    BoxCollider box = (BoxCollider)collider;

    Gizmos.color = Color.blue;
    Gizmos.DrawRay(transform.position + transform.right * box.size.x / 2,transform.forward * 60);
    Gizmos.DrawRay(transform.position - transform.right * box.size.x / 2,transform.forward * 60);
  }
}
