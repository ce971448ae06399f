/*
 * Runs the controls tutorial as a state machine over one race, only when career settings apply and
 * the saved step is Controls. Update polls Status each frame to react to the race FSM, the chosen
 * control type and wheel touches. OnLapCompleted reacts to lap counts through the lap counter
 * event. While a pop-up is open the status is None, and the pop-up's dismiss callback sets the
 * next Status, so no step runs twice. Finish advances and saves the tutorial step, then loads the
 * main menu after the closing pop-up.
 */
using UnityEngine;

public class TutorialControls : MonoBehaviour 
{
	public GameObject tutorialPrefab;
	Tutorial tutorial;

	public RaceState raceState;
	FSM raceStateFSM;

	public GameObject tutorialFingerPrefab;
	TutorialFingerGuide tutorialFinger;

	Status status;

	System.Action<TutorialFingerGuide.Direction> onFingerChanged;

	void Start()
	{
		if(!Blackboard.Instance.raceConfig.careerSettings.ignoreCareerSettings &&
			Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState == SaveGame.TutorialInfo.MaintutorialState.Controls)
		{
			// The overlay is parented to this object, so it sits under it in the hierarchy and is
			// removed with it.
			tutorial = Instantiate(tutorialPrefab).GetComponent<Tutorial>();
			tutorial.transform.parent = transform;
			status = Status.Welcome;

			// Forces touch controls, so the later AwaitingControlChange step only passes once the
			// player has switched to the virtual wheel.
			Blackboard.Instance.saveGame.gameConfig.controlType = SaveGame.GameConfig.ControlType.TOUCH;

			// Runs one frame later. It hides the time, position and laps HUD panels, removes
			// vehicle feedback, and disables the pause-menu, top-bar and HUD buttons that the
			// tutorial opens up step by step.
			TRN2Utils.DoOnNextFrame(this, delegate
			{
				(raceState.display.hud.transform.FindChild("TimePivot_anchor")).gameObject.SetActive(false);
				(raceState.display.hud.transform.FindChild("positionPivot_anchor")).gameObject.SetActive(false);
				(raceState.display.hud.transform.FindChild("lapsPivot_anchor")).gameObject.SetActive(false);
				
				Destroy(raceState.carUser.GetComponent<VehicleFeedback>());
				
				tutorial.blocker.enabled = false;
				tutorial.tutorialUIControl.collider.enabled = false;
				
				Tutorial.Disable(raceState.statePause.pauseMenu.exitButton.transform);
				Tutorial.Disable(raceState.statePause.pauseMenu.retryButton.transform);
				Tutorial.Disable(raceState.statePause.pauseMenu.toggleControlButton.transform);
				Tutorial.Disable(raceState.statePause.pauseMenu.toggleWheelPosition.transform);
				Tutorial.Disable(raceState.statePause.pauseMenu.toggleWheelSize.transform);
				
				Tutorial.Disable(raceState.display.topBar.moneyButton.transform);
				Tutorial.Disable(raceState.display.topBar.money2Button.transform);
				
				Tutorial.Disable(raceState.display.hud.resetButton.transform);
				Tutorial.Disable(raceState.display.hud.pauseButton.transform);
			});
		}
		else
		{
			// Career settings ignored, or a different saved step: the component removes itself and
			// none of the tutorial runs.
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Tutorial steps in order. None means a pop-up is open and its dismiss callback will choose
	/// the next step. The lap steps are advanced by OnLapCompleted, not by Update.
	/// </summary>
	enum Status
	{
		None,
		Welcome,
		AwaitingCountdown,
		AwaitingFirstLap,
		AwaitingSecondLap,
		AwaitingPause,
		AwaitingControlChange,
		AwaitingResume,		
		AwaitingWheelClick,
		AwaitingFourthLap
	};

	void Update()
	{
		switch (status)
		{
			// Chains two pop-ups. Only after the second closes does it start the countdown and
			// move to AwaitingCountdown.
			case Status.Welcome:
				ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_CONTROLS_WELCOME", 
					delegate
					{
						ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_CONTROLS_BOSS", 
							delegate
							{	
								tutorial.SetTarget(null, null, null);
                                
                                // The FSM is fetched here, and the later Update steps that compare
                                // states depend on it being set first.
                                raceStateFSM = raceState.GetComponent<FSM>();
								raceStateFSM.ChangeState(raceState.stateCountdown);

								status = Status.AwaitingCountdown;
							}
						);
					}
				);
				// Set at once so the Welcome pop-up is not reopened on the next frame; the nested
				// callback sets the following status later.
				status = Status.None;
				break;
			case Status.AwaitingCountdown:
				// Leaving the countdown state means the race has started.
				if (raceStateFSM.GetCurrentState() != raceState.stateCountdown)
				{
					raceState.display.target.GetComponent<FingerFollow>().alwaysWork = true;
		
					status = Status.AwaitingFirstLap;
					// From here on, lap progress drives the tutorial through OnLapCompleted.
					raceState.lapCounter.onLapCompleted += OnLapCompleted;

					tutorialFinger = Instantiate(tutorialFingerPrefab).GetComponent<TutorialFingerGuide>();
					tutorialFinger.onFingerChanged += OnFingerChanged;

					tutorial.SetTarget(raceState.display.camera2D, tutorialFinger, tutorialFinger.gameObject);

					// Time is frozen while the finger pop-up is up; its dismiss callback restores
					// timeScale to 1.
					Time.timeScale = 0;
					
					TutorialFingerPopUp.ShowTutorialFingerPopUp(
						"MESSAGE_TUTORIAL_CONTROLS_THUMB_TO_MOVE",
						tutorialFinger,
						delegate
						{
							Time.timeScale = 1;
						}
					);
				}
				break;
			case Status.AwaitingPause:
				// Reached after the second-lap pop-up pointed at the HUD pause button.
				if (raceStateFSM.GetCurrentState() == raceState.statePause)
				{
					tutorial.SetTarget(
						raceState.statePause.pauseMenu.camera, 
						raceState.statePause.pauseMenu.toggleControlButton.GetComponent<BoundingBoxButton>(), 
						raceState.statePause.pauseMenu.toggleControlButton.gameObject
						);

					// Leaves only the control toggle usable, with the volume sliders, wheel
					// options and language button disabled.
					Tutorial.Enable(raceState.statePause.pauseMenu.toggleControlButton.transform);
					Tutorial.Disable(raceState.statePause.pauseMenu.fxVolumeSlider.transform.parent.parent);
					Tutorial.Disable(raceState.statePause.pauseMenu.musicVolumeSlider.transform.parent.parent);
					Tutorial.Disable(raceState.statePause.pauseMenu.toggleWheelSize.transform);
					Tutorial.Disable(raceState.statePause.pauseMenu.toggleWheelPosition.transform);
					Tutorial.Disable(raceState.statePause.pauseMenu.toggleLanguageButton.transform);

					status = Status.AwaitingControlChange;
				}
				break;
			case Status.AwaitingControlChange:
				// Passes only after the toggle sets the wheel, because Start forced TOUCH.
				if (Blackboard.Instance.saveGame.gameConfig.controlType == SaveGame.GameConfig.ControlType.VIRTUAL_WHELL)
				{
					status = Status.AwaitingResume;

					tutorial.SetTarget(
						raceState.statePause.pauseMenu.camera, 
						raceState.statePause.pauseMenu.resumeButton, 
						raceState.statePause.pauseMenu.resumeButton.gameObject
						);

					// The toggle is disabled so the player cannot switch back before resuming.
					Tutorial.Disable(raceState.statePause.pauseMenu.toggleControlButton.transform);
					Tutorial.Enable(raceState.statePause.pauseMenu.resumeButton.transform);
				}
				break;
			case Status.AwaitingResume:
				// Back in the race state means the player pressed resume.
				if (raceStateFSM.GetCurrentState() == raceState.stateRace)
				{
					status = Status.None;
					// Releases the car that was made kinematic after the second lap.
					raceState.display.target.rigidbody.isKinematic = false;

					ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_CONTROLS_USE_THUMBS",
						delegate
						{
							Display display = raceState.display;

							tutorial.SetTarget(display.camera2D, display.hud.wheel, display.hud.wheel.gameObject);

							status = Status.AwaitingWheelClick;						

							// Re-enables the pause menu as a whole, then disables exit, retry and
							// the control toggle again, and opens up the reset button.
							Tutorial.Enable(raceState.statePause.pauseMenu.transform);
							Tutorial.Disable(raceState.statePause.pauseMenu.exitButton.transform);
							Tutorial.Disable(raceState.statePause.pauseMenu.retryButton.transform);
							Tutorial.Disable(raceState.statePause.pauseMenu.toggleControlButton.transform);						
							Tutorial.Enable(raceState.display.hud.resetButton.transform);
						}
					);
				}
				break;
			case Status.AwaitingWheelClick:
				// Any touch on the wheel counts. After that the highlight is cleared and the
				// tutorial waits for lap four.
				if(raceState.display.hud.wheel.touchesIds.Count > 0)
				{
					tutorial.SetTarget(null, null, null);
					status = Status.AwaitingFourthLap;					
				}
				break;
		}
	}

	/// <summary>
	/// Freezes time and shows a left or right thumb-swap pop-up for the finger guide. This handler
	/// is unsubscribed when the first-lap pop-up is dismissed.
	/// </summary>
	public void OnFingerChanged(TutorialFingerGuide.Direction _direction)
	{
		Time.timeScale = 0;

		string message;

		if (_direction == TutorialFingerGuide.Direction.Left)
		{
			message = "MESSAGE_TUTORIAL_CONTROLS_THUMB_SWAP_LEFT";
		}
		else
		{
			message = "MESSAGE_TUTORIAL_CONTROLS_THUMB_SWAP_RIGHT";
		}

		TutorialFingerPopUp.ShowTutorialFingerPopUp(
			message,
			tutorialFinger,
			delegate
			{
				Time.timeScale = 1;
			}
		);
	}

	/// <summary>
	/// Compares the exact lap count to 1, 2 or 4 for the matching status. Laps in any other status,
	/// including None while a pop-up is open, are ignored.
	/// </summary>
	public void OnLapCompleted(LapCounter.TargetData _targetData, int _nLaps)
	{
		switch (status)
		{
			case Status.AwaitingFirstLap:
				if (_nLaps == 1)
				{
					// The car is held kinematic during the pop-up and released when it is
					// dismissed.
					raceState.display.target.rigidbody.isKinematic = true;

					ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_CONTROLS_LAP_ON_YOUR_OWN", 
						delegate
						{
							raceState.display.target.rigidbody.isKinematic = false;
							tutorialFinger.onFingerChanged -= OnFingerChanged;
							status = Status.AwaitingSecondLap;
						}
					);
					status = Status.None;
				}
				break;
			case Status.AwaitingSecondLap:
				if (_nLaps == 2)
				{
					// Removes the finger guide; its direction handler was already removed after
					// lap one.
					Destroy(tutorialFinger.gameObject);

					// The car stays frozen until the pause, toggle and resume steps finish; it is
					// released in AwaitingResume.
					raceState.display.target.rigidbody.isKinematic = true;
					tutorial.SetTarget(null, null, null);

					ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_CONTROLS_CHANGE_CONTROLS",
						delegate
						{
							Tutorial.Enable(raceState.display.hud.pauseButton.transform);
							Tutorial.Disable(raceState.display.hud.resetButton.transform);
							Tutorial.Disable(raceState.statePause.pauseMenu.resumeButton.transform);

							tutorial.SetTarget(raceState.display.camera2D, raceState.display.hud.pauseButton, raceState.display.hud.pauseButton.gameObject);
							status = Status.AwaitingPause;
						}
					);
					status = Status.None;
				}
				break;
			case Status.AwaitingFourthLap:
				if (_nLaps == 4)
				{
					raceState.display.target.rigidbody.isKinematic = true;

					// Either choice sets controlType and then calls Finish, so the saved control
					// type is whichever option the player picked.
					CharacterPopUp.ShowCharacterPopUpControlsChoose(
						CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_CONTROLS_CHOOSE",
						"MESSAGE_TUTORIAL_CONTROLS_OPTION_WHEEL", "MESSAGE_TUTORIAL_CONTROLS_OPTION_TOUCH",
						delegate { Blackboard.Instance.saveGame.gameConfig.controlType = SaveGame.GameConfig.ControlType.VIRTUAL_WHELL; Finish(); },
						delegate { Blackboard.Instance.saveGame.gameConfig.controlType = SaveGame.GameConfig.ControlType.TOUCH; Finish(); },
						10
					);
				}
				break;
		}
	}

	/// <summary>
	/// Advances _disp along the circuit from the target's current segment position and returns the
	/// point reached, at the target's height. Example: currentIdx 3, percent 0.5, segment 3 length
	/// 10, _disp 12 gives travelled 17. That exceeds 10, so travelled becomes 7 and idx 4. If
	/// segment 4 has length 20 the loop stops, and the result lies 0.35 of the way from point 4 to
	/// point 5.
	/// </summary>
	public static Vector3 SuggestedFingerPos(LapCounter.TargetData _targetData, float _disp, Circuit _circuit)
	{
		int idx = _targetData.currentIdx;
		float travelled = _disp + _circuit.GetLength(idx) * _targetData.percent;
		
		for(;travelled > _circuit.GetLength(idx); travelled -= _circuit.GetLength(idx),idx++);
		
		Vector3 ret = Vector3.Lerp(_circuit.GetPoint(idx), _circuit.GetPoint(idx+1), travelled / _circuit.GetLength(idx));
		ret.y = _targetData.target.position.y;
		return ret;
	}

	/// <summary>
	/// The step is logged before the increment, so analytics gets the step being completed. It is
	/// saved before the closing pop-up, so it is stored before the main menu loads.
	/// </summary>
	public void Finish()
	{
		TRN2Analytics.LogTutorialEvent(Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState.ToString());
		Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState++;
		Blackboard.Instance.Save();
		ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "MESSAGE_TUTORIAL_CONTROLS_END", 
			delegate
			{
				SceneLoader.LoadScene("main_menu", false, null);
			}
		);
	}

	/// <summary>
	/// When the app returns from the background, the race is resumed one frame later through the
	/// pause state's resume handler.
	/// </summary>
	public void OnApplicationPause(bool _pauseStatus)
	{
		if(!_pauseStatus)
		{
			TRN2Utils.DoOnNextFrame(this, delegate
			{
				raceState.statePause.OnResumeClicked(null);
			});
		}
	}
	
	/// <summary>
	/// Clears the highlight target before each pop-up, so nothing stays highlighted while the
	/// pop-up is open.
	/// </summary>
	void ShowCharacterPopUp(CharacterPopUp.Character _character, string _text, TRN2PopUp.OnPopUpDismissed _onPopUpDismissed)
	{
		tutorial.SetTarget(null, null, null);
		
		CharacterPopUp.ShowCharacterPopUp(
			_character, 
			_text,
			_onPopUpDismissed,
			10
			);
	}
}
