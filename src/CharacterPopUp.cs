/*
 * Builds character dialog pop-ups. Each static Show method instantiates the shared pop-up prefab
 * from Blackboard and calls Set, which picks a character sprite, a text key and one menu child. It
 * then casts currentMenu to that menu's type to pass labels and callbacks, so Set must run before
 * the cast. The base state machine drives the rest. Entering idle plays the character's sound and
 * hands the menu a reference to this pop-up. Exiting slides the character away and unhooks the
 * menu. A menu button calls Dismiss with the callback to store.
 */
using UnityEngine;

public class CharacterPopUp : TRN2PopUp
{
	/// <summary>
	/// Values index characterPaths directly in GetSprite, so their order must match that array:
	/// Mechanic is 0, then each boss tier in F1, Offroad, Boat order. NumCharacters equals the path
	/// count, 13, so it is not a valid index.
	/// </summary>
	public enum Character
	{
		Mechanic = 0,

		BoosTier0F1,
		BoosTier0Offroad,
		BoosTier0Boat,

		BoosTier1F1,
		BoosTier1Offroad,
		BoosTier1Boat,

		BoosTier2F1,
		BoosTier2Offroad,
		BoosTier2Boat,

		BoosTier3F1,
		BoosTier3Offroad,
		BoosTier3Boat,

		NumCharacters
	}

	/// <summary>
	/// Values index the nodes array in Set, so the prefab's nodes must be listed in this order; for
	/// example, Fuel (4) selects nodes[4].
	/// </summary>
	public enum MenuType
	{
		Ok = 0,
		OkCancel,
		ThreeButtons,
		Tutorial,
		Fuel,
		BossIntro,
		PartArrived,
		ControlsChoose,
		Spec
	}

	public BravoText text;
	public Transform characterPivot;
	public CharacterPopUpMenu[] nodes;
	public CharacterPopUpMenu currentMenu;

	/// <summary>
	/// Read in OnEnterIdleState and overwritten by every Set call, so pop-ups built with false
	/// (tutorial, controls choose) stay silent.
	/// </summary>
	private bool makeSound = true;
	
	private static string[] characterPaths = {
		"characters/mechanic",
		"characters/boss0",
		"characters/boss1",
		"characters/boss2",
		"characters/boss3",
		"characters/boss4",
		"characters/boss5",
		"characters/boss6",
		"characters/boss7",
		"characters/boss8",
		"characters/boss9",
		"characters/boss10",
		"characters/boss11"
	};
	/// <summary>
	/// Indexed as [tier][(int)category], so tier must be 0 to 3 and the category's integer value
	/// picks the column; for example, tier 2 with a category value of 1 gives BoosTier2Offroad.
	/// </summary>
	private static Character[][] bosses = 
	{
		new Character[] { Character.BoosTier0F1,  Character.BoosTier0Offroad,  Character.BoosTier0Boat },
		new Character[] { Character.BoosTier1F1,  Character.BoosTier1Offroad,  Character.BoosTier1Boat },
		new Character[] { Character.BoosTier2F1,  Character.BoosTier2Offroad,  Character.BoosTier2Boat },
		new Character[] { Character.BoosTier3F1,  Character.BoosTier3Offroad,  Character.BoosTier3Boat }
	};
	
	// Public...
	public static exSprite GetBossSprite(Blackboard.ScenarioType _category, int _tier)
	{
		// Returns a newly instantiated sprite on every call, not parented to anything.
		return GetSprite(bosses[_tier][(int)_category]);
	}
	
	public static exSprite GetSprite(Character _character)
	{
		// Loads the prefab from Resources on each call and instantiates a copy; the casts assume
		// the resource is a GameObject carrying an exSprite.
		return ((GameObject)Instantiate(Resources.Load(characterPaths[(int)_character]))).GetComponent<exSprite>();
	}
	
	// MonoBehaviour...
	public virtual void Start()
	{
		// setIsFrom makes the tween start 1000 units left of the current position and ease back
		// into place over 0.25 s, so the character slides in.
		Go.to(characterPivot, 0.25f , new GoTweenConfig().position(characterPivot.position + Vector3.left * 1000 , false).setIsFrom().setEaseType(GoEaseType.QuintOut));
	}
	
	public override void OnEnterIdleState()
	{
		if(makeSound) 
		{
			// GetComponentInChildren also finds sources on the sprite that Set parented under the
			// pivot.
			AudioSource aSource = characterPivot.gameObject.GetComponentInChildren<AudioSource>();
			if(aSource != null)
			{
				aSource.Play();
			}
		}
		// The menu receives its back-reference here; menu buttons call Dismiss through it, and
		// their handlers are only subscribed from this call on.
		currentMenu._OnEnterIdleState(this);
	}
	
	public override void OnExitIdleState()
	{
		// Reverse of the Start tween: slides 1000 units left over 0.8 s as the pop-up leaves.
		Go.to(characterPivot, 0.8f , new GoTweenConfig().position(characterPivot.position + Vector3.left * 1000 , false).setEaseType(GoEaseType.QuintOut));
		currentMenu.OnExitIdleState();
	}
	
