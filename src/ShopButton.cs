/*
 * Opens the currency popup for the configured money type when this button is touched.
 */
using UnityEngine;

public class ShopButton : MonoBehaviour 
{
	public int moneyType;

    void Start()
    {
		BoundingBoxButton button = GetComponent<BoundingBoxButton>();
		button.onTouch += (BoundingBoxButton _button) =>
		{
			TRN2Utils.ShowCoinsPopUp(moneyType);
		};

    }
}
