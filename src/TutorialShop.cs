/*
 * Runs when the main tutorial state is Shop. It first resets the Tier1 F1 boss stage, the F1
 * chassis and three decals so the walkthrough starts from a known state. It then leads the player
 * through buying a chassis, backing out, buying a decal, returning to the main menu and choosing
 * the F1 boss race. Button events are wired once to forward into four Action fields, and each step
 * reassigns a field, so the same button advances whichever step is current. The overlay uses the
 * blocking tutorial camera except during the decal purchase, when the normal menu camera is used
 * and the blocker is switched off.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TutorialShop : MonoBehaviour
{
	public GameObject tutorialPrefab;

	Tutorial tutorial;

	public MenuState2 menuState2;

	FSM menuState2FSM;

	public Camera camera2D;

	public MenuBottomBar menuBottomBar;
	public GameObject workshopButton;

	public GameObject carSelectOk;

	GameObject chassis1Button;
	public GameObject chassisButton;
	public GameObject customizeButton;
	public GameObject decalButton;

	public BoundingBoxButton buyButton;
	public BoundingBoxButton buyButton2;
	public BoundingBoxButton equipButton;
	public BoundingBoxButton backButon;

	public GameObject careerButton;
	public BoundingBoxButton f1BossButton;
	public BoundingBoxButton goButton;

	public Camera camera3D;
	public Transform tierNode;
	public BoundingBoxButton f1RacesButton;

	/// <summary>
	/// Each field holds the handler for the step that currently expects that click. It is called
	/// through the forwarding lambdas added in Start and reassigned as the walkthrough moves on.
	/// </summary>
	Action onBottomBarClicked;
	Action onBuyButtonClicked;
	Action onBuyButton2Clicked;
	Action onBackButtonClicked;

	public MenuCameraController menuCameraController;

	void Start ()
	{
		if (Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState == SaveGame.TutorialInfo.MaintutorialState.Shop)
		{
			// Begin
			menuState2.stateCareer.careerMap.tierNodes[0].autoSelect=false;

			if (Blackboard.Instance.gasMeter.GetNumUnits () == 0)
			{
				Blackboard.Instance.gasMeter.FillOneUnit ();
			}
			tutorial = Instantiate(tutorialPrefab).GetComponent<Tutorial>();
			tutorial.transform.parent = transform;
			tutorial.SetMenuCamera(menuCameraController,tutorial.tutorialCamera.transform, "Tutorial");


			// This block runs on the next frame, after Begin has already shown its pop-up. It
			// disables the top bar and the workshop car navigation and screenshot controls, then
			// resets progress and wires the forwarding lambdas.
			TRN2Utils.DoOnNextFrame(this,()=>{
				Tutorial.Disable(menuState2.barTop.transform);

				Tutorial.Disable(menuState2.stateWorkshop.nextCar.transform);
				Tutorial.Disable(menuState2.stateWorkshop.previousCar.transform);
				Tutorial.Disable(menuState2.stateWorkshop.screenshotButton.transform);

				// clean up
				Blackboard.Instance.saveGame.careerProgression.GetTierProgression(SaveGame.CareerProgression.Tier.Tier1).f1BossStage.bossStage	 = 0;
				// Chassis 0 is selected and chassis 1 is set back to level 0. Decals 1, 2 and 27
				// are reset the same way, matching the three decals offered in
				// OnDecalOptionClicked.
				Blackboard.Instance.saveGame.selectedPart.Set(Blackboard.ScenarioType.F1, "chassis", 0);
				Blackboard.Instance.saveGame.vehiclePartsStatus.Get(Blackboard.ScenarioType.F1, "chassis", 1).level = 0;

				Blackboard.Instance.saveGame.selectedPart.Set(Blackboard.ScenarioType.F1, "decal", 0);
				Blackboard.Instance.saveGame.vehiclePartsStatus.Get(Blackboard.ScenarioType.F1, "decal", 1).level = 0;
				Blackboard.Instance.saveGame.vehiclePartsStatus.Get(Blackboard.ScenarioType.F1, "decal", 2).level = 0;
				Blackboard.Instance.saveGame.vehiclePartsStatus.Get(Blackboard.ScenarioType.F1, "decal", 27).level = 0;

				menuBottomBar.onOptionClicked+=(int _idx, Transform _transform)=>{
					onBottomBarClicked();
				};
				buyButton.onTouch+=(BoundingBoxButton _button)=>{
					onBuyButtonClicked();
				};
				buyButton2.onTouch+=(BoundingBoxButton _button)=>{
					onBuyButton2Clicked();
				};
				backButon.onTouch+=(BoundingBoxButton _button)=>{
					onBackButtonClicked();
				};
			});

			Begin ();
		}
		else
		{
			Destroy(gameObject);
		}
	}

	public void Begin()
	{
		tutorial.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_SHOP_BUY_CHASIS_V2", () => {
			tutorial.SetTarget(camera2D, menuBottomBar, workshopButton);
			Tutorial.Disable(menuBottomBar, workshopButton);
			onBottomBarClicked=OnWorkshopClicked;
		});
	}

	public void OnWorkshopClicked()
	{
		tutorial.SetTarget(camera2D, menuBottomBar, chassisButton);
		TRN2Utils.DoOnNextFrame(this,()=>{
			Tutorial.Disable(menuBottomBar, chassisButton);
		});
		// The next handler is assigned at once, while the matching Disable call waits a frame.
		onBottomBarClicked=OnChassisOptionClicked;
	}

	public void OnChassisOptionClicked()
	{
		TRN2Utils.DoOnNextFrame(this,()=>{
			tutorial.SetTarget(camera2D, menuBottomBar, menuBottomBar.GetItem(1).gameObject);
			Tutorial.Disable(menuBottomBar, menuBottomBar.GetItem(1).gameObject);
			onBottomBarClicked=OnChassisClicked;
		});
	}

	public void OnChassisClicked()
	{
		tutorial.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_SHOP_GIVE_MONEY", () => {
			// Money is replaced, not added to: it becomes exactly the level-0 prize1 cost of
			// chassis 1. With a cost of 500, for example, the balance becomes 500.
			int prize = Blackboard.Instance.vehicleSpecs.GetPartSpec(Blackboard.ScenarioType.F1, "chassis", 1).levels[0].cost.prize1;

			Blackboard.Instance.saveGame.money=prize;

			tutorial.SetTarget(camera2D, buyButton, buyButton.gameObject);
			Tutorial.Enable(buyButton.transform);
			onBuyButtonClicked=OnBuyChassisClicked;
		});
	}

	public void OnBuyChassisClicked()
	{
		tutorial.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_SHOP_TRY_AGAIN", () =>{
			tutorial.SetTarget(camera2D, backButon, backButon.gameObject);
			// Equip is disabled and Back is enabled, so Back is the only way forward after buying.
			Tutorial.Disable(equipButton.transform);
			Tutorial.Enable(backButon.transform);
			onBackButtonClicked=OnBackFromChassisClicked;
		});
	}

	public void OnBackFromChassisClicked()
	{
		tutorial.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_SHOP_GIVE_DECAL", ()=>{
			// The bar's pivot is shifted 600 units left before the customize button is targeted.
			menuBottomBar.pivot.Translate(Vector3.left*600);
			tutorial.SetTarget(camera2D, menuBottomBar, customizeButton);
			Tutorial.Disable(backButon.transform);
			Tutorial.Disable(menuBottomBar, customizeButton);
			onBottomBarClicked=OnCustomizeButtonClicked;
		});
	}

	public void OnCustomizeButtonClicked()
	{
		tutorial.SetTarget(camera2D, menuBottomBar, decalButton);
		TRN2Utils.DoOnNextFrame(this,()=>{
			Tutorial.Disable(menuBottomBar, decalButton);
		});
		onBottomBarClicked=OnDecalOptionClicked;
	}

	public void OnDecalOptionClicked()
	{
		TRN2Utils.DoOnNextFrame(this,()=>{
			List<StateWorkshopParts.Item> parts=new List<StateWorkshopParts.Item>();
			parts.Add(new StateWorkshopParts.Item(Blackboard.ScenarioType.F1, "decal", 1));
			parts.Add(new StateWorkshopParts.Item(Blackboard.ScenarioType.F1, "decal", 2));
			parts.Add(new StateWorkshopParts.Item(Blackboard.ScenarioType.F1, "decal", 27));
			// The parts screen is limited to decals 1, 2 and 27, and the switch happens on the
			// next frame while the reward pop-up is showing.
			menuState2.stateWorkshopParts.Set(parts);

			menuState2.fsm.ChangeState(menuState2.stateWorkshopParts);
		});
		tutorial.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_SHOP_GIVE_DECAL_REWARD", () =>{
			// Only decal 1's level-0 prize2 cost is used, and money2 is set to it rather than
			// increased.
			int prize = Blackboard.Instance.vehicleSpecs.GetPartSpec(Blackboard.ScenarioType.F1, "decal", 1).GetLevel(0).cost.prize2;

			Blackboard.Instance.saveGame.money2=prize;

			// During the purchase the normal menu camera on the Default layer is restored and the
			// blocker is turned off so the player can browse. Any bottom bar click then only
			// re-targets buyButton2.
			tutorial.SetMenuCamera(menuCameraController,menuState2.menuCamera.transform, "Default");
			tutorial.SetTarget(null, null, null);
			tutorial.blocker.enabled=false;
			Tutorial.Enable(menuBottomBar.transform);
			Tutorial.Enable(buyButton2.transform);
			onBottomBarClicked=()=>{
				tutorial.SetTarget(camera2D, buyButton2, buyButton2.gameObject);
			};
			onBuyButton2Clicked=OnDecalPurchased;
		});
	}

	public void OnDecalPurchased()
	{
		// After the purchase, the blocker and the tutorial camera come back for the guided steps.
		tutorial.blocker.enabled=true;
		tutorial.SetMenuCamera(menuCameraController,tutorial.tutorialCamera.transform, "Tutorial");
		tutorial.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_SHOP_GIVE_DECAL_LOOKS_AWESOME", ()=>{
			tutorial.SetTarget(camera2D, backButon, backButon.gameObject);
			Tutorial.Enable(backButon.transform);
			onBackButtonClicked=OnBackFromDecalClciked;
		});
	}

	public void OnBackFromDecalClciked()
	{
		TRN2Utils.DoOnNextFrame(this,()=>{
			Tutorial.Disable(menuBottomBar.transform);
			// The step advances only if Back reached the main menu. Otherwise onBackButtonClicked
			// still points here, so the next Back click checks again.
			if(menuState2.fsm.GetCurrentState()==menuState2.stateMainMenu)
			{
				tutorial.SetTarget(camera2D, menuBottomBar, careerButton);
				Tutorial.Disable(backButon.transform);
				Tutorial.Disable(menuBottomBar, careerButton);
				onBottomBarClicked=OnCareerClicked;
			}
		});
	}

	public void OnCareerClicked()
	{
		TRN2Utils.DoOnNextFrame(this,()=>{
			tutorial.SetTarget(camera3D, f1BossButton, f1BossButton.gameObject);
			Tutorial.Disable(tierNode);
			Tutorial.Enable(f1BossButton.transform);
		});
		// The touch handler is attached at once, while the highlight and the enabling wait one
		// frame.
		f1BossButton.onTouch+=OnF1BossButtonClicked;
	}

	public void OnF1BossButtonClicked(BoundingBoxButton _button)
	{
		tutorial.SetTarget(camera2D, goButton, goButton.gameObject);
		Tutorial.Enable(goButton.transform);
		Tutorial.Disable(tierNode);
		goButton.onTouch+=OnGoClicked;
	}

	public void OnGoClicked(BoundingBoxButton _button)
	{
		// When Go is touched, both handicap offsets in the race config are set to -6 for the boss
		// race.
		Blackboard.Instance.raceConfig.handicapSettings.handicapOffset=-6f;
		Blackboard.Instance.raceConfig.handicapSettings.hardPathOffset=-6f;
	}
}
