/*
 * Adds two debug-build-only buttons to the tutorial popup: one skips every tutorial after a
 * confirmation, and the other advances the main tutorial one step. Both save and then reload the
 * main menu.
 */
using UnityEngine;

public class TutorialPopUp : CharacterPopUpMenuOK
{
    public BoundingBoxButton nextTutotialButton;
    public BoundingBoxButton skipTutotialsButton;

    void Start()
    {
        // In other builds both buttons are hidden and their handlers are never attached.
        skipTutotialsButton.gameObject.SetActive(Debug.isDebugBuild);
        nextTutotialButton.gameObject.SetActive(Debug.isDebugBuild);

        if (Debug.isDebugBuild)
        {
            skipTutotialsButton.onTouch += OnSkipClicked;
            nextTutotialButton.onTouch += OnNextClicked;
        }
    }

    private void OnSkipClicked(BoundingBoxButton _button)
    {
        TRN2Utils.ShowOkCancelPopUp("SKIP_TUTORIALS_SURE", 
                                    () => 
                                    {
                                        // Skipping marks the main tutorial done and enables
                                        // multiplayer and daily races; the change is saved before
                                        // the scene reload.
                                        Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState = SaveGame.TutorialInfo.MaintutorialState.Done;
                                        Blackboard.Instance.saveGame.multiplayerEnabled = true;
                                        Blackboard.Instance.saveGame.dailyRacesEnabled = true;
	                                    Blackboard.Instance.Save();
	                                    SceneLoader.LoadScene("main_menu");
                                    },
                                    () => {});
    }

    private void OnNextClicked(BoundingBoxButton _button)
    {
        // Moves the main tutorial state to the next enum value and saves before reloading.
        Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState += 1;
        Blackboard.Instance.Save();
        SceneLoader.LoadScene("main_menu");
        MenuState2.jumpToMap = false;
    }
}
