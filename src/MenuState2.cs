/*
 * Runs the front-end menu scene. Start loads the save, builds the three vehicles from their saved
 * parts and mounts them on their pivots. It then wires the bar buttons, initialises every menu
 * state against one shared FSM and picks the first state. The states reach back into this
 * component for the vehicles, the selected car and the cached match list. Match refresh and
 * deletion go through ParseCalls behind loading pop-ups, and listeners are notified through the
 * two match events. Delivered products and new-parts notices open pop-ups that lead into the
 * workshop states.
 */
using UnityEngine;
using System.Collections.Generic;
using exUtils.SpriteKit;
using FyberPlugin;

public class MenuState2 : MonoBehaviour
{
	public BottomBar barBottom;
	public TopBar barTop;
	
	public Transform centerPivot;		
	/// <summary>
	/// Indexed by the integer value of ScenarioType in parallel with carParts, so it needs at least
	/// three entries.
	/// </summary>
	public Transform[] carPivots;
	
	public CameraManager cameraManager;
	
	public MenuCamera menuCamera;	
	public MenuBottomBar bottomBar;
	
	public BoundingBoxButton backButton;
	
	public AudioClip music;
	public AudioClip changeTierSound;
	
	/// <summary>
	/// Filled in Start with one vehicle per ScenarioType, stored at index (int)category.
	/// </summary>
	[HideInInspector] public VehicleParts[] carParts;
	/// <summary>
	/// Set to one entry of carParts just before the workshop states are entered.
	/// </summary>
	[HideInInspector] public VehicleParts selectedCar;
	
	public FSM fsm;
	public StateMainMenu stateMainMenu;
	public StateWorkshopCarSelect stateWorkshopCarSelect;
	public StateWorkshop stateWorkshop;
	public StateWorkshopCustomizeCar stateWorkshopCustomizeCar;
	public StateWorkshopParts stateWorkshopParts;
	public StateOptions stateOptions;
	public StateAssynchMultiplayer stateAssynchMultiplayer;
	public StateFacebookMultiplayer stateFacebookMultiplayer;
	public StateCareer stateCareer;	
	public StateGacha stateGacha;
	public StateShareScreenshot stateShareScreenshot;
	
	/// <summary>
	/// Static so a previous scene can set them before this one loads; Start consumes them, clearing
	/// jumpToMultiplayer at once and jumpToMap one frame later.
	/// </summary>
	public static bool jumpToMultiplayer = false;
	public static bool jumpToMap = false;
	
    // Matches
    List<Match> matches;
    public List<Match> Matches { get { return matches; } set { matches = value; } }

	[HideInInspector] public DeliveryManager deliveryManager;
	/// <summary>
	/// Static, so the push-notification launch check runs only on the first Start in the process.
	/// </summary>
	static bool firstTime = true;
	
	/// <summary>
	/// Blocks overlapping refreshes; it is cleared only inside the loading pop-up's dismiss
	/// callback, after success or failure.
	/// </summary>
	private bool refresingMatches;
	public delegate void OnMatchesRefreshed();
    private OnMatchesRefreshed matchesRefreshedHandlers;
    public event OnMatchesRefreshed onMatchesRefreshed
    {
		// Subscription is locked on this, but invocation reads the delegate field directly without
		// the lock.
		add		{ lock (this) { matchesRefreshedHandlers += value; } }
        remove { lock (this) { matchesRefreshedHandlers -= value; } }
    }
    public delegate void OnMatchesRefreshedFailed(string _error);
    private OnMatchesRefreshedFailed matchesRefreshFailedHandlers;
	public event OnMatchesRefreshedFailed onMatchesRefreshFailed
	{
		add		{ lock (this) { matchesRefreshFailedHandlers += value; } }
		remove { lock (this) { matchesRefreshFailedHandlers -= value; } }
	}
	
