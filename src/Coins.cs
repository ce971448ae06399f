/*
 * Shows the player's coin count in a child text and opens the coin pop-up when its button is
 * touched. Update rewrites the text only when saveGame.money differs from the cached value. The
 * touch handler is attached only while the component is enabled.
 */
using UnityEngine;

public class Coins : MonoBehaviour
{
	private int cachedCoins;

	public GameObject coinsPopUp;

	private void OnButtonTouch(BoundingBoxButton _button)
	{
		UnityEngine.Object.Instantiate(this.coinsPopUp);
	}

	private void OnDisable()
	{
		BoundingBoxButton button = base.GetComponent<BoundingBoxButton>();
		if (button != null)
		{
			button.onTouch -= new BoundingBoxButton.TouchHandler(this.OnButtonTouch);
		}
	}

	private void OnEnable()
	{
		BoundingBoxButton button = base.GetComponent<BoundingBoxButton>();
		if (button != null)
		{
			button.onTouch += new BoundingBoxButton.TouchHandler(this.OnButtonTouch);
		}
	}

	private void Start()
	{
		// Starting from zero means a balance of zero is never written to the text.
		this.cachedCoins = 0;
	}

	private void Update()
	{
		if (Blackboard.Instance.saveGame.money != this.cachedCoins)
		{
			this.cachedCoins = Blackboard.Instance.saveGame.money;
			base.GetComponentInChildren<BravoTextEx2D>().SetText(string.Empty + this.cachedCoins);
		}
	}
}
