/*
 * Drives one pack button in the coin shop list. On start it shows the pack title, the amount with
 * thousands separators and the store price, and it buys the product when touched. A successful
 * purchase adds the pack amount to coins or diamonds, sets IapDisabledAds, saves, and closes the
 * enclosing CoinsPopUp3. Debug builds also get a free button that grants the pack without paying.
 */
using UnityEngine;

public class CoinButton : MonoBehaviour
{
	public string id;

	protected int coins;

	public string key;

	public BravoText titleTxt;

	public BravoText coinsTxt;

	public BravoText priceTxt;

	public GameObject bestValue;

	private BoundingBoxButton button;

	public CoinButton.CoinType type;

	public BoundingBoxButton freeButton;

	private void Awake()
	{
		// Read in Awake so the amount is ready before Start formats it.
		this.coins = Blackboard.Instance.gameParams.getPackQuantity(this.id);
	}

	/// <summary>
	/// Groups digits in threes from the right, so 1234567 becomes "1,234,567" and 999 stays "999".
	/// The first loop peels off full groups while more than three digits remain, and the second
	/// copies the leading one to three digits.
	/// </summary>
	private string FormatWithCommas(int _coins)
	{
		string digits = string.Empty + _coins;
		string formatted = string.Empty;
		int i = digits.Length - 1;
		while (i > 2)
		{
			formatted = "," + digits[i - 2] + digits[i - 1] + digits[i] + formatted;
			i -= 3;
		}
		while (i >= 0)
		{
			formatted = digits[i] + formatted;
			i--;
		}
		return formatted;
	}

	private void GetCoins()
	{
		if (this.type == CoinButton.CoinType.Coins)
		{
			Blackboard.Instance.saveGame.money = Blackboard.Instance.saveGame.money + this.coins;
		}
		else
		{
			Blackboard.Instance.saveGame.money2 = Blackboard.Instance.saveGame.money2 + this.coins;
		}
		Blackboard.Instance.Save();
	}

	/// <summary>
	/// Shows a loading pop-up while the store handles the purchase. On failure it dismisses that
	/// pop-up and shows a localized connection error, or the raw store error in debug builds.
	/// </summary>
	private void OnButtonTouch(BoundingBoxButton _button)
	{
		LoadingPopUp loadingPopUp = TRN2Utils.ShowLoadingPopUp("CONNECTING");
		StoreManager.PurchaseProduct(this.id, (string _id) => {
			this.GetCoins();
			// A completed purchase also turns on IapDisabledAds, saving only when the flag
			// changes, because GetCoins has already saved the currency.
			if (!Blackboard.Instance.saveGame.IapDisabledAds)
			{
				Blackboard.Instance.saveGame.IapDisabledAds = true;
				Blackboard.Instance.Save();
			}
			TRN2Analytics.LogIAPCompleteEvent(_id);
			// The parent CoinsPopUp3 closes only after the loading pop-up has been dismissed.
			loadingPopUp.Dismiss(() => this.GetComponentInParent<CoinsPopUp3>().Dismiss());
		}, (string _error) => loadingPopUp.Dismiss(() => TRN2Utils.ShowInfoPopUp((!Debug.isDebugBuild ? LocalizationManager.getInstance().GetText("CONNECTION_ERROR") : _error), () => { })));
	}

	private void OnDestroy()
	{
		this.button.onTouch -= new BoundingBoxButton.TouchHandler(this.OnButtonTouch);
		// Mirrors Start, which subscribes the free button only in debug builds.
		if (this.freeButton != null && Debug.isDebugBuild)
		{
			this.freeButton.onTouch -= new BoundingBoxButton.TouchHandler(this.OnGetFreeClicked);
		}
	}

	private void OnGetFreeClicked(BoundingBoxButton _button)
	{
		this.GetCoins();
		this.GetComponentInParent<CoinsPopUp3>().Dismiss();
	}

	private void Start()
	{
		// Placeholder until the store replies; "?" marks a failed lookup, and the null checks skip
		// the update if the text is gone by then.
		this.priceTxt.SetText("--");
		StoreManager.GetProductInfo(this.id, (string _id, IStore.PublicProductInfo _info) => {
			if (this.priceTxt != null)
			{
				this.priceTxt.SetText(_info.price);
			}
		}, (string _id, string _error) => {
			Debug.LogError(_error);
			if (this.priceTxt != null)
			{
				this.priceTxt.SetText("?");
			}
		});
		this.titleTxt.SetKey(this.key);
		this.coinsTxt.SetText(this.FormatWithCommas(this.coins));
		this.button = base.GetComponent<BoundingBoxButton>();
		this.button.onTouch += new BoundingBoxButton.TouchHandler(this.OnButtonTouch);
		// In release builds the free button is hidden instead of subscribed.
		if (this.freeButton != null)
		{
			if (Debug.isDebugBuild)
			{
				this.freeButton.onTouch += new BoundingBoxButton.TouchHandler(this.OnGetFreeClicked);
			}
			else
			{
				this.freeButton.gameObject.SetActive(false);
			}
		}
	}

	public enum CoinType
	{
		Coins,
		Diamonds
	}
}
