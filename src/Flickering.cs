/*
 * Blinks mesh renderers for a set time: Set collects them and restarts the countdown; Update
 * toggles them every freq seconds, then shows them and disables itself.
 */
using UnityEngine;

public class Flickering : MonoBehaviour {

    private MeshRenderer[] meshRenderers;
    private float time;
    private float freq = .5f;

	void Update () {
        time -= Time.deltaTime;
        if (time < 0f) {
            time = 0f;
        }

        // Example: time 1.2, freq 0.5 gives phase 2, shown; at 0.7 phase 1, hidden.
        bool show = (int)(time / freq) % 2 == 0;
        if (time == 0) {
            show = true;
            enabled = false;
        }

        foreach (var meshRenderer in meshRenderers) {
            meshRenderer.enabled = show;
        }
    }

    public void Set(GameObject _go, float _time, float _freq) {
        // Restores the previous renderers so none stays hidden when the target changes mid-blink.
        if (meshRenderers != null) {
            foreach (var meshRenderer in meshRenderers) {
                meshRenderer.enabled = true;
            }
        }
        meshRenderers = _go.GetComponentsInChildren<MeshRenderer>();

        time = _time;
        freq = _freq;
        enabled = true;
    }
}
