/*
 * Drives the workshop menu screen for the selected vehicle. Enter shows the car or boat option
 * icons, attaches pooled level and new-part badges to bottom-bar separators, frames the camera,
 * fills the spec bars and subscribes button handlers. Exit unsubscribes those handlers and returns
 * the pooled badges. Option clicks lead to customization or the shop. The car arrows switch
 * owner.selectedCar and pass the workshop state back to the state machine.
 */
using UnityEngine;

[System.Serializable]
public class StateWorkshop : MainMenuState {

	public Transform[] carIcons;
	public Transform[] boatIcons;

	public CarSpecsBar2 speedBar;
	public CarSpecsBar2 accelBar;
	public CarSpecsBar2 handlingBar;

	public BoundingBoxButton screenshotButton;

	public GameObject notificationPrefab;
	public GameObject levelPrefab;

	public BoundingBoxButton nextCar;
	public BoundingBoxButton previousCar;

	public override void Enter () {
		// With no car chosen yet, the first entry of owner.carParts is used.
		if(owner.selectedCar == null) {
			owner.selectedCar = owner.carParts[0];
		}
		
		foreach(Transform option in boatIcons) {
			option.gameObject.SetActive(false);
		}

		foreach(Transform option in carIcons) {
			option.gameObject.SetActive(false);
		}

		// Water vehicles get the boat icon set; every other category gets the car set.
		options = owner.selectedCar.category == Blackboard.ScenarioType.WATER ? boatIcons : carIcons;


		foreach(Transform option in options) {
			option.gameObject.SetActive(true);
		}

		base.Enter();


		//levels
		int levelNtimes = options.Length;
		// Separators are addressed at index plus one, so option 0 sits on separator 1. The
		// "Customize" option gets no level badge.
		for(int currentLevel = 0; currentLevel < levelNtimes; ++currentLevel) {
			Transform option = options[currentLevel];
			if(options[currentLevel].name == "Customize") continue;

			GameObject levelObj = PoolManager.Get(levelPrefab, Vector3.zero, Quaternion.identity);
			levelObj.SetActive(true);
			levelObj.transform.parent = owner.bottomBar.GetSeparatorAtPos(currentLevel+1);
			// Fixed offset within the separator, in its local space.
			levelObj.transform.localPosition = new Vector3(-18.51025f, 24.39987f, 0);

			UpdateLevel(option, levelObj.transform);
		}

		//notifications
		for(int i = 0; i < options.Length; i++) {
			Transform option = options[i];

			// Unlike the level loop, this loop does not skip "Customize". A badge appears only
			// when the count is above zero.
			int numNewParts = owner.barTop.workshopButton.GetNParts(owner.selectedCar.category, option.name);
			if(numNewParts > 0) {
				Transform notification = PoolManager.Get(notificationPrefab, Vector3.zero, Quaternion.identity).transform;
				notification.gameObject.SetActive(true);
				notification.parent = owner.bottomBar.GetSeparatorAtPos(i+1);
				notification.localPosition = new Vector3(-13.0f, 168.87f, 0);

				Transform text = notification.FindChild("Text");
				text.GetComponent<BravoText>().SetText(string.Empty + numNewParts);
			}
		}

		owner.menuCamera.Set(owner.selectedCar.transform, 1.75f, new Vector2(130.0f, 0.0f), new Vector2(0.7f, 0.45f));

		// The bars show the category's stats from TRN2Utils, not per-part values.
		Blackboard.RaceConfig.CPUSettings cpuData = TRN2Utils.GetCarSpecs(owner.selectedCar.category);
		speedBar.Set(cpuData.speed);
		accelBar.Set(cpuData.accel);
		handlingBar.Set(cpuData.stiffness);

		// These subscriptions are undone in Exit, keeping each Enter/Exit pair balanced.
		screenshotButton.onTouch += OnScreenshotClicked;
		nextCar.onTouch += OnNextCarClicked;
		previousCar.onTouch += OnPreviousCarClicked;
	}

