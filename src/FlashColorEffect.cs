using UnityEngine;

// Makes the renderer glow in a colour: its alpha goes up and down between minValue and maxValue.
public class FlashColorEffect : MonoBehaviour {
	public float minValue = 0.5f;
	public float maxValue = 1f;
	// Flashes per second.
	public float frequency = 1f;

	Color color = Color.white;
	float time;

	public void Set(Color _color) {
		color = _color;
	}

	void Update() {
		time += Time.deltaTime;
		float k = (Mathf.Sin(time * frequency * 2f * Mathf.PI) + 1f) / 2f;
		renderer.material.SetColor("_Color", new Color(color.r, color.g, color.b, Mathf.Lerp(minValue, maxValue, k)));
	}
}