	void Start ()
	{
        Blackboard.Instance.AskForIntersital();

		BravoMaths.SetCameraRenderRecursive(transform, cameraManager.camera);

		Blackboard.Instance.Load();

        MusicManager.Instance.Play(music);

		// Instantiate cars and set carparts
		carParts = new VehicleParts[3];
		// The array has size 3 and the loops below treat indices 0 to 2 as F1, DIRT and WATER; the
		// boat is built by its own factory.
		carParts[(int)Blackboard.ScenarioType.F1] = CarParts.CreateCar(Blackboard.ScenarioType.F1, Blackboard.Instance.saveGame.selectedPart.GetParts(Blackboard.ScenarioType.F1)).GetComponent<VehicleParts>();
		carParts[(int)Blackboard.ScenarioType.DIRT] = CarParts.CreateCar(Blackboard.ScenarioType.DIRT, Blackboard.Instance.saveGame.selectedPart.GetParts(Blackboard.ScenarioType.DIRT)).GetComponent<VehicleParts>();
		carParts[(int)Blackboard.ScenarioType.WATER] = BoatParts.CreateBoat(Blackboard.Instance.saveGame.selectedPart.GetParts(Blackboard.ScenarioType.WATER)).GetComponent<VehicleParts>();


		// Fit cars into their life support
		for(int i = 0; i < carParts.Length; i++)
		{
			// Reparenting and resetting the local transform puts each vehicle exactly on its pivot
			// before the height correction.
			carParts[i].transform.parent = carPivots[i].transform;
			carParts[i].transform.localPosition = Vector3.zero;
			carParts[i].transform.localRotation = Quaternion.identity;
            carParts[i].transform.localScale = Vector3.one;

			if(carParts[i].category != Blackboard.ScenarioType.WATER)
			{
				Bounds bounds = TRN2Utils.GetBounds(carParts[i].gameObject);
				// Lowers the car so its bounding-box bottom sits at pivot height; e.g. center y
				// 1.5 and size y 2 give bottom 0.5, and with pivot y 0.2 the car moves down 0.3.
				// Boats skip this and get no CarJack.
				carParts[i].transform.Translate(-Vector3.up*(bounds.center.y-bounds.size.y/2-carPivots[i].transform.position.y));
                carParts[i].gameObject.AddComponent<CarJack>();
			}

			FlashColorEffect flash;
			// Each vehicle's shadow flashes in its neon colour, kept to the narrow 0.2–0.25 range.
			flash = stateWorkshopParts.shadows[i].gameObject.AddComponent<FlashColorEffect>();
			flash.Set(TRN2Utils.neonColorsArray[carParts[i].neon]);
			flash.minValue = 0.2f;
			flash.maxValue = 0.25f;
			
			if(i == (int)Blackboard.ScenarioType.WATER)
			{
				// The boat also has a support shadow, which gets the same flash settings.
				flash = stateWorkshopParts.boatSupportShadow.gameObject.AddComponent<FlashColorEffect>();
				flash.Set(TRN2Utils.neonColorsArray[carParts[i].neon]);
				flash.minValue = 0.2f;
				flash.maxValue = 0.25f;
			}
		}

		bottomBar.onMenuResized += OnMenuResized;

		barTop.workshopButton.button.onTouch += OnSpannerClicked;
		barTop.gasButton.onTouch += OnFuelClicked;
		barTop.multiplayerGasButton.onTouch += OnFuelClicked;

		GetComponent<NewPartsChecker>().newPartsAvailable += OnNewPartsAvailable;
		
		// All states are initialised with this component before the first ChangeState below.
		fsm = gameObject.AddComponent<FSM>();
		stateMainMenu.Init(this);
		stateWorkshopCarSelect.Init(this);
		stateWorkshop.Init(this);
		stateWorkshopParts.Init(this);
		stateWorkshopCustomizeCar.Init(this);
		stateOptions.Init(this);
		stateAssynchMultiplayer.Init(this);
		stateFacebookMultiplayer.Init(this);
		stateCareer.Init(this);
		stateGacha.Init(this);
		stateShareScreenshot.Init(this);


		if(firstTime)
		{
			// Launching from a push notification also forces the multiplayer screen on the first
			// load.
			jumpToMultiplayer = jumpToMultiplayer || ParseCalls.AppLaunchedFromPush(); 
			firstTime = false;
		}

		// Priority is multiplayer jump, then pending free gacha rounds, then map jump, then the
		// main menu.
		if(jumpToMultiplayer)
		{
			fsm.ChangeState(stateAssynchMultiplayer);
            jumpToMultiplayer = false;
		}
		else if(Blackboard.Instance.saveGame.gachaFreeRounds > 0)
		{
			fsm.ChangeState(stateGacha);
		}
		else if(jumpToMap)
		{
			fsm.ChangeState(stateMainMenu);
			// The career state is entered one frame after the main menu, so the main menu is
			// always entered first.
			TRN2Utils.DoOnNextFrame(this,
			()=>{
				fsm.ChangeState(stateCareer);
				jumpToMap = false;
			});
		}
		else
		{
			fsm.ChangeState(stateMainMenu);
		}
	
		deliveryManager = GetComponent<DeliveryManager>();
		deliveryManager.onProductDelivered += OnProductDelivered;

		// A tier counts as complete when, for each of the three scenarios, bossStage has reached
		// the number of boss races; e.g. 2 of 3 in any scenario leaves it incomplete.
		int tierIdx = Blackboard.Instance.saveGame.careerProgression.GetHighestTier();
		CareerDef.Tier.TierRaces[] races = Blackboard.Instance.careerDef.tier[tierIdx].tierRaces;
		SaveGame.CareerProgression.TierProgression progression = Blackboard.Instance.saveGame.careerProgression.GetTierProgression(tierIdx);
		bool isTierComplete = true;
		for(int i = 0; i < 3; i++)
		{
			if(progression.Get((Blackboard.ScenarioType)i).bossStage < races[i].bossRaces.races.Length)
			{
				isTierComplete = false;
				break;
			}
		}
		// The intro for the next tier plays only if that tier exists and is still locked. Pop-ups
		// below priority 10 are held back until the intro's callback resets the minimum to 0.
		if(isTierComplete
		&& ((tierIdx + 1) < Blackboard.Instance.careerDef.tier.Length)
		&& Blackboard.Instance.saveGame.careerProgression.GetTierProgression(tierIdx+1).locked)
		{
			TRN2PopUpManager.Instance.SetMinPriority(10);
			TierIntro intro = new GameObject("TierIntro").AddComponent<TierIntro>();
			intro.Begin(this, tierIdx + 1, false, ()=>{
				TRN2PopUpManager.Instance.SetMinPriority(0);
			});
		}
	}

