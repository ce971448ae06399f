using UnityEngine;

// Buy (or upgrade) with coins (currency 0, prize1) or diamonds (currency 1, prize2): one button per price that the part has.
public class BuyButton : MonoBehaviour {
	public delegate void OnButtonClicked(int _currencyType);
	public event OnButtonClicked onButtonClicked;

	public BoundingBoxButton coinsButton;
	public BoundingBoxButton diamondsButton;
	public BravoText coinsText;
	public BravoText diamondsText;

	void Awake() {
		coinsButton.onTouch += OnTouch;
		diamondsButton.onTouch += OnTouch;
	}

	public void Set(int _prize1, int _prize2) {
		gameObject.SetActive(true);
		coinsText.SetText(_prize1);
		diamondsText.SetText(_prize2);
		// A part paid in diamonds only has no coins price, and the other way round; a free part is taken with the coins button
		coinsButton.gameObject.SetActive(_prize1 > 0 || _prize2 == 0);
		diamondsButton.gameObject.SetActive(_prize2 > 0);
	}

	void OnTouch(BoundingBoxButton _button) {
		if (onButtonClicked != null) {
			// Any button other than coinsButton reports currency 1.
			onButtonClicked(_button == coinsButton ? 0 : 1);
		}
	}
}
