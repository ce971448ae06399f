/*
 * Shows the fuel menu for one gas meter: a countdown to the next fuel unit, a paid full refill, a
 * rewarded video worth one unit and, in debug builds, free refill buttons and extra timers. Set
 * must run first, because it stores the meter and the dismiss callback that the handlers and
 * Update use. Set also picks either the store-priced or the diamond-priced refill button from
 * gameParams.refillCostByIAP. Button handlers are attached in OnEnterIdleState and removed in
 * OnExitIdleState, and the OK and paid refill paths close the menu through characterPopUp with the
 * stored callback.
 */
using System;
using UnityEngine;

public class FuelPopUp : CharacterPopUpMenu
{
    public BoundingBoxButton okButton;
    public BoundingBoxButton refillIAPButton;
    public BoundingBoxButton refillDiamondButton;
    public BoundingBoxButton refillVideo;
    public BravoText refillDiamondPrice;
    public BravoText waitTimeText;
    public GameObject developNode;

    public BoundingBoxButton refillButton;
    public BoundingBoxButton fillOneButton;

    public BravoText timeText;
    public BravoText timeOneText;

    private GasMeter gasMeter;
    /// <summary>
    /// Passed to characterPopUp.Dismiss by the OK and refill paths, so the caller is told when the
    /// menu closes.
    /// </summary>
    private TRN2PopUp.OnPopUpDismissed onOkClicked;
    
    public void Set(GasMeter _gasMeter, TRN2PopUp.OnPopUpDismissed _onPopUpDismissed)
    {
        gasMeter = _gasMeter;
        onOkClicked = _onPopUpDismissed;
        if(Blackboard.Instance.gameParams.refillCostByIAP)
        {
            // The store button stays disabled until the product price arrives; the failure
            // callbacks of both store calls below are empty, so a failed initialization or lookup
            // leaves it disabled.
            Tutorial.Disable(refillIAPButton.transform);

            StoreManager.Initialize(() =>
            {
                StoreManager.GetProductInfo("refill",
                    (string _id, IStore.PublicProductInfo _info) =>
                    {
                        // The label is the localized refill message with the store price in
                        // parentheses on a new line.
                        string refillText = LocalizationManager.getInstance().GetText("MESSAGE_REFILL") + "\n(" + _info.price + ")";
                        // Only this button is null-checked, yet the diamond button is also touched
                        // inside; both are expected to be assigned.
                        if(refillIAPButton != null)
                        {
                            refillDiamondButton.gameObject.SetActive(false);
                            refillIAPButton.gameObject.SetActive(true);
                            Tutorial.Enable(refillIAPButton.transform);
                            refillIAPButton.GetComponentInChildren<BravoText>().SetText(refillText);
                        }
                    },
                    (string _id, string _msg) => {});
            },
            (string _error) => {});
        }
        else
        {
            refillDiamondButton.gameObject.SetActive(true);
            refillIAPButton.gameObject.SetActive(false);
            // The diamond cost is shown as a plain number taken from gameParams.
            string refillCost = Blackboard.Instance.gameParams.refillCostInDiamonds.ToString();
            refillDiamondPrice.SetText(refillCost);  
        }
    }
    
    void Start()
    {
        // The developer node holds the debug-only refill buttons and timers.
        if(Debug.isDebugBuild) 
        {
            developNode.SetActive(true); 
        }
        else 
        {
            developNode.SetActive(false); 
        }
    }
    
    public override void OnEnterIdleState()
    {
        okButton.onTouch += OnOkClicked;
        refillVideo.onTouch += OnVideoClicked;
        // These branches mirror OnExitIdleState so every handler added here is removed there;
        // refillCostByIAP and the build type must be the same when both methods run.
        if(Blackboard.Instance.gameParams.refillCostByIAP)
        {
            refillIAPButton.onTouch += OnRefillIAPClicked;
        }
        else
        {
            refillDiamondButton.onTouch += OnRefillDiamondClicked;  
        }
        if(Debug.isDebugBuild) 
        {
            refillButton.onTouch += OnRefillClicked;
            fillOneButton.onTouch += OnfillOneClicked;
        }  
    }
    
    private void OnVideoClicked(BoundingBoxButton b) {
        // The menu is dismissed before the video flow starts; the loading popup then stays up
        // until either the completion or the failure callback closes it.
        characterPopUp.Dismiss(() =>
        {
            AnalyticsManager.LogEvent("VideoClicked:GetFuel");

            var popup = TRN2Utils.ShowLoadingPopUp("Loading...");

            FyberManager.Instance.LoadVideoReward(() => {
                AnalyticsManager.LogEvent("VideoCompleted:GetFuel");

                // A finished video grants a single fuel unit, not a full tank.
                gasMeter.FillOneUnit();

                //When done is called dismiss the loading popup
                popup.Dismiss(() => { });
            },
            () => {
                popup.Dismiss(() => { });
            });
        });
    }
    
