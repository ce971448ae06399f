/*
 * Unlocks multiplayer when the main tutorial is Done, multiplayer is still off, daily races are
 * enabled and enough Tier1 bosses are beaten. It spawns a Tutorial overlay, moves the menu to the
 * career state and leads the player from an unlock pop-up to the tier node's multiplayer button.
 * From there it goes either to the Go button or, if the player picks the later option, straight to
 * the end. Each click handler unsubscribes itself before moving on. The last step re-enables the
 * controls, saves, and waits for the career state before removing this object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialMultiplayer : MonoBehaviour
{
	public GameObject tutorialPrefab;

	Tutorial tutorial;

	public MenuState2 menuState2;

	FSM menuState2FSM;

	public Camera camera2D;

	public MenuBottomBar menuBottomBar;

	public Camera camera3D;

	public GameObject careerButton;

	public TierNode tierNode;

	public BoundingBoxButton	goButton;

	public MenuCameraController menuCameraController;

	void Start ()
	{
		SaveGame.CareerProgression.TierProgression tierProgression = Blackboard.Instance.saveGame.careerProgression.GetTierProgression(SaveGame.CareerProgression.Tier.Tier1);

		// bossStage values from the three series are summed, e.g. 1 + 1 + 0 = 2, then compared
		// with the numBossesToUnlockMultiplayer threshold.
		int bossesFinished =	tierProgression.f1BossStage.bossStage +
								tierProgression.offroadBossStage.bossStage +
								tierProgression.boatBossStage.bossStage;

		if(Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState==SaveGame.TutorialInfo.MaintutorialState.Done && 
			!Blackboard.Instance.saveGame.multiplayerEnabled && 
			bossesFinished>=Blackboard.Instance.gameParams.numBossesToUnlockMultiplayer && Blackboard.Instance.saveGame.dailyRacesEnabled)
		{
			// Begin
			menuState2.stateCareer.careerMap.tierNodes[0].autoSelect=false;
			if (Blackboard.Instance.gasMeter.GetNumUnits () == 0)
			{
				Blackboard.Instance.gasMeter.FillOneUnit ();
			}
			tutorial = Instantiate(tutorialPrefab).GetComponent<Tutorial>();
			tutorial.transform.parent = transform;

			menuState2.stateCareer.skipHardRaceWarning=true;

			// The state change and the top-bar disabling wait one frame. The true flag includes
			// inactive buttons, and all of them stay disabled until OnGoButtonClicked enables them
			// again.
			TRN2Utils.DoOnNextFrame(this,()=>{
				menuState2.fsm.ChangeState(menuState2.stateCareer);
				foreach(BoundingBoxButton b in menuState2.barTop.GetComponentsInChildren<BoundingBoxButton>(true))
				{
					Tutorial.Disable(b.transform);
				}
			});

			// The flag is set before the walkthrough and written by the Save in OnGoButtonClicked,
			// after which the multiplayerEnabled check in Start stops this flow.
			Blackboard.Instance.saveGame.multiplayerEnabled=true;
			Begin ();
		}
		else
		{
			Destroy(gameObject);
		}
	}

	void Begin ()
	{
		tutorial.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_MULTIPLAYER_UNLOCKED", () => {
			tutorial.SetTarget(null, null, null);
			TRN2Utils.DoOnNextFrame(this,()=>{
				// Once the button is activated, the whole tier node is disabled and only the
				// multiplayer button is enabled again, so it becomes the single highlighted
				// target.
				tierNode.Multiplayer.gameObject.SetActive(true);
			
			tutorial.SetTarget(camera3D, tierNode.Multiplayer, tierNode.Multiplayer.gameObject);
			Tutorial.Disable(tierNode.transform);
				Tutorial.Enable(tierNode.Multiplayer.transform);
			
			tierNode.Multiplayer.onTouch+=OnMultiplayerClicked;
			});
		});
	}

	void OnMultiplayerClicked(BoundingBoxButton _button)
	{
		// Unsubscribing first means repeated touches cannot open the pop-up twice.
		tierNode.Multiplayer.onTouch-=OnMultiplayerClicked;

		CharacterPopUp.ShowCharacterPopUpOKCancel(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_MULTIPLAYER_FACEBOOK", "MNU_BTN_OK", "GACHA_SEE_LATER", delegate {

			tutorial.SetTarget(camera2D, goButton, goButton.gameObject);
			Tutorial.Disable(tierNode.F1Boss.transform);
			Tutorial.Enable(goButton.transform);
			goButton.onTouch+=OnGoButtonClicked;

		}, delegate {

			// The later option skips the Go step and runs the cleanup directly; the button
			// argument is not read, so null is passed.
			OnGoButtonClicked(null);

		}, 10, false);
	}

	void OnGoButtonClicked(BoundingBoxButton _button)
	{
		goButton.onTouch-=OnGoButtonClicked;

		Tutorial.Enable(tierNode.transform);
		foreach(Transform t in menuState2.stateMainMenu.options)
		{
			Tutorial.Enable(t);
		}
		foreach(BoundingBoxButton b in menuState2.barTop.GetComponentsInChildren<BoundingBoxButton>(true))
		{
			Tutorial.Enable(b.transform);
		}

		// The overlay is only hidden here; it is parented to this object, so it is destroyed
		// together with it.
		tutorial.gameObject.SetActive(false);

		Blackboard.Instance.Save();
		StartCoroutine(WaitingForMap());
	}

	IEnumerator WaitingForMap()
	{
		// The wait first lets one frame end, then polls once per frame until the FSM reports
		// stateCareer, and only then destroys the object.
		yield return new WaitForEndOfFrame();

		while(menuState2.fsm.GetCurrentState()!=menuState2.stateCareer)
		{
			yield return new WaitForEndOfFrame();
		}

		Destroy(gameObject);
	}
}
