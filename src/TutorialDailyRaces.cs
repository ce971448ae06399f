/*
 * Runs the daily races introduction: Start checks the save state and either destroys this object
 * or sets the tutorial up and calls Begin. Begin chains two popups and then activates and
 * highlights the tier's daily race button. Touching that button moves the highlight to the go
 * button, whose touch calls Save.
 */
using UnityEngine;

public class TutorialDailyRaces : MonoBehaviour 
{
	public GameObject tutorialPrefab;
	private Tutorial tutorial;

	public MenuState2 menuState2;
	private FSM menuState2FSM;
	
	public Camera camera2D;
	public MenuBottomBar menuBottomBar;
	public Camera camera3D;
	public GameObject careerButton;
	public TierNode tierNode;
	public BoundingBoxButton goButton;
	public MenuCameraController menuCameraController;
	
	void Start()
	{
		SaveGame.CareerProgression.TierProgression tp = Blackboard.Instance.saveGame.careerProgression.GetTierProgression(0);
		// Sums the bosses beaten on tier 0 over the three stages; for example, stages of 1, 0 and
		// 2 give a total of 3.
		int numBosses = tp.f1BossStage.bossStage + tp.offroadBossStage.bossStage + tp.boatBossStage.bossStage;

		// Plays when the main tutorial is done, daily races are still off and that total reaches
		// the threshold. Setting dailyRacesEnabled in the callback below makes this condition
		// false on later starts.
		if (Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState == SaveGame.TutorialInfo.MaintutorialState.Done && !Blackboard.Instance.saveGame.dailyRacesEnabled && numBosses >= Blackboard.Instance.gameParams.numBossesToUnlockDailyRaces)
		{
			menuState2.stateCareer.careerMap.tierNodes[0].autoSelect = false;
			if (Blackboard.Instance.gasMeter.GetNumUnits() == 0)
			{
				Blackboard.Instance.gasMeter.FillOneUnit();
			}
			
			tutorial = Instantiate(tutorialPrefab).GetComponent<Tutorial>();
			tutorial.transform.parent = transform;
			
			
			tutorial.SetMenuCamera(menuCameraController, tutorial.tutorialCamera.transform, "Tutorial");

			menuState2.stateCareer.skipHardRaceWarning = true;

			TRN2Utils.DoOnNextFrame(this, delegate()
			{
				// Switches the menu to the career state before dimming the top bar.
				menuState2.fsm.ChangeState(menuState2.stateCareer);
				
				foreach (BoundingBoxButton button in this.menuState2.barTop.GetComponentsInChildren<BoundingBoxButton>(true))
				{
					Tutorial.Disable(button.transform);
				}
				
				Blackboard.Instance.saveGame.dailyRacesEnabled = true;
			});
			
			Begin();
		}
		else
		{
			GameObject.Destroy(this.gameObject);
		}
		return;
	}
	
	void Begin()
	{
		tutorial.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_DAILY_RACES_LET_ME", delegate()
			{
				tutorial.SetTarget(null, null, null);
			
				tutorial.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_DAILY_RACES_INFO", delegate()
				{
					// The daily race button is activated before targeting, since SetTarget reads
					// its layer and Update reads its bounds.
					tierNode.DailyRace.gameObject.SetActive(true);
					tutorial.SetTarget(camera3D, tierNode.DailyRace, tierNode.DailyRace.gameObject);
					Tutorial.Disable(tierNode.transform);
					Tutorial.Enable(tierNode.DailyRace.transform);
					tierNode.DailyRace.onTouch += OnDailyRacesClicked;
				});
			});
	}
	
	void OnDailyRacesClicked(BoundingBoxButton _button)
	{
		tutorial.SetTarget(camera2D, goButton, goButton.gameObject);
		Tutorial.Disable(tierNode.F1Boss.transform);
		Tutorial.Enable(goButton.transform);
		goButton.onTouch += OnGoButtonClicked;
	}
	
	void OnGoButtonClicked(BoundingBoxButton _button)
	{
		// dailyRacesEnabled was set earlier; this is where Save is called.
		Blackboard.Instance.Save();
	}
}
