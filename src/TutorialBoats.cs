/*
 * Start destroys this object at once. Begin, when called, shows a mechanic popup; on dismissal it
 * points the tutorial at the bottom bar's career button and listens for its option click. That
 * click clears the target and shows a second popup. When that popup is dismissed, the tutorial
 * targets the tier node's boat race button in 3D and dims the rest of the node. Touching that
 * button moves the highlight to the go button.
 */
using UnityEngine;

public class TutorialBoats : MonoBehaviour 
{
	public GameObject tutorialPrefab;
	private Tutorial tutorial;

	public MenuState2 menuState2;
	private FSM menuState2FSM;

	public Camera camera2D;
	public MenuBottomBar menuBottomBar;
	public Camera camera3D;
	public GameObject careerButton;
	public BoundingBoxButton goButton;
	public MenuCameraController menuCameraController;

	private TierNode tierNode;

	/// <summary>
	/// Uses the same placement as Tutorial.SetMenuCamera: 300 units forward under _parent, on the
	/// named layer.
	/// </summary>
	private void SetMenuCamera(Transform _parent, string _layer)
	{
		menuCameraController.transform.parent = _parent;
		menuCameraController.transform.localRotation = Quaternion.identity;
		menuCameraController.transform.localPosition = Vector3.forward * 300f;
		menuCameraController.gameObject.layer = LayerMask.NameToLayer(_layer);
	}

	void Start()
	{
		GameObject.Destroy(this.gameObject);
		return;
	}

	void Begin()
	{		
		tutorial.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_BOATS_WELL_DONE", delegate()
			{
				tutorial.SetTarget(camera2D, this.menuBottomBar, careerButton);
				Tutorial.Disable(menuBottomBar, careerButton);

				this.menuBottomBar.onOptionClicked += OnCareerButtonClicked;
			});
	}

	void OnCareerButtonClicked(int _idx, Transform _option)
	{
		tutorial.SetTarget(null, null, null);
		tutorial.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_BOATS_BOAT_RACES", delegate()
			{
				TRN2Utils.DoOnNextFrame(this, delegate(){ 
					tutorial.SetTarget(camera3D, this.tierNode.BoatRace, this.tierNode.BoatRace.gameObject);
					Tutorial.Disable(this.tierNode.transform);
					Tutorial.Enable(this.tierNode.BoatRace.transform);
                    this.tierNode.BoatRace.onTouch += OnBoatRacesButtonClicked;
				});
			});
	}

	void OnBoatRacesButtonClicked(BoundingBoxButton _button)
	{
		tutorial.SetTarget(camera2D, goButton, goButton.gameObject);
		Tutorial.Enable(goButton.transform);
	}	
}
