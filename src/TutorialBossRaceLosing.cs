/*
 * Destroys its own object on start; its race-end handler logs the current tutorial step, then
 * advances and saves it.
 */
using UnityEngine;

public class TutorialBossRaceLosing : MonoBehaviour
{
	public RaceState raceState;

	void Start()
	{
		Destroy(gameObject);
	}

	void OnRaceEnd(BoundingBoxButton _button)
	{
		TRN2Analytics.LogTutorialEvent(Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState.ToString());
		Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState++;
		Blackboard.Instance.Save();
		MenuState2.jumpToMap = false;
	}
}
