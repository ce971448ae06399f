/*
 * Reports money or money2 from the save, depending on moneyType. On Start it hooks its button to
 * open the coins pop-up, then disables the collider and button.
 */
using UnityEngine;

public class MoneyButton : ValueUpdater
{
	public int moneyType = 0;

	private void Start()
	{
		BoundingBoxButton button = GetComponent<BoundingBoxButton>();
		if(button != null)
		{
			button.onTouch += delegate(BoundingBoxButton _button)
			{
				TRN2Utils.ShowCoinsPopUp(moneyType);
			};
		}

		DisableMe();
	}

	public override float GetValue()
	{
		// Any moneyType other than 0 reads money2.
		if(moneyType == 0)
		{
			return Blackboard.Instance.saveGame.money;
		}
		else
		{
			return Blackboard.Instance.saveGame.money2;
		}
	}

	public void DisableMe()
	{
		BoxCollider bc = gameObject.GetComponent<BoxCollider>();
		if(bc != null)
		{
			Debug.Log(">>>>FDSF");
			bc.enabled = false;
		}
		
		BoundingBoxButton bbb = GetComponent<BoundingBoxButton>();
		if(bbb != null)
		{
			bbb.enabled = false;
		}
	}
}
