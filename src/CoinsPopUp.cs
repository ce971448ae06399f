/*
 * Coin shop pop-up with four fixed pack buttons, mapped by index to the coins array, plus an OK
 * button that closes it. The buttons are wired only while the pop-up is in its idle state. A
 * purchase goes through StoreManager behind a loading pop-up; on success it adds the pack's amount
 * to money or money2 and saves. A debug-only button grants the last pack for free.
 */
using System;
using UnityEngine;

public class CoinsPopUp : TRN2PopUp
{
	/// <summary>
	/// Needs at least four packs, in the order poor, low, mid, big, because OnButtonTouch indexes
	/// them as 0 to 3.
	/// </summary>
	public CoinsPopUp.CoinsPkg[] coins;

	public BoundingBoxButton poorButton;

	public BoundingBoxButton lowButton;

	public BoundingBoxButton midButton;

	public BoundingBoxButton bigButton;

	public BoundingBoxButton okButton;

	public GameObject developNode;

	public BoundingBoxButton GetFreeButton;

	public override void OnEnterIdleState()
	{
		this.okButton.onTouch += new BoundingBoxButton.TouchHandler(this.OnButtonTouch);
		this.poorButton.onTouch += new BoundingBoxButton.TouchHandler(this.OnButtonTouch);
		this.lowButton.onTouch += new BoundingBoxButton.TouchHandler(this.OnButtonTouch);
		this.midButton.onTouch += new BoundingBoxButton.TouchHandler(this.OnButtonTouch);
		this.bigButton.onTouch += new BoundingBoxButton.TouchHandler(this.OnButtonTouch);
		if (Debug.isDebugBuild)
		{
			this.GetFreeButton.onTouch += new BoundingBoxButton.TouchHandler(this.OnGetFreeClicked);
		}
	}

	public override void OnExitIdleState()
	{
		this.okButton.onTouch -= new BoundingBoxButton.TouchHandler(this.OnButtonTouch);
		this.poorButton.onTouch -= new BoundingBoxButton.TouchHandler(this.OnButtonTouch);
		this.lowButton.onTouch -= new BoundingBoxButton.TouchHandler(this.OnButtonTouch);
		this.midButton.onTouch -= new BoundingBoxButton.TouchHandler(this.OnButtonTouch);
		this.bigButton.onTouch -= new BoundingBoxButton.TouchHandler(this.OnButtonTouch);
		if (Debug.isDebugBuild)
		{
			this.GetFreeButton.onTouch -= new BoundingBoxButton.TouchHandler(this.OnGetFreeClicked);
		}
	}

	public void OnButtonTouch(BoundingBoxButton _button)
	{
		// A value of -1 means no pack: the OK button or any unknown button leaves it unchanged,
		// and nothing is bought.
		int num = -1;
		if (_button == this.okButton)
		{
			base.fsm.ChangeState(base.stateOut);
		}
		else if (_button == this.poorButton)
		{
			num = 0;
		}
		else if (_button == this.lowButton)
		{
			num = 1;
		}
		else if (_button == this.midButton)
		{
			num = 2;
		}
		else if (_button == this.bigButton)
		{
			num = 3;
		}
		if (num != -1)
		{
			LoadingPopUp loadingPopUp = TRN2Utils.ShowLoadingPopUp("CONNECTING");
			// The success callback captures num and reads the pack when it runs. Any type other
			// than Coins, such as Helmets, adds to money2.
			StoreManager.PurchaseProduct(this.coins[num].id, (string _id) => {
				if (this.coins[num].type == CoinsPopUp.CoinsPkg.CoinType.Coins)
				{
					Blackboard.Instance.saveGame.money = Blackboard.Instance.saveGame.money + this.coins[num].coins;
				}
				else
				{
					Blackboard.Instance.saveGame.money2 = Blackboard.Instance.saveGame.money2 + this.coins[num].coins;
				}
				Blackboard.Instance.Save();
				loadingPopUp.Dismiss(() => { });
			}, (string _msg) => loadingPopUp.Dismiss(() => TRN2Utils.ShowInfoPopUp(_msg, () => { })));
		}
	}

	public void OnGetFreeClicked(BoundingBoxButton _button)
	{
		// Always grants the last pack in the array, whichever pack is shown.
		CoinsPopUp.CoinsPkg coinsPkg = this.coins[(int)this.coins.Length - 1];
		if (coinsPkg.type == CoinsPopUp.CoinsPkg.CoinType.Coins)
		{
			Blackboard.Instance.saveGame.money = Blackboard.Instance.saveGame.money + coinsPkg.coins;
			Blackboard.Instance.Save();
		}
		else
		{
			Blackboard.Instance.saveGame.money2 = Blackboard.Instance.saveGame.money2 + coinsPkg.coins;
			Blackboard.Instance.Save();
		}
	}

	private void Start()
	{
		for (int i = 0; i < this.coins.Length; i++)
		{
			this.coins[i].Set();
		}
		// The node holding the free button is visible only in debug builds, matching the
		// debug-only subscription.
		this.developNode.SetActive(Debug.isDebugBuild);
	}

	[Serializable]
	public class CoinsPkg
	{
		public int coins;

		public string id;

		public BravoText coinsTxt;

		public BravoText priceTxt;

		public CoinType type;

		/// <summary>
		/// Fills the amount label at once and the price label asynchronously: "--" while waiting,
		/// the store price on success, and "?" on error.
		/// </summary>
		public void Set()
		{
			this.coinsTxt.SetText(string.Empty + this.coins + " " + LocalizationManager.getInstance().GetText("Coins"));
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
		}

		public enum CoinType
		{
			Coins,
			Helmets
		}
	}
}