	/// <summary>
	/// Fetches the user's matches and, in the new matchmaking mode, appends the pending matches to
	/// the same list. The Matches list changes only on success, and each outcome is reported
	/// through one of the events.
	/// </summary>
	public void RefreshMatches ()
	{
		if(!refresingMatches)
		{
			refresingMatches = true;
			
			var loadingPopUp = TRN2Utils.ShowLoadingPopUp("REFRESHING_MATCHES");
			// Failure dismisses the pop-up first, then notifies the failure listeners with the
			// message and releases the guard.
			HTTPRequest.OnRequestFailed errorCallback = (int s, int c, string _msg) => {
				loadingPopUp.Dismiss(()=>{
					if (matchesRefreshFailedHandlers != null)
						matchesRefreshFailedHandlers(_msg);
					refresingMatches = false;
				});
			};
			ParseCalls.OnMatchesRetrieved successCallback = (List<Match> _matches) => {
				loadingPopUp.Dismiss(()=>{
					matches = _matches;
					if (matchesRefreshedHandlers != null)
						matchesRefreshedHandlers();
					refresingMatches = false;
				});
			};

			// Any error in either request goes to the same callback, so a failed pending-matches
			// call discards the already fetched matches.
			ParseCalls.GetUserMatches(Blackboard.Instance.saveGame.parseUser, (List<Match> _matches) => {
				if(Blackboard.Instance.gameParams.useNewMatchMakingMode)
				{
					ParseCalls.GetUserPendingMatches(Blackboard.Instance.saveGame.parseUser, (List<Match> _pendingMatches) => {
						_matches.AddRange(_pendingMatches);
						successCallback(_matches);
					}, errorCallback);
				}
				else
				{
					successCallback(_matches);
				}
			}, errorCallback);
		}
	}

	/// <summary>
	/// Asks the mechanic character for confirmation. On success it removes the returned match from
	/// Matches and fires the refreshed handlers; on failure it only shows the error message.
	/// </summary>
	public void DeleteMatch (Match m)
	{
		TRN2PopUp.OnPopUpDismissed onYes = () => {
			LoadingPopUp loadingPopUp = TRN2Utils.ShowLoadingPopUp("DELETING_MATCH");
            ParseCalls.DeleteMatch(m, (Match _match)=> {
				loadingPopUp.Dismiss(()=>{Matches.Remove(_match); matchesRefreshedHandlers();});
			}, (int _s, int _c, string _msg)=>{
				loadingPopUp.Dismiss(()=>{TRN2Utils.ShowInfoPopUp(_msg, () => {});});
			});
		};
		TRN2PopUp.OnPopUpDismissed onNo = () => {};

		CharacterPopUp.ShowCharacterPopUpOKCancel(CharacterPopUp.Character.Mechanic, "SURE_TO_DELETE_MATCH", "MNU_BTN_OK", "OPTION_CANCEL", onYes, onNo);	
	}
	