    public override void OnExitIdleState()
    {
        okButton.onTouch -= OnOkClicked;
        refillVideo.onTouch -= OnVideoClicked;
        if(Blackboard.Instance.gameParams.refillCostByIAP)
        {
            refillIAPButton.onTouch -= OnRefillIAPClicked;  
        }
        else
        {
            refillDiamondButton.onTouch -= OnRefillDiamondClicked;  
        }
        
        if(Debug.isDebugBuild) 
        {
            refillButton.onTouch -= OnRefillClicked;
            fillOneButton.onTouch -= OnfillOneClicked;
        }  
    }

    void Update()
    {
        // Hours is the 0 to 23 component of the span, not total hours, so the label reads
        // correctly only for waits under a day; a zero or negative span shows all zeros.
        TimeSpan timespan = gasMeter.TimeUntilNextDelivery();
        if(timespan.Ticks > 0) {
            waitTimeText.SetText(string.Format("({0:00}:{1:00}:{2:00})", timespan.Hours, timespan.Minutes, timespan.Seconds));
        }
        else {
            waitTimeText.SetText("(00:00:00)");
        }

        if(Debug.isDebugBuild)
        {
            timeOneText.SetText(string.Format("{0:00}:{1:00}:{2:00}", timespan.Hours, timespan.Minutes, timespan.Seconds));
         	
            // The same variable is reused for the time until the meter is full, which only debug
            // builds display.
            timespan = gasMeter.TimeUntilFull();
            timeText.SetText(string.Format("{0:00}:{1:00}:{2:00}", timespan.Hours, timespan.Minutes, timespan.Seconds));
        }
    }
    
    private void OnOkClicked(BoundingBoxButton _button)
    {
        characterPopUp.Dismiss(onOkClicked);
    }

	private void OnRefillDiamondClicked(BoundingBoxButton _button)
	{
		// The refill happens only when the diamond balance covers the cost; for example, a balance
		// of 10 against a cost of 10 passes and leaves 0.
		if(Blackboard.Instance.saveGame.money2 >= Blackboard.Instance.gameParams.refillCostInDiamonds)
		{
			gasMeter.Fill();
			Blackboard.Instance.saveGame.money2 -= Blackboard.Instance.gameParams.refillCostInDiamonds;
			
			// Saving right after the deduction persists the new balance together with the filled
			// meter.
			Blackboard.Instance.Save();
			
			characterPopUp.Dismiss(onOkClicked);
		    TRN2Analytics.LogFuelRefillEvent(gasMeter.type.ToString());
		}
		else
		{
			// With too few diamonds the menu closes and the currency popup opens in its place.
			characterPopUp.Dismiss(onOkClicked);
			TRN2Utils.ShowCoinsPopUp(1);
		}
	}

	private void OnRefillIAPClicked(BoundingBoxButton _button)
	{
		// The loading popup stays up until the purchase reports success or an error.
		LoadingPopUp loadingPopUp = TRN2Utils.ShowLoadingPopUp("CONNECTING");
        
		StoreManager.PurchaseProduct("refill", 
			(string _id) =>
	        {
				// Fuel is filled only in the success callback, after the store reports the refill
				// product as bought.
				gasMeter.Fill();
                TRN2Analytics.LogFuelRefillEvent(gasMeter.type.ToString());
			    TRN2Analytics.LogIAPCompleteEvent("Fuel Refill");
				loadingPopUp.Dismiss(() => 
				{
					characterPopUp.Dismiss(onOkClicked);
				});
	        },
	        (string _error)=>
	        {
		        // On failure the store error text is shown in an info popup once the loading popup
		        // has closed.
		        loadingPopUp.Dismiss(() => 
		        {
		          	TRN2Utils.ShowInfoPopUp(_error, ()=>{});
		        });
	        });
	    // This dismissal runs as soon as the purchase request is sent, without waiting for either
	    // callback.
	    characterPopUp.Dismiss(onOkClicked); 
	}

    /// <summary>
    /// Debug-only handler that fills the meter at no cost.
    /// </summary>
    private void OnRefillClicked(BoundingBoxButton _button)
    {
        gasMeter.Fill();
    }

    /// <summary>
    /// Debug-only handler that adds one unit at no cost.
    /// </summary>
    private void OnfillOneClicked(BoundingBoxButton _button)
    {
        gasMeter.FillOneUnit();
    }

}
