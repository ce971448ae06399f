using UnityEngine;

// A spec bar (speed, acceleration or handling): the fill shows a value; with a second value the difference is shown as a
// second fill (green when it gains, red when it loses) and as a signed number.
public class CarSpecsBar2 : MonoBehaviour {
	public exSprite icon;
	public BravoText specName;
	public BravoText textValueDif;
	public exSpriteBorder background;
	public exSpriteBorder fill;
	public exSpriteBorder fillDif;
	// Value of a full bar.
	public float maxValue = 1f;

	public void Set(float _value) {
		fill.width = Width(_value);
		fillDif.gameObject.SetActive(false);
		textValueDif.gameObject.SetActive(false);
	}

	public void Set(float _value, float _newValue) {
		fill.width = Width(Mathf.Min(_value, _newValue));
		fillDif.width = Width(Mathf.Max(_value, _newValue));
		fillDif.color = _newValue > _value ? Color.green : Color.red;

		int dif = Mathf.RoundToInt((_newValue - _value) / maxValue * 100f);
		fillDif.gameObject.SetActive(dif != 0);
		textValueDif.gameObject.SetActive(dif != 0);
		textValueDif.SetText((dif > 0 ? "+" : string.Empty) + dif);
	}

	float Width(float _value) {
		return Mathf.Clamp(_value / maxValue, 0f, 1f) * background.width;
	}
}
