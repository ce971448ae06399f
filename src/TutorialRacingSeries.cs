/*
 * Runs when the main tutorial state is RacingSeries. It creates a Tutorial overlay under this
 * object and points the menu camera at the overlay's camera on the "Tutorial" layer. On the next
 * frame it disables the top-bar buttons and hides every tier node child except the F1 races
 * button. It then guides the player through an intro pop-up, the career button, a second pop-up,
 * the F1 races button and finally Go. Any other state destroys the object.
 */
using UnityEngine;

public class TutorialRacingSeries : MonoBehaviour
{
	public GameObject tutorialPrefab;

	Tutorial tutorial;

	public MenuState2 menuState2;

	FSM menuState2FSM;

	public Camera camera2D;

	public MenuBottomBar menuBottomBar;
	public Camera camera3D;

	public GameObject careerButton;

	public Transform tierNode;
	public BoundingBoxButton f1RacesButton;
	public BoundingBoxButton goButton;

	public MenuCameraController menuCameraController;

	/// <summary>
	/// Reparents the menu camera controller under _parent, resets its rotation, places it 300 units
	/// forward and switches it to the named layer.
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
		if(Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState==SaveGame.TutorialInfo.MaintutorialState.RacingSeries)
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

			TRN2Utils.DoOnNextFrame(this,()=>{
				foreach(BoundingBoxButton b in menuState2.barTop.GetComponentsInChildren<BoundingBoxButton>(true))
				{
					Tutorial.Disable(b.transform);
				}
				// Iterating a Transform visits its direct children. Only the child that is the F1
				// races button stays active; with three children, for example, two are hidden.
				foreach(Transform t in tierNode)
				{
					t.gameObject.SetActive(t==f1RacesButton.transform);
				}
			});

			Begin ();
		}
		else
		{
			Destroy(gameObject);
		}
	}


	void Begin ()
	{
		tutorial.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_LADDER_REAL_EVENT", () => {
			tutorial.SetTarget(camera2D, menuBottomBar, careerButton);
			Tutorial.Disable(menuBottomBar, careerButton);
			// The index and option passed by the bar are not checked, so a click on any bar option
			// advances to the next step.
			menuBottomBar.onOptionClicked+=OnCareerButtonClicked;
		});
	}

	void OnCareerButtonClicked(int _idx, Transform _option)
	{
		tutorial.SetTarget(null, null, null);

		tutorial.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_LADDER_TRY_F1", () => {
			// Targeting runs a frame later and uses the 3D camera, because the F1 button sits on
			// the tier node rather than in the 2D bar.
			TRN2Utils.DoOnNextFrame(this,()=>{
				tutorial.SetTarget(camera3D, f1RacesButton, f1RacesButton.gameObject);
				Tutorial.Enable(f1RacesButton.transform);
				f1RacesButton.onTouch+=OnF1RacesButtonClicked;
			});

		});
	}

	void OnF1RacesButtonClicked(BoundingBoxButton _button)
	{
		tutorial.SetTarget(camera2D, goButton, goButton.gameObject);
		// No handler is attached to Go here, so the flow ends at this highlight.
		Tutorial.Enable(goButton.transform);
	}
}