	/// <summary>
	/// Order matters: the parts state is configured before it is entered, and the item is selected
	/// only after entry.
	/// </summary>
	public void GoToShop (Blackboard.ScenarioType _category, string _selectedPart, int _partIdx)
	{
		selectedCar				= carParts[(int)_category];
		
        stateWorkshopParts.Set(_category, _selectedPart);
		fsm.ChangeState(stateWorkshopParts);
        stateWorkshopParts.SelectItem(_category, _selectedPart, _partIdx);
	}

	/// <summary>
	/// The delivery's category and index arrive as strings and are converted on use. Confirming
	/// saves that part as the selected one and opens it in the shop.
	/// </summary>
	void OnProductDelivered (SaveGame.VehiclePartsStatus.DeliveryInfo _product)
	{
		CharacterPopUp.ShowPartArrivedPopUp(VehicleSpecs.StrToCategory(_product.category),
		                              	  	_product.carPart,
		                              	  	int.Parse(_product.carPartIdx),
		                              	  	() => {
		                                  		Blackboard.Instance.saveGame.selectedPart.Set(	VehicleSpecs.StrToCategory(_product.category),
											                                            		_product.carPart,
											                                            		int.Parse(_product.carPartIdx));
											    GoToShop(VehicleSpecs.StrToCategory(_product.category), _product.carPart, int.Parse(_product.carPartIdx));
		                                  		});
	}

	/// <summary>
	/// Fits each item's border between its two separators, less 10; separators at x 0 and 120 give
	/// width 110. _separators needs one more entry than _items.
	/// </summary>
	void OnMenuResized (List<Transform> _separators, Transform[] _items)
	{
		for(int i=0; i<_items.Length; i++)
		{
			exSpriteBorder border = _items[i].GetComponentInChildren<exSpriteBorder>();
			if(border != null)
			{
				border.width = _separators[i+1].position.x-_separators[i].position.x-10;
			}
		}
	}
	
	
	public void OnSpannerClicked (BoundingBoxButton _button)
	{
		// Opens the workshop on the category with the most parts, as reported by the workshop
		// button.
		Blackboard.ScenarioType selectedCategory	= GetComponent<NewPartsChecker>().workshopButton.GetCategoryWithMostParts();
		selectedCar				= carParts[(int)selectedCategory];
		fsm.ChangeState(stateWorkshop);
	}
	
	/// <summary>
	/// Offers the same workshop jump as the spanner button, or a dismiss that does nothing.
	/// </summary>
	public void OnNewPartsAvailable ()
	{
		string message = "MESSAGE_PIECE_SUGGESTION";
		string btn1    = "MNU_BTN_WORKSHOP";
		string btn2    = "GACHA_SEE_LATER";
		
		TRN2PopUp.OnPopUpDismissed callback1 = () => {
			Blackboard.ScenarioType selectedCategory	= GetComponent<NewPartsChecker>().workshopButton.GetCategoryWithMostParts();
			selectedCar				= carParts[(int)selectedCategory];
			fsm.ChangeState(stateWorkshop);
		};
		TRN2PopUp.OnPopUpDismissed callback2 = () => {};
        CharacterPopUp.ShowCharacterPopUpOKCancel(CharacterPopUp.Character.Mechanic, message, btn1, btn2, callback1, callback2);

	}

	/// <summary>
	/// Only an empty meter opens the fuel pop-up; clicking a meter that still has units does
	/// nothing.
	/// </summary>
	public void OnFuelClicked(BoundingBoxButton _button)
	{
		if(_button == barTop.gasButton)
		{
            GasMeter gas = Blackboard.Instance.gasMeter;
            if (Blackboard.Instance.gasMeter.GetNumUnits() == 0)
            {
                CharacterPopUp.ShowFuelPopUp(gas, () => { });
            }
		}
		else if(_button == barTop.multiplayerGasButton)
        {
            GasMeter multiplayerGas = Blackboard.Instance.multiplayerGasMeter;
            if(Blackboard.Instance.multiplayerGasMeter.GetNumUnits() == 0)
            {
                CharacterPopUp.ShowFuelPopUp(multiplayerGas, () => { });
            }
		}
	}
}
