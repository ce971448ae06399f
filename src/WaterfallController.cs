/*
 * Holds left and right particle emitters, logs at start if either is missing, and Emit fires both.
 */
using UnityEngine;

public class WaterfallController : MonoBehaviour {
  public ParticleEmitter emitterLeft, emitterRight;

  private void Start () {
    if(emitterLeft == null || emitterRight == null){
      Debug.LogError("Falta un Emitter en la lancha");
    }
  }

  private void Emit () {
    emitterLeft.Emit();
    emitterRight.Emit();
  }
}