	public void Dismiss(OnPopUpDismissed _onPopUpDismished)
	{
		onPopUpDismissed = _onPopUpDismished;
		// The callback is stored on the base class before switching to the out state.
		fsm.ChangeState(stateOut);
	}

	public void SetBoss(Blackboard.ScenarioType _category, int tier, string _text, MenuType _menu, int _priority)
	{
		Set(bosses[tier][(int)_category] , _text , _menu , _priority, true);
	}

	public void Set(Character _character, string _text, MenuType _menu, int _priority, bool _makeSound = true)
	{
		priority = _priority;
		// The manager is told of the new priority before any menu is configured.
		TRN2PopUpManager.Instance.PriorityUpdated(this);

		// Deactivates every menu so that only the chosen one stays active.
		foreach (CharacterPopUpMenu menu in nodes) menu.gameObject.SetActive(false);

		currentMenu = nodes[(int)_menu];
		// The InputManager on this object takes its back control from the chosen menu.
		GetComponent<InputManager>().backUIControl = currentMenu.backUIControl;
		currentMenu.gameObject.SetActive(true);
		
		exSprite character = GetSprite(_character);
		character.transform.parent = characterPivot;
		// Zero local position and unit scale place the new sprite exactly on the pivot, whatever
		// transform the prefab had.
		character.transform.localPosition = Vector3.zero;
		character.transform.localScale = Vector3.one;
		makeSound = _makeSound;
		
		// The text is applied as a localization key.
		text.SetKey(_text);
	}
	
	// Public...
	public static CharacterPopUp ShowCharacterPopUp(Character _character, string _text, OnPopUpDismissed _onPopUpDismissed, int _priority = 0)
	{
		CharacterPopUp instance = ((GameObject)Instantiate(Blackboard.Instance.characterInfoPopUpPrefab)).GetComponent<CharacterPopUp>();
		// The Ok menu is selected; the cast requires that node to carry CharacterPopUpMenuOK.
		instance.Set(_character, _text, MenuType.Ok, _priority);
		((CharacterPopUpMenuOK)instance.currentMenu).Set(_onPopUpDismissed);
		return instance;
	}
	
	public static CharacterPopUp ShowCharacterTutorialPopUp(Character _character, string _text, OnPopUpDismissed _onPopUpDismissed, int _priority = 0)
	{
		CharacterPopUp instance = ((GameObject)Instantiate(Blackboard.Instance.characterInfoPopUpPrefab)).GetComponent<CharacterPopUp>();
		// The Tutorial node is also cast to CharacterPopUpMenuOK, and it is created without sound.
		instance.Set(_character, _text, MenuType.Tutorial, _priority , false);
		((CharacterPopUpMenuOK)instance.currentMenu).Set(_onPopUpDismissed);
		return instance;
	}

	public static CharacterPopUp ShowBossPopUp(Blackboard.ScenarioType _category, int _tier, string _text, OnPopUpDismissed _onPopUpDismissed, int _priority = 0)
	{
		CharacterPopUp instance = ((GameObject)Instantiate(Blackboard.Instance.characterInfoPopUpPrefab)).GetComponent<CharacterPopUp>();
		// Same as ShowCharacterPopUp, but the character comes from the bosses table.
		instance.SetBoss(_category, _tier, _text, MenuType.Ok, _priority);
		((CharacterPopUpMenuOK)instance.currentMenu).Set(_onPopUpDismissed);
		return instance;
	}
	
	public static CharacterPopUp ShowCharacterPopUpOKCancel(Character _character, string _text, string _okText, string _cancelText, OnPopUpDismissed _onOkClicked, OnPopUpDismissed _onCancelClicked, int _priority = 0 , bool spOffer = false)
	{
		CharacterPopUp instance = ((GameObject)Instantiate(Blackboard.Instance.characterInfoPopUpPrefab)).GetComponent<CharacterPopUp>();
		instance.Set(_character, _text, MenuType.OkCancel, _priority);
		((CharacterPopUpMenuOKCancel)instance.currentMenu).Set(_okText, _cancelText, _onOkClicked, _onCancelClicked, spOffer);
		return instance;
	}

	public static CharacterPopUp ShowCharacterPopUpControlsChoose(Character _character, string _text, string _okText, string _cancelText, OnPopUpDismissed _onOkClicked, OnPopUpDismissed _onCancelClicked, int _priority = 0)
	{
		CharacterPopUp instance = ((GameObject)Instantiate(Blackboard.Instance.characterInfoPopUpPrefab)).GetComponent<CharacterPopUp>();
		// ControlsChoose reuses the OKCancel menu type, is silent, and keeps spOffer at its
		// default of false.
		instance.Set(_character, _text, MenuType.ControlsChoose, _priority , false);
		((CharacterPopUpMenuOKCancel)instance.currentMenu).Set(_okText, _cancelText, _onOkClicked, _onCancelClicked);
		return instance;
	}
	
