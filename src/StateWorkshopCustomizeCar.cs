/*
 * Shows the customization options for the selected vehicle's kind, boat or car. Clicking an option
 * configures the parts state with that option's name, switches to it and preselects the saved
 * part.
 */
using UnityEngine;

[System.Serializable]
public class StateWorkshopCustomizeCar : MainMenuState {

	public Transform[] optionsCars;
	public Transform[] optionsBoat;

	public override void Enter () {
		// Only the unused set is hidden here. The chosen set is shown in the loop after the
		// if/else.
		if(owner.selectedCar.category == Blackboard.ScenarioType.WATER) {
			options = optionsBoat;
			
			foreach(Transform option in optionsCars) {
				option.gameObject.SetActive(false);
			}
		} else {
			options = optionsCars;

			foreach(Transform option in optionsBoat) {
				option.gameObject.SetActive(false);
			}
		}

		foreach(Transform option in options) {
			option.gameObject.SetActive(true);
		}

		owner.menuCamera.Set(owner.selectedCar.transform, 1.35f, new Vector2(130.0f, 0.0f), new Vector2(0.5f, 0.5f));
		
		base.Enter();
	}

	public override void OnOptionClicked(int _idx, Transform _option) {
		// Set runs before the state change and SelectItem after it, passing the currently saved
		// part index for this option.
		owner.stateWorkshopParts.Set(owner.selectedCar.category, _option.name);
		ChangeState(owner.stateWorkshopParts);

		owner.stateWorkshopParts.SelectItem(owner.selectedCar.category, _option.name, Blackboard.Instance.saveGame.selectedPart.Get(owner.selectedCar.category, _option.name));

		owner.backButton.gameObject.SetActive(true);
	}

	public override void OnBackClicked(BoundingBoxButton _button) {
		ChangeState(owner.stateWorkshop);
	}
}
