/*
 * Keeps itself only when the main tutorial is done, daily races or multiplayer is still locked,
 * and the gas meter is empty. One frame later it hides the pause retry button and covers the
 * rankings retry button with a hidden dummy. Update shows both again once gas is above zero.
 */
using UnityEngine;

public class TutorialDailiesAndMultiplayer : MonoBehaviour
{
	public RaceState raceState;

	Transform rankingRestartPivot;

	void Start()
	{
		if(Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState == SaveGame.TutorialInfo.MaintutorialState.Done)
		{
			if(!Blackboard.Instance.saveGame.dailyRacesEnabled || !Blackboard.Instance.saveGame.multiplayerEnabled)
			{
				if(Blackboard.Instance.gasMeter.GetNumUnits() == 0)
				{
					TRN2Utils.DoOnNextFrame(this, delegate
					{
						raceState.statePause.pauseMenu.retryButton.gameObject.SetActive(false);
						rankingRestartPivot = Tutorial.CreateDummy(raceState.display.rankings.buttonRetry.transform);
						rankingRestartPivot.gameObject.SetActive(false);
					});
					return;
				}
			}
		}

		Destroy(gameObject);
	}

	void Update()
	{
		if(Blackboard.Instance.gasMeter.GetNumUnits() > 0)
		{
			raceState.statePause.pauseMenu.retryButton.gameObject.SetActive(true);
			rankingRestartPivot.gameObject.SetActive(true);
		}
	}
}
