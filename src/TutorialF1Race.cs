/*
 * Runs only during the RacingSeries tutorial step in career races. One frame after start it
 * disables the top-bar money buttons, hides pause exit and retry, hides the rankings main-menu and
 * retry buttons behind dummies, and removes vehicle feedback. Pressing the rankings Next button
 * then logs, advances and saves the tutorial step.
 */
using UnityEngine;

public class TutorialF1Race : MonoBehaviour 
{
	public RaceState raceState;

	void Start()
	{
		if(!Blackboard.Instance.raceConfig.careerSettings.ignoreCareerSettings &&
			Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState == SaveGame.TutorialInfo.MaintutorialState.RacingSeries)
		{
			TRN2Utils.DoOnNextFrame(this, delegate
			{
				Tutorial.Disable(raceState.display.topBar.moneyButton.transform);
				Tutorial.Disable(raceState.display.topBar.money2Button.transform);
	
				raceState.statePause.pauseMenu.exitButton.gameObject.SetActive(false);
				raceState.statePause.pauseMenu.retryButton.gameObject.SetActive(false);
	
				Tutorial.CreateDummy(raceState.display.rankings.buttonMainMenu.transform).gameObject.SetActive(false);				
				Tutorial.CreateDummy(raceState.display.rankings.buttonRetry.transform).gameObject.SetActive(false);
	
				Destroy(raceState.carUser.GetComponent<VehicleFeedback>());
	
				// Subscribing here, inside the deferred block, means race end is only handled once
				// the UI has been set up.
				raceState.display.rankings.buttonNext.onTouch += OnRaceEnd;
			});
		}
		else
		{
			Destroy(gameObject);
		}
	}

	void OnRaceEnd(BoundingBoxButton _button)
	{
		TRN2Analytics.LogTutorialEvent(Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState.ToString());
		// The increment comes after the log, so analytics records the step being finished; the
		// save then persists the new step.
		Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState++;
		Blackboard.Instance.Save();
		MenuState2.jumpToMap = false;
	}
}
