/*
 * Start destroys this object at once. Begin and its handlers chain a boss walkthrough through
 * popup callbacks. The steps are: the career button; a popup during which the three tier bosses
 * are hidden; a TierIntro whose finish callback leads to the F1 boss button; and finally the go
 * button. Each step subscribes the next handler, so the steps follow in this order.
 */
using UnityEngine;

public class TutorialBosses : MonoBehaviour 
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
	public BoundingBoxButton f1RacesButton;
	public BoundingBoxButton f1BossButton;
	public BoundingBoxButton goButton;
	
	public MenuCameraController menuCameraController;

	void Start()
	{
		GameObject.Destroy(this.gameObject);
		return;
	}

	void Begin()
	{
		tutorial.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_BOSSES_LETS_GO_TO_MAP", delegate()
			{
				tutorial.SetTarget(camera2D, this.menuBottomBar, careerButton);
				Tutorial.Disable(menuBottomBar, careerButton);

				this.menuBottomBar.onOptionClicked += OnCareerButtonClicked;

			});
	}

	void OnCareerButtonClicked(int _idx, Transform _option)
	{
		tutorial.SetTarget(null, null, null);

		// The bosses are hidden through DoOnNextFrame and shown again when the READY popup is
		// dismissed.
		TRN2Utils.DoOnNextFrame(this, delegate(){
			this.tierNode.F1Boss.gameObject.SetActive(false);
			this.tierNode.OffroadBoss.gameObject.SetActive(false);
			this.tierNode.BoatBoss.gameObject.SetActive(false);
		});

		tutorial.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_BOSSES_READY", delegate()
			{
				this.tierNode.F1Boss.gameObject.SetActive(true);
				this.tierNode.OffroadBoss.gameObject.SetActive(true);
				this.tierNode.BoatBoss.gameObject.SetActive(true);

				// A fresh GameObject hosts the intro, and OnBossIntroFinished is passed as its
				// finish callback.
				TierIntro tierIntro = new GameObject("TierIntro").AddComponent<TierIntro>();
				tierIntro.Begin(menuState2, 0, true, OnBossIntroFinished);
			});
	}

	void OnBossIntroFinished()
	{
		tutorial.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_BOSSES_TRY_BOSS", delegate()
			{
				TRN2Utils.DoOnNextFrame(this, delegate(){ 
					tutorial.SetTarget(camera3D, this.f1BossButton, this.f1BossButton.gameObject);
					Tutorial.Disable(this.tierNode.transform);
					Tutorial.Enable(this.tierNode.F1Boss.transform);

					this.f1BossButton.onTouch += OnF1RacesButtonClicked;
				});
				
			});
	}

	void OnF1RacesButtonClicked(BoundingBoxButton _button)
	{
		tutorial.SetTarget(camera2D, goButton, goButton.gameObject);
		// Dims the boss button again before lighting the go button.
		Tutorial.Disable(tierNode.F1Boss.transform);
		Tutorial.Enable(goButton.transform);

		this.goButton.onTouch += OnGoButtonClicked;
	}

	void OnGoButtonClicked(BoundingBoxButton _button)
	{
		// Sets both handicap offsets of the shared race config to 10 when the go button is touched
		// in this flow.
		Blackboard.Instance.raceConfig.handicapSettings.handicapOffset = 10f;
        Blackboard.Instance.raceConfig.handicapSettings.hardPathOffset = 10f;
	}
}
