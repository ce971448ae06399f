/*
 * Runs the closing step of the main tutorial only while the saved state is End: two mechanic
 * pop-ups play in sequence, then a reward offer loops between a video prompt and a confirmation
 * question. Once a rewarded video completes, 20 money2 is granted and Finish reports the
 * achievement, logs the step, advances the state and saves.
 */
using UnityEngine;

public class TutorialEnd : MonoBehaviour
{
	void Start ()
	{
		if (Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState == SaveGame.TutorialInfo.MaintutorialState.End)
		{
			CharacterPopUp.ShowCharacterTutorialPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_END_0", delegate {
				CharacterPopUp.ShowCharacterTutorialPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_END_1", delegate {
					SpecialReward();
				}, 10);
			}, 10);
		}
		else
		{
			// Any other tutorial state means this step does not apply, so the object removes
			// itself at once.
			Destroy(gameObject);
		}
	}

	void SpecialReward(){
		// OK starts a rewarded video behind a loading pop-up. Cancel opens Question, whose NO
		// option calls SpecialReward again, so the offer is shown again.
		CharacterPopUp.ShowCharacterPopUpOKCancel(CharacterPopUp.Character.Mechanic, "SPECIAL_REWARD", "WATCH VIDEO","DISCARD", delegate {
			AnalyticsManager.LogEvent("VideoClicked:UniqueOffer");
			var loading=TRN2Utils.ShowLoadingPopUp("Loading...");
			FyberManager.Instance.LoadVideoReward(()=>{
				loading.Dismiss(()=>{});
				AnalyticsManager.LogEvent("VideoCompleted:UniqueOffer");
				OnVideoWatched();
			},
			()=>{
				// A canceled or failed video load brings the reward offer back instead of ending
				// the step.
				OnVideoCanceled();
				loading.Dismiss(()=>{});
			});
		}, Question,
		10, true
		);
	}

	void Question(){
		CharacterPopUp.ShowCharacterPopUpOKCancel(CharacterPopUp.Character.Mechanic, "SPECIAL_Q", "YES", "NO", delegate {

		},SpecialReward, 10, false);
	}

	void OnVideoWatched(){
		Blackboard.Instance.saveGame.money2+=20;
		Finish();
	}

	void OnVideoCanceled(){
		SpecialReward();
	}

	void Finish ()
	{
		AchievementsManager.ReportProgress("New Kid on the Block", 100,()=> {},(e)=>{});
		// The step name is logged before the increment, so the log records the state that just
		// ended.
		TRN2Analytics.LogTutorialEvent(Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState.ToString());
		// Incrementing moves the enum to its next declared value, so after Save the End check in
		// Start fails on later launches.
		++Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState;
		Blackboard.Instance.Save ();
		Destroy (gameObject);
	}
}