	public static CharacterPopUp ShowCharacterPopUp3Buttons(Character _character, string _text, string _leftText, string _centerText, string _rightText, OnPopUpDismissed _onLeftClicked, OnPopUpDismissed _onCenterClicked, OnPopUpDismissed _onRightClicked, int _priority = 0)
	{
		CharacterPopUp instance = ((GameObject)Instantiate(Blackboard.Instance.characterInfoPopUpPrefab)).GetComponent<CharacterPopUp>();
		instance.Set(_character, _text, MenuType.ThreeButtons, _priority, true);
		((CharacterPopUpMenu3Options)instance.currentMenu).Set(_leftText, _centerText, _rightText, _onLeftClicked, _onCenterClicked, _onRightClicked);
		return instance;
	}

	public static CharacterPopUp ShowFuelPopUp(GasMeter _gasMeter, OnPopUpDismissed _onPopUpDismissed, int _priority = 0)
	{
		// On the first time, the plain Ok menu is shown. Its dismissal fills the gas meter, bumps
		// the counter and saves, so every later call takes the else branch.
		if(Blackboard.Instance.saveGame.nTimesFuelPopUpShown == 0)
		{
			OnPopUpDismissed dis = delegate()
				{
					_gasMeter.Fill();
					Blackboard.Instance.saveGame.nTimesFuelPopUpShown++;
					Blackboard.Instance.Save();
				};
			return ShowCharacterPopUp(Character.Mechanic, "MESSAGE_NO_FUEL_FIRST_TIME", dis, 0);
		}
		else
		{
			CharacterPopUp instance = ((GameObject)Instantiate(Blackboard.Instance.characterInfoPopUpPrefab)).GetComponent<CharacterPopUp>();
			string msg = LocalizationManager.getInstance().GetText("MESSAGE_NO_FUEL");
			int secsToFirstDel = _gasMeter.SecondsForFirstDelivery();
			// The % sign becomes whole minutes plus one using integer division: 150 s gives 2 + 1
			// = 3, and 120 s also gives 3.
			msg = msg.Replace("%", string.Empty + (secsToFirstDel / 60 + 1));
			instance.Set(Character.Mechanic, msg, MenuType.Fuel, _priority, true);
			((FuelPopUp)instance.currentMenu).Set(_gasMeter, _onPopUpDismissed);
			return instance;
		}
	}

	public static CharacterPopUp ShowCharacterPopUpBossIntro(Blackboard.ScenarioType _category, int _tier, OnPopUpDismissed _onPopUpDismissed, int _priority = 0)
	{
		CharacterPopUp instance = ((GameObject)Instantiate(Blackboard.Instance.characterInfoPopUpPrefab)).GetComponent<CharacterPopUp>();
		// The text is empty because the BossIntro menu fills its own title and name.
		instance.Set(bosses[_tier][(int)_category], string.Empty, MenuType.BossIntro, _priority, true);
		((CharacterPopUpBossIntro)instance.currentMenu).Set(_category, _tier, _onPopUpDismissed);
		return instance;
	}
	
	public static CharacterPopUp ShowPartArrivedPopUp(Blackboard.ScenarioType _category, string _carPart, int _idx, OnPopUpDismissed _onPopUpDismissed, int _priority = 0)
	{
		CharacterPopUp instance = ((GameObject)Instantiate(Blackboard.Instance.characterInfoPopUpPrefab)).GetComponent<CharacterPopUp>();
		string msg;
		VehicleSpecs.PartSpec partSpec = Blackboard.Instance.vehicleSpecs.GetPartSpec(_category, _carPart, _idx);
		// A part spec with no name falls back to the generic key. Otherwise the name is
		// substituted into the localized text.
		if(partSpec.name == string.Empty)
		{
			msg = "MESSAGE_NEW_PIECE";
		}
		else
		{
			msg = LocalizationManager.getInstance().GetText("MESSAGE_NEW_PIECE_SPECIFIC").Replace("%", partSpec.name);
		}
		
		instance.Set(Character.Mechanic, msg, MenuType.PartArrived, _priority, true);
		((PartArrivedPopUp)instance.currentMenu).Set(_category, _carPart, _idx, _onPopUpDismissed);
		return instance;
	}

	public static CharacterPopUp ShowCharacterSpecPopUp(Character _character, string _text, CharacterPopUpSpec.Spec specToShow, Blackboard.RaceConfig.CPUSettings _yourSettings, Blackboard.RaceConfig.CPUSettings _desiredSettings, OnPopUpDismissed _onOkClicked, OnPopUpDismissed _onCancelClicked, int _priority = 0)
	{
		CharacterPopUp instance = ((GameObject)Instantiate(Blackboard.Instance.characterInfoPopUpPrefab)).GetComponent<CharacterPopUp>();
		instance.Set(_character, _text, MenuType.Spec, _priority, true);
		((CharacterPopUpSpec)instance.currentMenu).Set( specToShow, _yourSettings, _desiredSettings, _onOkClicked, _onCancelClicked );
		return instance;
	}
}
