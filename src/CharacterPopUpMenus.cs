/*
 * Menus that fill the button area of a CharacterPopUp. The pop-up activates one of them, and its
 * Show method calls the menu's Set to store labels and callbacks. The pop-up's idle hooks call
 * _OnEnterIdleState and OnExitIdleState. Each menu subscribes its button handlers on entering idle
 * and removes them on exit, so touches act only while the pop-up is idle. Every handler passes its
 * stored callback to characterPopUp.Dismiss. The boss intro also builds a spinning car preview,
 * and the spec menu shows two bars comparing one car stat.
 */
using UnityEngine;

public class CharacterPopUpBossIntro : CharacterPopUpMenu
{
	public BoundingBoxButton okButton;
	private TRN2PopUp.OnPopUpDismissed onOkClicked;
	
	public BravoText characterName;
	
	public GameObject carPreviewPrefab;
	public Transform carPivot;
	
	public BravoText title;
	
	public override void OnEnterIdleState()
	{
		okButton.onTouch += OnOkClicked;
	}
	
	public override void OnExitIdleState()
	{
		okButton.onTouch -= OnOkClicked;
	}
	
	private void OnOkClicked(BoundingBoxButton _button)
	{
		characterPopUp.Dismiss(onOkClicked);
	}
	
	public void Set(Blackboard.ScenarioType _category, int _tier, TRN2PopUp.OnPopUpDismissed _onPopUpDismissed)
	{
		onOkClicked = _onPopUpDismissed;
		// The tier is shown one-based: tier 0 yields "TIER 1 - ", followed by the localized
		// category title. categoryTitles is indexed by the category's integer value, so that value
		// must be 0 to 2.
		string titleStr = LocalizationManager.getInstance().GetText("TIER") + " " + (_tier + 1) + " - ";
		string[] categoryTitles = { "F1_BOSS_TITLE" , "OFFROAD_BOSS_TITLE" , "BOAT_BOSS_TITLE" };
		title.SetText(titleStr + LocalizationManager.getInstance().GetText(categoryTitles[(int)_category]));
		// The key is built from raw indices; for example, tier 2 and category 1 give
		// BOSS_MSG_TIER_2_CATEGORY_1_NAME.
		characterName.SetKey("BOSS_MSG_TIER_" + _tier + "_CATEGORY_" + (int)_category + "_NAME");
		
		// Instantiate GameObject
		CarPreview carPreview = ((GameObject)Instantiate(carPreviewPrefab)).GetComponent<CarPreview>();
		carPreview.Set(_category, TRN2Utils.GetBossCar(_tier, _category), true, false);
		// Moves the preview and all of its children onto the layer named LoadingPopUp.
		TRN2Utils.ChangeLayerRecursively(carPreview.gameObject, LayerMask.NameToLayer("LoadingPopUp"));
		carPreview.transform.parent = carPivot.transform;
		carPreview.transform.localPosition = Vector3.zero;
		carPreview.transform.localRotation = Quaternion.identity;
		// Water previews get half the scale of the others: 135 against 270.
		carPreview.transform.localScale = Vector3.one * (_category == Blackboard.ScenarioType.WATER ? 135 : 270); 
	}
	
	private void Update()
	{
		// Spins the pivot, and the preview under it, about its local up axis at 100 degrees per
		// second in the negative direction.
		carPivot.Rotate(-Vector3.up * Time.deltaTime * 100 , Space.Self);
	}
}

/// <summary>
/// characterPopUp is assigned only in _OnEnterIdleState, so button handlers depend on that call
/// having happened first.
/// </summary>
public abstract class CharacterPopUpMenu : MonoBehaviour
{
	public UIControl backUIControl;
	protected CharacterPopUp characterPopUp;
	public abstract void OnEnterIdleState();
	public abstract void OnExitIdleState();
	/// <summary>
	/// Called by CharacterPopUp.OnEnterIdleState: it stores the owner, then runs the subclass hook
	/// that subscribes the buttons.
	/// </summary>
	public void _OnEnterIdleState(CharacterPopUp _characterPopUp)
	{
		characterPopUp = _characterPopUp;
		OnEnterIdleState();
	}
}