	/// <summary>
	/// Shows the saved part index plus one, so a stored 0 reads "1". A level object without a
	/// "LvlText" child is left unchanged.
	/// </summary>
	private void UpdateLevel(Transform _option, Transform _level) {
		Transform levelText = _level.FindChild("LvlText");
		if(levelText != null) {
			int currentLvl = Blackboard.Instance.saveGame.selectedPart.Get(owner.selectedCar.category, _option.name) + 1;
			levelText.GetComponent<BravoText>().SetText(string.Empty + currentLvl);
		}
	}

	public override void OnOptionClicked(int _idx, Transform _option) {
		if(_option.name == "Customize") {
			owner.fsm.ChangeState(owner.stateWorkshopCustomizeCar);
		} else {
			int bestPackIdx = 0;
			Blackboard.RaceConfig.CPUSettings cpuData = new Blackboard.RaceConfig.CPUSettings();

			int nextPart = TRN2Utils.GetBestNextPiece(owner.selectedCar.category, _option.name, out bestPackIdx, out cpuData);
			// -1 from GetBestNextPiece falls back to the part already saved for this option, so
			// the shop always receives an index.
			if(nextPart == -1)
				nextPart = Blackboard.Instance.saveGame.selectedPart.Get(owner.selectedCar.category, _option.name);
				
			owner.GoToShop(owner.selectedCar.category, _option.name, nextPart);
		}
	}

	public void OnScreenshotClicked(BoundingBoxButton _button) {
		// backState is set before the switch.
		owner.stateShareScreenshot.backState = this;

		ChangeState(owner.stateShareScreenshot);

		// Only F1, DIRT and WATER reframe the camera. Other categories keep the current framing.
		switch(owner.selectedCar.category) {
			case Blackboard.ScenarioType.F1:
			case Blackboard.ScenarioType.DIRT:
				owner.menuCamera.Set(owner.selectedCar.transform, 1.35f, new Vector2(130.0f, 0.0f), new Vector2(0.5f, 0.4f));
				break;
			case Blackboard.ScenarioType.WATER:
				owner.menuCamera.Set(owner.selectedCar.transform, 1.15f, new Vector2(130.0f, 0.0f), new Vector2(0.5f, 0.5f));
				break;
		}
	}

	public override void OnBackClicked(BoundingBoxButton _button) {
		Blackboard.Instance.Save();
		owner.fsm.ChangeState(owner.stateMainMenu);
	}

	/// <summary>
	/// Falls back to 0 when the selected car is not in carParts.
	/// </summary>
	private int GetSelectedCarIdx() {
		for(int i = 0; i < owner.carParts.Length; ++i) {
			if(owner.carParts[i] == owner.selectedCar)
				return i;
		}

		return 0;
	}

	public void OnNextCarClicked(BoundingBoxButton _button) {
		// Repeat wraps the index within 0 to 2, so index 2 moves to 0.
		owner.selectedCar = owner.carParts[(int)Mathf.Repeat(GetSelectedCarIdx() + 1, 3)];
		owner.fsm.ChangeState(owner.stateWorkshop);
	}

	public void OnPreviousCarClicked(BoundingBoxButton _button) {
		// Repeat keeps the result non-negative: index 0 minus 1 gives 2.
		owner.selectedCar = owner.carParts[(int)Mathf.Repeat(GetSelectedCarIdx() - 1, 3)];
		owner.fsm.ChangeState(owner.stateWorkshop);
	}

	public override void Exit () {
		base.Exit();

		screenshotButton.onTouch -= OnScreenshotClicked;
		nextCar.onTouch -= OnNextCarClicked;
		previousCar.onTouch -= OnPreviousCarClicked;

		// Returns every pooled badge created in Enter.
		TRN2Utils.ReturnAllPoolObjects(notificationPrefab);
		TRN2Utils.ReturnAllPoolObjects(levelPrefab);
	}
}
