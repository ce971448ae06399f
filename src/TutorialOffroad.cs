/*
 * Start removes this object as soon as it starts. The remaining methods describe an offroad
 * walkthrough: an intro pop-up highlights the career button, a second pop-up highlights the tier
 * node's offroad race button, and touching that button moves the highlight to Go.
 */
using UnityEngine;

public class TutorialOffroad : MonoBehaviour
{
	public GameObject tutorialPrefab;

	Tutorial tutorial;

	public MenuState2 menuState2;

	FSM menuState2FSM;

	public Camera camera2D;

	public MenuBottomBar menuBottomBar;

	public Camera camera3D;

	public GameObject careerButton;

	public BoundingBoxButton goButton;

	public MenuCameraController menuCameraController;

	TierNode tierNode;

	/// <summary>
	/// Reparents the menu camera controller under _parent, resets its local rotation, places it 300
	/// units along the parent's forward axis and moves it to the named layer.
	/// </summary>
	void SetMenuCamera (Transform _parent, string _layer)
	{
		menuCameraController.transform.parent=_parent;
		menuCameraController.transform.localRotation=Quaternion.identity;
		menuCameraController.transform.localPosition=Vector3.forward*300f;
		menuCameraController.gameObject.layer=LayerMask.NameToLayer (_layer);
	}

	void Start ()
	{
		Destroy(gameObject);
	}

	void Begin ()
	{
		tutorial.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_OFFROAD_INTRO", () => {

			tutorial.SetTarget(camera2D, menuBottomBar, careerButton);
			Tutorial.Disable(menuBottomBar, careerButton);
			menuBottomBar.onOptionClicked+=OnCareerButtonClicked;

		});
	}

	void OnCareerButtonClicked(int _idx, Transform _option)
	{
		tutorial.SetTarget(null, null, null);

		tutorial.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_OFFROAD_READY", () => {

			// Targeting waits one frame. The whole tier node is disabled and only the offroad race
			// button is enabled again.
			TRN2Utils.DoOnNextFrame(this,()=>{
				tutorial.SetTarget(camera3D, tierNode.OffroadRace, tierNode.OffroadRace.gameObject);
				Tutorial.Disable(tierNode.transform);
				Tutorial.Enable(tierNode.OffroadRace.transform);
				tierNode.OffroadRace.onTouch+=OnOffroadRacesButtonClicked;
			});

		});
	}

	void OnOffroadRacesButtonClicked(BoundingBoxButton _button)
	{
		// This step only highlights and enables Go; no handler is attached to it here.
		tutorial.SetTarget(camera2D, goButton, goButton.gameObject);
		Tutorial.Enable(goButton.transform);
	}
}