public class CharacterPopUpMenu3Options : CharacterPopUpMenu
{
	public BoundingBoxButton buttonLeft;
	public BoundingBoxButton buttonCenter;
	public BoundingBoxButton buttonRight;
	
	public BravoText buttonLeftText;
	public BravoText buttonCenterText;
	public BravoText buttonRightText;
	
	private TRN2PopUp.OnPopUpDismissed onButtonLeftClicked;
	private TRN2PopUp.OnPopUpDismissed onButtonCenterClicked;
	private TRN2PopUp.OnPopUpDismissed onButtonRightClicked;
	
	public void Set(string _leftText, string _centerText, string _rightText, TRN2PopUp.OnPopUpDismissed _onLeftButtonClicked, TRN2PopUp.OnPopUpDismissed _onCenterButtonClicked, TRN2PopUp.OnPopUpDismissed _onRightButtonClicked)
	{
		buttonLeftText.SetKey(_leftText);
		buttonCenterText.SetKey(_centerText);
		buttonRightText.SetKey(_rightText);
		
		onButtonLeftClicked = _onLeftButtonClicked;
		onButtonCenterClicked = _onCenterButtonClicked;
		onButtonRightClicked = _onRightButtonClicked;
	}
	
	public override void OnEnterIdleState()
	{
		buttonLeft.onTouch += OnButtonClicked;
		buttonCenter.onTouch += OnButtonClicked;
		buttonRight.onTouch += OnButtonClicked;
	}
	public override void OnExitIdleState()
	{
		buttonLeft.onTouch -= OnButtonClicked;
		buttonCenter.onTouch -= OnButtonClicked;
		buttonRight.onTouch -= OnButtonClicked;
	}
	
	/// <summary>
	/// One handler serves all three buttons and tells them apart by the sender.
	/// </summary>
	private void OnButtonClicked(BoundingBoxButton _button)
	{
		if(_button == buttonLeft)
		{
			characterPopUp.Dismiss(onButtonLeftClicked);
		}
		else if(_button == buttonCenter)
		{
			characterPopUp.Dismiss(onButtonCenterClicked);
		}
		else if(_button == buttonRight)
		{
			characterPopUp.Dismiss(onButtonRightClicked);
		}
	}
}

public class CharacterPopUpMenuOK : CharacterPopUpMenu
{
	public BoundingBoxButton okButton;
	private TRN2PopUp.OnPopUpDismissed onOkClicked;
	
	public void Set(TRN2PopUp.OnPopUpDismissed _onOkClicked)
	{
		onOkClicked = _onOkClicked;
	}
	
	public override void OnEnterIdleState()
	{
		okButton.onTouch += OnOkClicked;
	}
	
	public override void OnExitIdleState()
	{
		okButton.onTouch -= OnOkClicked;
	}
	
	private void OnOkClicked(BoundingBoxButton _button)
	{
		characterPopUp.Dismiss(onOkClicked);
	}
}

public class CharacterPopUpMenuOKCancel : CharacterPopUpMenu
{
	public BoundingBoxButton okButton;
	public BoundingBoxButton cancelButton;
	
	public BravoText okText;
	public BravoText cancelText;

	public exSprite specialOffer;
	
	private TRN2PopUp.OnPopUpDismissed onOkClicked;
	private TRN2PopUp.OnPopUpDismissed onCancelClicked;
	
	public void Set(string _okText, string _cancelText, TRN2PopUp.OnPopUpDismissed _onOkClicked, TRN2PopUp.OnPopUpDismissed _onCancelClicked, bool spOffer = false)
	{
		// specialOffer is optional; when it is assigned, it shows only when spOffer is true.
		if (specialOffer != null)
		{
			specialOffer.gameObject.SetActive(spOffer);
		}

		okText.SetKey(_okText);
		cancelText.SetKey(_cancelText);
		onOkClicked = _onOkClicked;
		onCancelClicked = _onCancelClicked;
	}
	
