/*
 * Coin shop pop-up built on a ScrollList2 of CoinButton entries. Its OK button, wired only in the
 * idle state, and the Dismiss method called by CoinButton both move the state machine to its out
 * state.
 */
using UnityEngine;

public class CoinsPopUp3 : TRN2PopUp
{
	public BoundingBoxButton okButton;

	public ScrollList2 scrollList2;

	public void Dismiss()
	{
		base.fsm.ChangeState(base.stateOut);
	}

	public override void OnEnterIdleState()
	{
		this.okButton.onTouch += new BoundingBoxButton.TouchHandler(this.OnOkButtonTouch);
	}

	public override void OnExitIdleState()
	{
		this.okButton.onTouch -= new BoundingBoxButton.TouchHandler(this.OnOkButtonTouch);
	}

	public void OnOkButtonTouch(BoundingBoxButton _button)
	{
		base.fsm.ChangeState(base.stateOut);
	}

	public void Start()
	{
		// Waits one frame, then fits the list while it is detached at unit scale. Afterwards it
		// restores the parent, position and scale, so the fit is computed in unscaled units.
		TRN2Utils.DoOnNextFrame(this, () => {
			Transform parent = this.scrollList2.transform.parent;
			Vector3 scale = this.scrollList2.transform.localScale;
			Vector3 position = this.scrollList2.transform.localPosition;
			this.scrollList2.transform.parent = null;
			this.scrollList2.transform.localScale = Vector3.one;
			this.scrollList2.Fit();
			this.scrollList2.transform.parent = parent;
			this.scrollList2.transform.localPosition = position;
			this.scrollList2.transform.localScale = scale;
			for (int i = 0; i < this.scrollList2.buttons.Count; i++)
			{
				CoinButton coinButton = this.scrollList2.buttons[i].GetComponent<CoinButton>();
				// Shows one best-value badge per currency: on the button whose list index equals
				// the configured index for its type.
				if (coinButton.type == CoinButton.CoinType.Coins)
				{
					coinButton.bestValue.SetActive(i == Blackboard.Instance.gameParams.bestCoinsValue);
				}
				else
				{
					coinButton.bestValue.SetActive(i == Blackboard.Instance.gameParams.bestDiamondsValue);
				}
			}
		});
	}
}
