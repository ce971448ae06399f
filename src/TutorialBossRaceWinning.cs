/*
 * Destroys its own object on start. Otherwise it waits for the rankings retry button to show, then
 * shows one mechanic pop-up; dismissing it hides the Next button behind a dummy and refills one
 * gas unit, and race end advances the tutorial step.
 */
using UnityEngine;

public class TutorialBossRaceWinning : MonoBehaviour
{
	public RaceState raceState;

	GameObject buttonRetry;

	void Start()
	{
		Destroy(gameObject);
	}

	/// <summary>
	/// Keeps the pop-up to at most once per instance, even though the retry button stays active
	/// across frames.
	/// </summary>
	bool popupShown;
	void Update()
	{
		if (raceState.display.rankings.buttonRetry.gameObject.activeSelf && !popupShown)
		{
			popupShown = true;
			CharacterPopUp.ShowCharacterTutorialPopUp(
				CharacterPopUp.Character.Mechanic,
				"MESSAGE_TUTORIAL_SHOP_RACE_LOST",
				delegate
				{
					Tutorial.CreateDummy(raceState.display.rankings.buttonNext.transform).gameObject.SetActive(false);

					Blackboard.Instance.gasMeter.FillOneUnit();
				}
				,0
			);
		}
	}

	void OnRaceEnd(BoundingBoxButton _button)
	{
		TRN2Analytics.LogTutorialEvent(Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState.ToString());
		Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState++;
		Blackboard.Instance.Save();
		MenuState2.jumpToMap = false;
	}
}