	public override void OnEnterIdleState()
	{
		okButton.onTouch += OnButtonClicked;
		cancelButton.onTouch += OnButtonClicked;
	}
	
	public override void OnExitIdleState()
	{
		okButton.onTouch -= OnButtonClicked;
		cancelButton.onTouch -= OnButtonClicked;
	}
	
	private void OnButtonClicked(BoundingBoxButton _button)
	{
		if(_button == okButton)
		{
			characterPopUp.Dismiss(onOkClicked);
		}
		else if(_button == cancelButton)
		{
			characterPopUp.Dismiss(onCancelClicked);
		}
	}
}

public class CharacterPopUpSpec : CharacterPopUpMenu
{
	public enum Spec
	{
		Speed,
		Acceleration,
		Handling
	}

	public BoundingBoxButton okButton;
	public BoundingBoxButton cancelButton;
	
	public BravoText okText;
	public BravoText cancelText;

	public CarSpecsBar2 yourSpec;
	public CarSpecsBar2 desiredSpec;
	
	private TRN2PopUp.OnPopUpDismissed onOkClicked;
	private TRN2PopUp.OnPopUpDismissed onCancelClicked;
	
	/// <summary>
	/// Handling maps to stiffness; any value outside the three cases yields 0.
	/// </summary>
	private float GetSpec(Spec _spec, Blackboard.RaceConfig.CPUSettings _settings)
	{
		switch (_spec)
		{
		case Spec.Speed:
			return _settings.speed;
		case Spec.Acceleration:
			return _settings.accel;
		case Spec.Handling:
			return _settings.stiffness;
		default:
			return 0;
		}
	}

	public void Set(Spec specToShow, Blackboard.RaceConfig.CPUSettings _yourSettings, Blackboard.RaceConfig.CPUSettings _desiredSettings, TRN2PopUp.OnPopUpDismissed _onOkClicked, TRN2PopUp.OnPopUpDismissed _onCancelClicked)
	{
		// specTitles and specIcons are both indexed by the Spec order: Speed, Acceleration,
		// Handling.
		string[] specTitles = { "CAR_SPEED" , "CAR_ACCELERATION" , "CAR_HANDLING" };
		yourSpec.specName.SetKey(specTitles[(int)specToShow]);

		string[] specIcons = { "icon_speed" , "speed_wheel_icon" , "wheel_icon 1"};
		yourSpec.icon.SetSprite(yourSpec.icon.atlas, yourSpec.icon.atlas.GetIndexByName(specIcons[(int)specToShow]), false);
		// Both icons take their sprite from yourSpec's atlas.
		desiredSpec.icon.SetSprite(yourSpec.icon.atlas, yourSpec.icon.atlas.GetIndexByName(specIcons[(int)specToShow]), false);

		// The bars are filled on the next frame. Both use your value as the base, the desired bar
		// compares it with the desired value, and its difference text is hidden.
		TRN2Utils.DoOnNextFrame(this, delegate()
		                        {
										yourSpec.Set(GetSpec(specToShow, _yourSettings));
										desiredSpec.Set(GetSpec(specToShow, _yourSettings), GetSpec(specToShow, _desiredSettings));
										desiredSpec.textValueDif.gameObject.SetActive(false);
								});
		
		onOkClicked = _onOkClicked;
		onCancelClicked = _onCancelClicked;
	}
	
	public override void OnEnterIdleState()
	{
		okButton.onTouch += OnButtonClicked;
		cancelButton.onTouch += OnButtonClicked;
	}
	
	public override void OnExitIdleState()
	{
		okButton.onTouch -= OnButtonClicked;
		cancelButton.onTouch -= OnButtonClicked;
	}
	
	private void OnButtonClicked(BoundingBoxButton _button)
	{
		if(_button == okButton)
		{
			characterPopUp.Dismiss(onOkClicked);
		}
		else if(_button == cancelButton)
		{
			characterPopUp.Dismiss(onCancelClicked);
		}
	}
}
