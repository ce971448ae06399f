/*
 * Runs one race scene. On Start it activates the circuit chosen in the shared race configuration,
 * places the goal, and spawns the CPU cars, any ghost replays and the user's car on the grid. It
 * then hands control to a state machine whose nested states (countdown, race, pause, car reset,
 * race end, debug menu) each hold a back reference to this component, set by their Init.
 * LapCounter callbacks route finishes and off-track events back here, where rewards, progression,
 * ghost files and asynchronous match uploads are settled. Most inputs and results are read from or
 * written to Blackboard.Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;




/// <summary>
/// Scene component that owns the race: it creates the cars, holds the state objects and reacts to
/// LapCounter events. Start must have run before any state is entered.
/// </summary>
public class RaceState : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so other components can reach it from their own Start; if several exist,
    /// the last one to wake wins.
    /// </summary>
    static	public	RaceState	instance;

	public	GameObject		countdownPrefab;
    public	GameObject		pauseMenuPrefab;
	public	GameObject		DisplayPrefab;
    public  GameObject      goalPrefab;
    /// <summary>
    /// Selects the vehicle family passed to every car factory call, the AI lookahead in
    /// SetIACircuit, the spec type in CreateDailyRacesCar, and, cast to int, the per-category index
    /// into the career tier tables.
    /// </summary>
    public	Blackboard.ScenarioType	scenarioType;
	/// <summary>
	/// Indexed by raceConfig.circuitIdx; only the matching entry is activated. If no entry matches,
	/// circuit stays null and Start creates no cars at all.
	/// </summary>
	public	CircuitConf[]	circuits;
	public	AudioClip		music;

	/// <summary>
	/// Filled in Start, or set to an empty array when there is no circuit. ResetRace, both
	/// SetRaceHandicap overloads, CreateDailyRacesCar and StateCountdown.Exit iterate it, so it
	/// must be assigned before any of them run.
	/// </summary>
	GameObject[]	carsCPU;
	[HideInInspector]
	public GameObject	carUser;
	/// <summary>
	/// Pool of display names that getCPUName walks in rotation for CPU cars configured without a
	/// name.
	/// </summary>
	public List<string>	cpuNames;
	
	/// <summary>
	/// Added in Start; OnApplicationPause can fire before that, which is why it checks for null.
	/// </summary>
	FSM					fsm;
	/// <summary>
	/// The state objects are serialized fields, so inspector values such as the debug menu prefab
	/// come from the scene; each needs its Init call before the FSM enters it.
	/// </summary>
	public	StateCountdown	stateCountdown;
	public	StateRace		stateRace;
	public	StatePause		statePause;
	public	StateRaceEnd	stateRaceEnd;
	public	StateResetCar	stateResetCar;
	public	StateDebugMenu	stateDebugMenu;

	Circuit	circuit;
	[HideInInspector]
	public Display	display;
	/// <summary>
	/// Single race clock in seconds, advanced with Time.deltaTime by StateRace and StateRaceEnd and
	/// zeroed by ResetRace. Every car that finishes is ranked with this shared value at the moment
	/// its final lap completes.
	/// </summary>
	float	raceTime;
	[HideInInspector]
	public	LapCounter	lapCounter;

	/// <summary>
	/// Written every race frame with the user's circuit percent from LapCounter; it stays at its
	/// last value when there is no user car.
	/// </summary>
	public static	float		racePercent;
	public	int					lastReward;

    /// <summary>
    /// Ghosts in creation order. In WatchingResults, index 0 and 1 come from ghost0 and ghost1, and
    /// FinishAssynchMatch indexes them by player number; in the other modes index 0 is the only
    /// ghost.
    /// </summary>
    List<GhostPlayer>   carsGhost = new List<GhostPlayer>();
	/// <summary>
	/// -1 means getCPUName has not yet chosen its random starting name.
	/// </summary>
	int					currentName = -1;

    void Awake()
    {
        // Awake runs before any Start, so the instance is set before other components look it up.
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // At the lowest quality level every Water component gets a cheaper shader on its renderer
        // and is then removed.
        if (QualitySettings.GetQualityLevel() == 0)
        {
            Water[] waters = (Water[])FindObjectsOfType(typeof(Water));
            foreach (Water water in waters)
            {
                MeshRenderer waterRender = water.GetComponent<MeshRenderer>();
                waterRender.material.shader = Shader.Find("TRN2/SimpleWater");

                // Destroying the component leaves the GameObject and its MeshRenderer in place, so
                // the water surface is still drawn with the replacement shader.
                Destroy(water);
            }
        }
        

        // Tweens move to time-scale-independent updates, so they keep animating while StatePause
        // sets Time.timeScale to 0.
        Go.defaultUpdateType = GoUpdateType.TimeScaleIndependentUpdate;

        // Every object already in the scene with a Vehicle component is destroyed, so only the
        // cars spawned below take part in the race.
        foreach (UnityEngine.Object go in FindObjectsOfType(typeof(GameObject)))
        {
			GameObject g = (GameObject)go;

			if (g.GetComponent<Vehicle>() != null)
			{
				Destroy(g);
			}
        }

		// Activates only the configured circuit, hides the rest, and builds the Circuit used for
		// the grid and lap counting from the active one.
		for (int i = 0 ; i < circuits.Length ; i++)
		{
			if (i == Blackboard.Instance.raceConfig.circuitIdx)
			{
				circuits[i].gameObject.SetActive(true);
				circuit = new Circuit();
				circuit.Set(circuits[i].circuit);
			}
			else
			{
				circuits[i].gameObject.SetActive(false);
			}
		}
        
        if (circuit != null)
        {
            // The goal sits on circuit point 0, with its forward axis pointing from point 1 toward
            // point 0.
            GameObject goalObject = Instantiate(goalPrefab, circuit.GetPoint(0), Quaternion.LookRotation(circuit.GetPoint(0) - circuit.GetPoint(1))) as GameObject;

            Ray ray = new Ray(goalObject.transform.position, Vector3.down);
            RaycastHit raycast;
            // A downward ray from the goal; on a hit, the goal moves to one unit below the hit
            // point (a hit at 3 units moves it 4 units down). With no hit it stays where it was.
            if (Physics.Raycast(ray, out raycast))
            {
                goalObject.transform.position = ray.GetPoint(raycast.distance + 1.0f);
            }
        }

		// LapCounter is created and wired before any car is spawned, because every car, ghost and
		// the user registers as a target on it.
		lapCounter = gameObject.AddComponent<LapCounter>();
		lapCounter.circuit = circuit;
		lapCounter.onLapCompleted += OnLapCompleted;
		lapCounter.onTargetOutOfCircuit += OnTargetOutOfCircuit;

	    // A RaceCamera already in the scene is removed; the Display found or created next supplies
	    // the camera the race uses.
	    RaceCamera aRacecamera = (RaceCamera)GameObject.FindObjectOfType(typeof(RaceCamera));
	    if (aRacecamera != null)
	    {
	        Destroy(aRacecamera.gameObject);
	    }

        display = (Display)GameObject.FindObjectOfType(typeof(Display));
        if (display == null)
        {
            display = ((GameObject)Instantiate(DisplayPrefab)).GetComponent<Display>();
        }

		// The states are initialised only after display exists, since StateRaceEnd.Init touches
		// display.rankings, and StatePause.Init must run before the VsAsynch branch reads
		// pauseMenu.retryButton.
		fsm = gameObject.AddComponent<FSM>();

		// State intialization
        stateCountdown.Init(this);
		stateRace.Init(this);
		statePause.Init(this);
		stateRaceEnd.Init(this);
		stateResetCar.Init(this);
		stateDebugMenu.Init(this);

        // Create players
        int playerIdx = 0;
        if(circuit != null)
        {
	        // One CPU car per configured entry, each built, named, given AI, placed on grid slot
	        // i, registered for lap counting and tuned.
	        carsCPU = new GameObject[Blackboard.Instance.raceConfig.CPUCars.Length];
	        for (int i = 0 ; i < carsCPU.Length ; i++) 
			{
	            if(Blackboard.Instance.raceConfig.CPUCars[i].carConfig == null) {
		            // With no car config, the car is built from two random values in 0 to 3
		            // (integer Random.Range excludes its maximum) and 0.
		            carsCPU[i]	= TRN2Utils.CreateCar(scenarioType, UnityEngine.Random.Range(0, 4), UnityEngine.Random.Range(0, 4), 0);
		        } else {
		            carsCPU[i]	= TRN2Utils.CreateCar(scenarioType, Blackboard.Instance.raceConfig.CPUCars[i].carConfig, true);
		        }
				// A null or empty configured name falls back to the next name from the cpuNames
				// rotation.
				if(Blackboard.Instance.raceConfig.CPUCars[i].name == null || Blackboard.Instance.raceConfig.CPUCars[i].name == string.Empty)
				{
					carsCPU[i].name	= getCPUName();
				}
				else
				{
					carsCPU[i].name	= Blackboard.Instance.raceConfig.CPUCars[i].name;
				}
				CarIA	ia	= carsCPU[i].AddComponent<CarIA>();
				SetIACircuit(ia);

				// CPU cars take grid slots 0 to n-1, in array order.
				SetTransformOnGoalPos(carsCPU[i].transform, i);

				lapCounter.AddTarget(carsCPU[i].transform);

				// Setup Handling
				IVehicle	iVehicle	= carsCPU[i].GetComponent<IVehicle>();
				// Every CPU car gets the same speed, acceleration and stiffness from cpuSettings.
				TRN2Utils.SetupCar(iVehicle, scenarioType, Blackboard.Instance.raceConfig.cpuSettings.speed,
				                                             Blackboard.Instance.raceConfig.cpuSettings.accel,
				                                             Blackboard.Instance.raceConfig.cpuSettings.stiffness);
			}
        }
        else
        {
            carsCPU	= new GameObject[0];
	    }
	            
	    // Career and TimeTrial put the user on the slot after the last CPU car: with 5 CPU cars
	    // they use slots 0 to 4 and the user slot 5. Other modes keep slot 0 unless VsAsynch
	    // changes it.
	    if(Blackboard.Instance.raceConfig.gameMode == Blackboard.GameMode.Career)
	    {
	        playerIdx	= carsCPU.Length;
	    }
	    
		if (Blackboard.Instance.raceConfig.gameMode == Blackboard.GameMode.TimeTrial)
		{
	        playerIdx	= carsCPU.Length;

			// Try load ghost
			if (GhostPlayer.Exists(TRN2Utils.GetGhostPath()))
			{
				// A saved ghost is loaded only when its file exists, and its recorded time enters
				// the rankings right away, because OnLapCompleted never ranks ghosts.
				GameObject	ghostCar = CreateGhostPlayer(GhostData.Load(TRN2Utils.GetGhostPath()));
				if (ghostCar != null)
					display.rankings.raceResults.AddRank(ghostCar.name, ghostCar.GetComponent<GhostPlayer>().info.raceTime);
			}

		}
			
		if (Blackboard.Instance.raceConfig.gameMode == Blackboard.GameMode.VsAsynch)
		{
			Match			match		= Blackboard.Instance.assynchMatchInfo.match;
			playerIdx		= TRN2Utils.GetAssynchPlayerIdx();
			string				message	= string.Empty;

			// Retry is hidden from the pause menu in asynchronous matches.
			statePause.pauseMenu.retryButton.gameObject.SetActive(false);

			switch (Blackboard.Instance.assynchMatchInfo.match.RaceState)
			{
				case Match.MatchState.WatchingResults:
					GameObject[]		ghosts = new GameObject[2];
					// -1 marks a watch-only race: no user car is created below and the FSM goes
					// straight to the countdown.
					playerIdx = -1;
					ghosts[0] = CreateGhostPlayer(GhostData.LoadFromBase64String(match.solvedRace.ghost0URL));
					ghosts[1] = CreateGhostPlayer(GhostData.LoadFromBase64String(match.solvedRace.ghost1URL));
					if (ghosts[0] != null && ghosts[1] != null)
					{
						for (int p = 0 ; p < 2 ; p++)
						{
							// The loop variable is copied so that each callback captures its own
							// player number instead of the shared p.
							int playerNum = p;
							// The name lookup calls back whenever it resolves, so ghost names,
							// markers and ranking rows may appear after the race has started.
							match.GetPlayer(playerNum).user.GetUserName(
								true,
								(userName) => { 
									ghosts[playerNum].name = userName;
									// The marker is white for the local player's ghost and gray
									// for the opponent's.
									display.ghostMarkers[playerNum] = display.CreateCarMarker(ghosts[playerNum].transform, userName, ((TRN2Utils.GetAssynchPlayerIdx() != playerNum) ? Color.gray : Color.white));
									display.rankings.raceResults.AddRank(ghosts[playerNum].name, ghosts[playerNum].GetComponent<GhostPlayer>().info.raceTime);
								});
						}

						// Change camera on next frame because ghosts havent been destroyef
						TRN2Utils.DoOnNextFrame(this, delegate()
						{
							// Deferred by one frame; after that the camera follows the opponent's
							// ghost.
							display.SetTarget(ghosts[TRN2Utils.GetAssynchOpponentIdx()].transform);
						});
					}

					message	= LocalizationManager.getInstance().GetText("ASSYNCH_WATCHING_RESULT");
					display.ShowAssynchMultiplayerMessage(message);
					break;
					
				case Match.MatchState.RaceAgainstOpponent:
					// Only the opponent's recorded ghost is loaded; the user races it live.
					GameObject	ghost = CreateGhostPlayer(GhostData.LoadFromBase64String(match.solvedRace.GetGhost(TRN2Utils.GetAssynchOpponentIdx())));
					if (ghost != null)
					{
					    match.GetPlayer(TRN2Utils.GetAssynchOpponentIdx()).user.GetUserName(delegate(string userName) { 
                                    ghost.name = userName;
                                    display.CreateCarMarker(ghost.transform, userName, Color.gray);
									display.rankings.raceResults.AddRank(ghost.name, ghost.GetComponent<GhostPlayer>().info.raceTime);
                                    message = LocalizationManager.getInstance().GetText("ASSYNCH_RACE_AGAINST");
                                    message = message.Replace("%", userName);
                                    display.ShowAssynchMultiplayerMessage(message);
							    });

						// The upload uses m, built by Decode from the encoded match, instead of
						// match itself. m has both race data slots cleared and the opponent's
						// score already raised by one, and it is sent before the race begins.
						Match	m = Match.Decode(match.Encode());
						m.solvedRace	= new Match.RaceData(string.Empty, 0, null, null);
						m.onGoingRace	= new Match.RaceData(string.Empty, 0, null, null);
						m.GetPlayer(TRN2Utils.GetAssynchOpponentIdx()).score += 1;

						// The saving popup is dismissed when the upload succeeds; on failure
						// OnConnectionError shows the message and returns to the main menu.
						LoadingPopUp	miniLoadingPopUp = TRN2Utils.ShowMiniLoadingPopUp("SAVING");
						ParseCalls.UpdateMatch(m, delegate(Match _m)
						                              {
								miniLoadingPopUp.Dismiss(delegate() {});
							}, OnConnectionError);
					}
					break;
					
				case Match.MatchState.RecordingRaceForOpponent:
					// In this state the message is shown only when the opponent has a non-empty
					// objectId.
					User _user = match.GetPlayer(TRN2Utils.GetAssynchOpponentIdx()).user;
					if (!string.IsNullOrEmpty(_user.objectId))
					{
						_user.GetUserName(delegate(string userName) {
							message = LocalizationManager.getInstance().GetText("ASSYNCH_RECORDING_RACE");
							message = message.Replace("%", userName);
							display.ShowAssynchMultiplayerMessage(message);
						});
					}
					break;
			}
		}

        // Before the countdown, CPU cars are made kinematic, their AI is reset and the clock is
        // zeroed.
        ResetRace();

        // Create user
        if (circuit != null)
        {
	        // The user car is created only for a racing slot, not for a watch-only race.
	        if (playerIdx != -1)
	        {
				if(Blackboard.Instance.raceConfig.careerSettings.tierItem == TierNode.ItemType.DailyRace)
				{
					// Daily races build a randomised car that also retunes the CPU cars and
					// overwrites the handicap settings.
					carUser	= CreateDailyRacesCar();
				}
				else
				{
					carUser = TRN2Utils.CreateSavedCar(scenarioType);
			        
					Blackboard.RaceConfig.CPUSettings	setup = new Blackboard.RaceConfig.CPUSettings();
					setup = TRN2Utils.GetCarSpecs(scenarioType, Blackboard.Instance.saveGame.selectedPart.GetParts(scenarioType));
			        // Otherwise the user's saved car is tuned from the specs of its selected
			        // parts.
			        TRN2Utils.SetupCar(carUser.GetComponent<IVehicle>(), scenarioType, setup.speed, setup.accel, setup.stiffness);
				}
		        
	            // SetupUserCar also calls SetRaceHandicap, which needs carUser set and every CPU
	            // car already registered with lapCounter.
	            SetTransformOnGoalPos(carUser.transform, playerIdx);
	            SetupUserCar(carUser);

				Blackboard.RaceConfig.CareerSettings _careerSettings = Blackboard.Instance.raceConfig.careerSettings;
		        // With career settings ignored, the debug menu comes first and starts the
		        // countdown itself. While the main tutorial is in its Start state, no state is
		        // entered here.
		        if(!_careerSettings.ignoreCareerSettings)
		        {
	            	if(Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState != SaveGame.TutorialInfo.MaintutorialState.Start)
	            	{
			        	if(_careerSettings.tierItem == TierNode.ItemType.Boss)
			            {
                            // The boss popup key combines tier, category number and race index
                            // with a start suffix; the countdown begins only from the popup's
                            // callback.
                            CharacterPopUp.ShowBossPopUp(scenarioType,
			                                    _careerSettings.tier,
			                                    "BOSS_MSG_TIER_" + _careerSettings.tier + "_CATEGORY_" + (int)scenarioType + "_RACE_" + _careerSettings.raceIdx + "_START",
			                                    delegate()
			                                    {
								                	fsm.ChangeState(stateCountdown);
			                                    
			                                    },
			                                    LocalizationManager.DefaultTag.General);
			            }
			            else
			            {
		                	fsm.ChangeState(stateCountdown);
			            }
					}
		        }
				else
		        {
		            fsm.ChangeState(stateDebugMenu);
		        }
	        }
			else
			{
				// Watch-only races go straight to the countdown.
				fsm.ChangeState(stateCountdown);
			}
		}
        
        if (music != null)
        {
            MusicManager.Instance.Play(music);
        }
    }

    /// <summary>
    /// Turns recorded ghost data into a replay car: returns null on null data, otherwise a
    /// kinematic car on the Ghost layer with no engine sound, a trail, a paused GhostPlayer and a
    /// CarIA with control off. It is registered in carsGhost and with lapCounter;
    /// StateCountdown.Exit unpauses it.
    /// </summary>
    public GameObject CreateGhostPlayer(GhostData _info)
    {
        // Data may be invalid
        if (_info == null)
        {
            return null;
        }
        
        // Create ghost
        GameObject ghostCar	= TRN2Utils.CreateCar(scenarioType, _info.carData, true);
        ghostCar.name 		= "Ghost";

        // Disable physic and colisions
        ghostCar.rigidbody.isKinematic = true;
        // Moving colliders to the Ghost layer lets physics layer settings keep the replay car from
        // interacting like a normal car.
        Collider[] colliders = ghostCar.GetComponentsInChildren<Collider>();
        foreach(Collider collider in colliders)
        {
            collider.gameObject.layer = LayerMask.NameToLayer("Ghost");
        }

        // Disable car engine sound
        SimpleCar simpleCar = ghostCar.GetComponent<SimpleCar>();
        if(simpleCar != null)
        {
            simpleCar.squidSound = null;
        }

		// Set trail
		GameObject trail = Instantiate(Resources.Load("GhostTrail")) as GameObject;
		trail.transform.parent = ghostCar.transform;
		// The trail is parented 0.3 units behind the car's origin, aligned with the car.
		trail.transform.position = ghostCar.transform.position - ghostCar.transform.forward * 0.3f;
		trail.transform.rotation = ghostCar.transform.rotation;

        GhostPlayer ghostPlayer = ghostCar.AddComponent<GhostPlayer>();
        ghostPlayer.target = ghostCar.transform;
        carsGhost.Add(ghostPlayer);
        ghostPlayer.Set(_info);
		// Paused until the countdown ends, so the replay starts together with the live race.
		ghostPlayer.paused = true;
        
        CarIA ia = ghostCar.AddComponent<CarIA>();
        SetIACircuit(ia);
		ia.controEnabled = false;
		
        // When the recording runs out, the car switches from replay to physics and AI, starting
        // from the recording's final velocity so it keeps moving, with all colliders enabled. In
        // VsAsynch, a replay ending also finishes the match with no winner and infinite time.
        ghostPlayer.onGhostPlayDone += () => {
			ia.controEnabled = true;
            ghostCar.rigidbody.isKinematic = false;
            ghostCar.rigidbody.velocity = ghostPlayer.GetFinalSpeed();
            colliders = ghostCar.GetComponentsInChildren<Collider>();
            foreach(Collider collider in colliders)
            {
                collider.enabled = true;
            }

			if(Blackboard.Instance.raceConfig.gameMode == Blackboard.GameMode.VsAsynch)
			{
                FinishAssynchMatch(null, float.PositiveInfinity);
			}
		};

        lapCounter.AddTarget(ghostCar.transform);
        return ghostCar;
    }

    /// <summary>
    /// Gives an AI two paths for the active circuit. When the circuit has an AI path, the hard path
    /// follows it and the easy path is that path projected onto the main circuit; otherwise both
    /// use the main circuit. The lookahead distance depends on the scenario.
    /// </summary>
    private void SetIACircuit(CarIA _ia)
    {
        _ia.easyCircuit = new Circuit();
        _ia.hardCircuit = new Circuit();
        
        if(circuits[Blackboard.Instance.raceConfig.circuitIdx].iaPaths.Length > 0)
        {
            _ia.hardCircuit.Set(circuits[Blackboard.Instance.raceConfig.circuitIdx].iaPaths[0]);
            _ia.easyCircuit.SetFromProjection(circuits[Blackboard.Instance.raceConfig.circuitIdx].iaPaths[0], circuits[Blackboard.Instance.raceConfig.circuitIdx].circuit);
        }
        else
        {
            _ia.hardCircuit.Set(circuits[Blackboard.Instance.raceConfig.circuitIdx].circuit);
            _ia.easyCircuit.Set(circuits[Blackboard.Instance.raceConfig.circuitIdx].circuit);
        }

        switch (scenarioType)
        {
            case Blackboard.ScenarioType.DIRT:
                _ia.nextPointDist = 0.45f;
                break;

            case Blackboard.ScenarioType.F1:
                _ia.nextPointDist = 0.45f;
                break;

            case Blackboard.ScenarioType.WATER:
                _ia.nextPointDist = 0.75f;
                break;

            // Other scenarios keep CarIA's own default lookahead and only log.
            default:
                Debug.Log("Undefined nextPointDist for IA");
                break;
        }
    }

	/// <summary>
	/// Acts only on the final lap, when the lap count equals the configured nLaps. It stops input
	/// for the finishing car and then, per game mode, settles rewards, ghosts or the match.
	/// </summary>
	public void OnLapCompleted(LapCounter.TargetData _data, int _nLaps)
	{
		if(_nLaps == Blackboard.Instance.raceConfig.nLaps)
		{
            GhostPlayer     ghost = _data.target.GetComponent<GhostPlayer>();
            // Ghosts are skipped here because their recorded times were added to the rankings when
            // they were created.
            if(ghost == null)    
            {
			    display.rankings.raceResults.AddRank(_data.target.name, raceTime);
            }

			// Player input components are switched off and AI control is switched on, so the car
			// keeps driving past the line by itself.
			TRN2Utils.DisableComponent<WheelController>(_data.target.gameObject);
			TRN2Utils.DisableComponent<FingerFollow>(_data.target.gameObject);
			TRN2Utils.DisableComponent<KeyboardVehicleControl>(_data.target.gameObject);
			CarIA		ia	= _data.target.GetComponent<CarIA>();
			if(ia != null)
			{
				if(!ia.controEnabled)
				{
					ia.controEnabled	= true;
				}
			}
			TRN2Utils.DisableComponent<VehicleFeedback>(_data.target.gameObject);

			GhostRecorder	recorder	= _data.target.GetComponent<GhostRecorder>();
			if(recorder != null)
			{
				// Pausing the recorder keeps the post-finish driving out of the recorded ghost.
				recorder.paused				= true;
			}

			if(Blackboard.Instance.raceConfig.gameMode == Blackboard.GameMode.Career)
			{
				// Rewards are processed only for the car the camera follows, which is the user's
				// car in career races.
				if (_data.target == display.target) 
				{
					int coins			= 0;
					int rares			= 0;
					if (!Blackboard.Instance.raceConfig.careerSettings.ignoreCareerSettings) 
					{
						Blackboard.RaceConfig.CareerSettings _careerSettings		= Blackboard.Instance.raceConfig.careerSettings;
						CareerDef.Tier		tier								= Blackboard.Instance.careerDef.tier[_careerSettings.tier];

						switch (Blackboard.Instance.raceConfig.careerSettings.tierItem)
						{
						    case TierNode.ItemType.Race:
								// _data.position is zero-based, so positions 0 to 2 (1st to 3rd
								// place) earn the race reward.
								if(_data.position < 3)
								{
						            coins	= tier.tierRaces[(int)scenarioType].ladderRaces.races[_careerSettings.raceIdx].reward;
						            rares	= tier.tierRaces[(int)scenarioType].ladderRaces.races[_careerSettings.raceIdx].reward2;
						        }

								SaveGame.CareerProgression.TierProgression.CategoryProgression cp = Blackboard.Instance.saveGame.careerProgression.GetTierProgression(_careerSettings.tier).Get(scenarioType);
								// Progression moves on only when the race played is the current
								// stage of the series and the user won it.
								if(_careerSettings.raceIdx == cp.raceSeriesStage)
								{
									if(_data.position == 0)
									{
										cp.raceSeriesStage	++;
									}

	                                if(Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState == SaveGame.TutorialInfo.MaintutorialState.Done)
	                                {
										TRN2Analytics.LogRaceCompleteEvent(scenarioType, _data.position == 0);
	                                }
								}
						        break;
						        
						    case TierNode.ItemType.Boss:
								// Boss races pay out and advance bossStage only on a win.
								if(_data.position == 0)
								{
						            coins	= tier.tierRaces[(int)scenarioType].bossRaces.races[_careerSettings.raceIdx].reward;
						            rares	= tier.tierRaces[(int)scenarioType].bossRaces.races[_careerSettings.raceIdx].reward2;
									Blackboard.Instance.saveGame.careerProgression.GetTierProgression(_careerSettings.tier).Get(scenarioType).bossStage	++;
						        }

		                        if(Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState == SaveGame.TutorialInfo.MaintutorialState.Shop)
		                        {
		                           // Advances the tutorial from Shop to its next enum value.
		                           ++Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState;
		                        }
                                if(Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState == SaveGame.TutorialInfo.MaintutorialState.Done)
                                {
	                                TRN2Analytics.LogBossRaceCompleteEvent(scenarioType, _data.position == 0, (int)Blackboard.Instance.saveGame.gameConfig.controlType);
                                }
						        break;
						        
						    case TierNode.ItemType.DailyRace:
								if(_data.position < 3)
								{
						            // The daily race reward comes from the player's highest tier,
						            // not from the tier being raced.
						            coins	= Blackboard.Instance.careerDef.tier[Blackboard.Instance.saveGame.careerProgression.GetHighestTier()].dailyRacesReward;
						        }
		                        // From the third daily race on, each completion grants one free
		                        // gacha round.
		                        if(Blackboard.Instance.saveGame.careerProgression.dailyRacesInfo.dailyRaceIndex >= 3)
		                        {
		                            ++Blackboard.Instance.saveGame.gachaFreeRounds;
		                        }

                                TRN2Analytics.LogDailyRaceCompleteEvent(scenarioType, _data.position == 0, (int)Blackboard.Instance.saveGame.gameConfig.controlType);
						        break;

						     default:
						        break;    
						}
				
						// Integer division by place: a reward of 300 gives 300 for 1st, 150 for
						// 2nd and 100 for 3rd. Bosses pay only at position 0, so their reward is
						// unchanged.
						coins /= _data.position + 1;
					}

					switch (Blackboard.Instance.raceConfig.careerSettings.tierItem)
					{
						case TierNode.ItemType.Race:
					        display.rankings.SetButtons(false, true, true);
					        break;
					        
						case TierNode.ItemType.Boss:
					        // After a boss race, the second button flag is false on a win and true
					        // on a loss.
					        display.rankings.SetButtons(false, (_data.position == 0)? false : true, true);
					        break;
					        
						case TierNode.ItemType.DailyRace:
					        display.rankings.SetButtons(false, false, true);
					        break;
					        
					    default:
					        display.rankings.SetButtons(true, true, true);
					        break; 
                    }

                    // The end animation receives the coins before the feedback bonus below is
                    // added.
                    display.rankings.StartMessageEndAnimation(_data.position + 1, _data.target, coins, rares, true, true);

					VehicleFeedback feedback = _data.target.GetComponent<VehicleFeedback>();
					if(feedback != null)
					{
						// Nitro, drift and overtake coins are added after the animation is
						// started, so the saved money can exceed the shown amount: 150 shown plus
						// 20 drift coins saves 170.
						coins	+= feedback.nitroCoins + feedback.driftCoins + feedback.overtakeCoins;
					}

                    Blackboard.Instance.saveGame.money += coins;
                    Blackboard.Instance.saveGame.money2 += rares;
                    // Progress and money are saved before the FSM moves to the race end state.
                    Blackboard.Instance.Save();
					fsm.ChangeState(stateRaceEnd);
				}
			}

			if (Blackboard.Instance.raceConfig.gameMode == Blackboard.GameMode.TimeTrial)
			{
				// Only the first car to finish acts, because this branch switches to stateRaceEnd;
				// if a ghost finishes first, the player is shown a loss.
				if (fsm.GetCurrentState() != stateRaceEnd)
				{
					if (_data.target == display.target) 
					{
						// Save new ghost
						if (recorder != null)
						{
							// The new ghost replaces the stored one only when there was none or
							// the new time is faster; the recorder is then destroyed either way.
							if (carsGhost.Count == 0 || carsGhost[0].info.raceTime > raceTime)
							{
 								recorder.Save(TRN2Utils.GetGhostPath(), raceTime);
							}
							Destroy(recorder);
						}
                        display.rankings.StartMessageEndAnimation(carsGhost.Count == 0 || raceTime < carsGhost[0].info.raceTime ? "You win" : "You Lose", _data.target, 0, 0, true, true);
				    }
					else
					{
                        display.rankings.StartMessageEndAnimation("You Lose", _data.target, 0, 0, true, true);
					}

					display.rankings.SetButtons(true, true, false);
					fsm.ChangeState(stateRaceEnd);
				}
			}
			
			if (Blackboard.Instance.raceConfig.gameMode == Blackboard.GameMode.VsAsynch)
			{
                // Passes the finishing car and its time; in RaceAgainstOpponent, if the ghost
                // finishes first, the user's time counts as infinite.
                FinishAssynchMatch(_data.target, raceTime);
			}
		}
	}

    /// <summary>
    /// Settles an asynchronous match once. The state check ignores later calls, for example a ghost
    /// finishing after the user or the recorder filling up. Callers pass null and infinity when
    /// there is no finishing car.
    /// </summary>
    public void FinishAssynchMatch(Transform _winner, float _raceTime)
    {
	    if (fsm.GetCurrentState() != stateRaceEnd)
	    {
            // Stop player car
		    if (carUser != null)
		    {
			    TRN2Utils.DisableComponent<WheelController>(carUser);
			    TRN2Utils.DisableComponent<FingerFollow>(carUser);
			    TRN2Utils.DisableComponent<KeyboardVehicleControl>(carUser);
			    CarIA		ia	= carUser.GetComponent<CarIA>();
			    if (ia != null)
			    {
				    if (!ia.controEnabled)
				    {
					    ia.controEnabled	= true;
				    }
			    }
			    TRN2Utils.DisableComponent<VehicleFeedback>(carUser);
		    }

		    LoadingPopUp		miniLoadingPopUp = TRN2Utils.ShowMiniLoadingPopUp("SAVING");

		    // Calc coins
            int reward = Blackboard.Instance.careerDef.tier[Blackboard.Instance.saveGame.careerProgression.GetHighestTier()].multiplayerReward;

		    // Finish Match
            Match match = Blackboard.Instance.assynchMatchInfo.match;
		    switch (match.RaceState)
		    {
			    case Match.MatchState.WatchingResults:
				    // Cleanup data
				    match.solvedRace.ghost0URL = null;
				    match.solvedRace.ghost1URL = null;

					match.solvedRace = match.onGoingRace;
				    match.onGoingRace = new Match.RaceData(string.Empty, 0, null, null);
				    ParseCalls.UpdateMatch(match, delegate(Match _m)
				    {
						miniLoadingPopUp.Dismiss(delegate() {});
						display.rankings.SetButtons(true, false, true);
				    }, OnConnectionError);

					// Lower recorded time wins; equal times are a draw and keep the reward.
					if(carsGhost[TRN2Utils.GetAssynchPlayerIdx()].info.raceTime < carsGhost[TRN2Utils.GetAssynchOpponentIdx()].info.raceTime)
					{
						// Won
                        display.rankings.StartMessageEndAnimation("YOU_WIN", null, reward, 0, true, true);
					}
					else if(carsGhost[TRN2Utils.GetAssynchPlayerIdx()].info.raceTime > carsGhost[TRN2Utils.GetAssynchOpponentIdx()].info.raceTime)
					{
						// Lost
						reward	= 0;
                        display.rankings.StartMessageEndAnimation("YOU_LOSE", null, 0, 0, true, true);
					}
					else
					{
						// Draw
                        display.rankings.StartMessageEndAnimation("DRAW", null, reward, 0, true, true);
					}
					display.rankings.rankingsMultiplayer.Set(Blackboard.Instance.assynchMatchInfo.match);
				    Blackboard.Instance.saveGame.money += reward;
                    Blackboard.Instance.Save();
				    fsm.ChangeState(stateRaceEnd);
				    break;

			    case Match.MatchState.RaceAgainstOpponent:
				    // Calc race results
				    float   userRaceTime = ((carUser.transform == _winner) ? _raceTime : float.PositiveInfinity);

				    if (userRaceTime < carsGhost[0].GetComponent<GhostPlayer>().info.raceTime)
				    {
					    // Won
					    match.GetPlayer(TRN2Utils.GetAssynchPlayerIdx()).score++;
                        display.rankings.StartMessageEndAnimation("YOU_WIN", carUser.transform, reward, 0, true, true);
				    }
				    else if (userRaceTime > carsGhost[0].GetComponent<GhostPlayer>().info.raceTime)
				    {
					    // Lost
					    match.GetPlayer(TRN2Utils.GetAssynchOpponentIdx()).score++;
					    reward = 0;
                        display.rankings.StartMessageEndAnimation("YOU_LOSE", carUser.transform, 0, 0, true, true);
				    }
				    else
				    {
					    // Draw
                        display.rankings.StartMessageEndAnimation("DRAW", carUser.transform, reward, 0, true, true);
				    }

				    // Save ghost
				    GhostRecorder	recorder	= carUser.GetComponent<GhostRecorder>();
				    // The recorder's saved bytes are Base64 encoded and stored in the solved race
				    // only after the user name lookup returns, and the match is uploaded then.
				    string			ghost		= System.Convert.ToBase64String(recorder.Save(userRaceTime));

					Blackboard.Instance.assynchMatchInfo.user.GetUserName(delegate(string userName)
					{
						match.solvedRace.SetGhost(TRN2Utils.GetAssynchPlayerIdx(), ghost);
						ParseCalls.UpdateMatch(match, delegate(Match _m)
						                              {
							                              miniLoadingPopUp.Dismiss(delegate() {});
							                              display.rankings.SetButtons(true, false, true);
													  }, OnConnectionError);
					});
					display.rankings.rankingsMultiplayer.Set(Blackboard.Instance.assynchMatchInfo.match);
				    Blackboard.Instance.saveGame.money += reward;
                    Blackboard.Instance.Save();
				    fsm.ChangeState(stateRaceEnd);
				    break;

			    case Match.MatchState.RecordingRaceForOpponent:
				    {
					    GhostRecorder	recorder2		= carUser.GetComponent<GhostRecorder>();
					    string			ghost2			= System.Convert.ToBase64String(recorder2.Save(_raceTime));

						// When the player's ghost already sits in the solved race, the new
						// recording goes to the ongoing race; otherwise it fills the solved race.
						// The opponent's ghost slot is cleared and the turn passes to the
						// opponent.
						Match.RaceData	targetData			= (!string.IsNullOrEmpty(match.solvedRace.GetGhost(TRN2Utils.GetAssynchPlayerIdx())))?match.onGoingRace:match.solvedRace;
						targetData.scenario					= Application.loadedLevelName;
						targetData.circuitIdx				= Blackboard.Instance.raceConfig.circuitIdx;
						targetData.SetGhost(TRN2Utils.GetAssynchPlayerIdx(), ghost2);
						targetData.SetGhost(TRN2Utils.GetAssynchOpponentIdx(), null);
						match.turn							= TRN2Utils.GetAssynchOpponentIdx();

					    // With no opponent, the match is uploaded as pending so it can be matched
					    // with someone.
					    if(string.IsNullOrEmpty(match.GetPlayer(TRN2Utils.GetAssynchOpponentIdx()).user.objectId))	// No opponent. Search random match
					    {
							ParseCalls.UploadPendingMatch(match, delegate(Match _m) {
								TRN2Analytics.LogMultiplayerRaceCompleteEvent();
								miniLoadingPopUp.Dismiss(delegate() {});
								TRN2Utils.LoadNextAssynchMultiplayerScene();
							    }, OnConnectionError);
					    }
					    else
					    {
							ParseCalls.UpdateMatch(match, delegate(Match _m)
					            {
									Blackboard.Instance.assynchMatchInfo.user.GetUserName(delegate(string userName)
									{
							            // Notifies the opponent on a per-user channel named from
							            // their objectId.
							            ParseCalls.SendPushToChannel("User_" + match.GetPlayer(TRN2Utils.GetAssynchOpponentIdx()).user.objectId, userName + " has challenged you",
								        delegate() {
									            TRN2Analytics.LogMultiplayerRaceCompleteEvent();

									            // Delete random match
									            System.Action		realDone	= delegate() {
													miniLoadingPopUp.Dismiss(delegate() {});
    									            TRN2Utils.LoadNextAssynchMultiplayerScene();
    									        };

									            // When the scores sum to exactly 1 and a pending id
									            // exists, the pending match is deleted. realDone
									            // runs whether the delete succeeds or fails.
									            if(match.player0.score + match.player1.score == 1 && (!string.IsNullOrEmpty(match.pendingId)))
									            {
										            ParseCalls.DeletePendingMatch(match.pendingId,
											            delegate
											            {
												            realDone();
											            },
											            delegate(int _status, int _code, string _message)
											            {
												            realDone();
											            }
										            );
									            }
									            else
									            {
										            realDone();
									            }
								            }, OnConnectionError);
									});
					            }, OnConnectionError);
					    }

						// The end animation and state change happen at once; the scene change
						// comes later, from the upload callbacks.
						display.rankings.StartMessageEndAnimation("FINISHED", null, 0, 0, false, true);
						fsm.ChangeState(stateRaceEnd);
				    }
				    break;
		    }
	    }
    }

    /// <summary>
    /// Returns names in rotation, starting from a random index from 0 to Count - 2 (integer
    /// Random.Range excludes its maximum) and wrapping to 0 past the end. With 4 names and a start
    /// of 2, calls return names 2, 3, then 0.
    /// </summary>
    private string getCPUName()
    {
        if (currentName == -1)
        {
            currentName = UnityEngine.Random.Range(0, cpuNames.Count - 1);
        }

        if (currentName >= cpuNames.Count)
        {
            currentName = 0;
        }

        currentName++;
        return cpuNames[currentName - 1];
    }

	/// <summary>
	/// Off-track cars are ignored in the WATER scenario. The user's car goes through the fading
	/// reset state, entered only if not already in it; any other car is reset at once.
	/// </summary>
	public void OnTargetOutOfCircuit(LapCounter.TargetData _target, float _offset)
	{
		if (scenarioType != Blackboard.ScenarioType.WATER)
		{
			if (_target.target.gameObject == carUser)
			{
	            if (fsm.GetCurrentState() != stateResetCar)
	            {
	                fsm.ChangeState(stateResetCar);
	            }
	        }
	        else
	        {
                ResetCar(_target.target.gameObject);
	        }
	    }
	}

    /// <summary>
    /// Freezes the CPU cars as kinematic, resets their AI and zeroes the clock. StateCountdown.Exit
    /// makes them dynamic again.
    /// </summary>
    public void ResetRace()
    {
        for (int i = 0; i < carsCPU.Length; i++)
        {
            GameObject g = carsCPU[i];
            g.rigidbody.isKinematic = true;
            g.GetComponent<CarIA>().Reset();
        }

        raceTime = 0.0f;
    }

    public void ResetCar(GameObject car)
    {
        // LapCounter resets the car's lap tracking; both velocities are then zeroed so the car
        // does not carry its old motion.
        lapCounter.ResetTarget(car.transform);
        car.rigidbody.velocity = Vector3.zero;
		car.rigidbody.angularVelocity = Vector3.zero;
    }

	/// <summary>
	/// Does nothing without a circuit; otherwise the circuit places the transform on grid slot
	/// _pos.
	/// </summary>
	void SetTransformOnGoalPos(Transform _t, int _pos)
	{
		if (circuit != null)
		{
			circuit.SetTransformOnGoalPos(_t, _pos);
		}
	}
	
    /// <summary>
    /// Makes a car the user's car: kinematic until the countdown ends, AI attached but off until
    /// the finish, registered for laps, driving help on, handicaps recomputed, and feedback added.
    /// A ghost recorder is attached in TimeTrial and in the two asynchronous racing states.
    /// </summary>
    public void SetupUserCar(GameObject _car)
    {
        carUser = _car;
        carUser.name = "You";

        carUser.rigidbody.isKinematic = true;

        CarIA ia = carUser.AddComponent<CarIA>();
        SetIACircuit(ia);
		ia.controEnabled = false;

        lapCounter.AddTarget(carUser.transform);
        carUser.GetComponent<IVehicle>().drivingHelp = true;
        SetRaceHandicap();

        VehicleFeedback feedback = carUser.AddComponent<VehicleFeedback>();
        feedback.Set(lapCounter);
        
        // Camera, control scheme and wheel layout are applied one frame later; the camera is
        // stepped once so it starts in place.
        TRN2Utils.DoOnNextFrame(this, delegate() { 
            display.SetTarget(carUser.transform);
            display.raceCamera.Step(1.0f, display.raceCamera.camFilter, display.raceCamera.camFilterPos);
            display.SetControl(Blackboard.Instance.saveGame.gameConfig.controlType);
            display.SetWheel(Blackboard.Instance.saveGame.gameConfig.wheelPosition, Blackboard.Instance.saveGame.gameConfig.wheelSize);
        });

		if (Blackboard.Instance.raceConfig.gameMode == Blackboard.GameMode.TimeTrial 
		    || 
		    (    Blackboard.Instance.raceConfig.gameMode == Blackboard.GameMode.VsAsynch
		      && (	Blackboard.Instance.assynchMatchInfo.match.RaceState == Match.MatchState.RecordingRaceForOpponent
				 || Blackboard.Instance.assynchMatchInfo.match.RaceState == Match.MatchState.RaceAgainstOpponent)))
		{
            GhostRecorder ghostRecorder = carUser.AddComponent<GhostRecorder>();
            ghostRecorder.transform.parent = carUser.transform;
            ghostRecorder.SetTarget(carUser.transform, TRN2Utils.GetCarSpecs(scenarioType), Blackboard.Instance.saveGame.selectedPart.GetParts(scenarioType));
            ghostRecorder.SetFrameSkip(14, 600);
			// The recorder starts paused; StateCountdown.Exit unpauses it.
			ghostRecorder.paused	= true;

            // When the recording buffer is full, TimeTrial drops the recorder, so no ghost is
            // saved for that run; asynchronous races end the match with no winner.
            ghostRecorder.onGhostRecordFull += delegate { 
                switch (Blackboard.Instance.raceConfig.gameMode)
                {
                case Blackboard.GameMode.TimeTrial:
                    Destroy(ghostRecorder);
                    break;
                
                case Blackboard.GameMode.VsAsynch:
                    switch (Blackboard.Instance.assynchMatchInfo.match.RaceState)
                    {
                    case Match.MatchState.RaceAgainstOpponent:
                        FinishAssynchMatch(null, float.PositiveInfinity);
                        break;
					
                    case Match.MatchState.RecordingRaceForOpponent:
                        FinishAssynchMatch(null, float.PositiveInfinity);
                        break;
					}
                    break;
                }
            };
        }
    }

    /// <summary>
    /// Coroutine that waits for the end of the current frame before pointing the camera at the
    /// user's car.
    /// </summary>
    public IEnumerator SetCarUserOnCamera()
    {
        yield return new WaitForEndOfFrame();
        display.SetTarget(carUser.transform);
    }

    /// <summary>
    /// Chains each CPU car's CarHandicap to a neighbour. Cars before the target CPU follow the next
    /// car, the target follows the user, and later cars follow the previous car. The handicap range
    /// widens by 0.05 per step from the target: with 4 CPUs, target 1 and a range of ±0.4, car 0
    /// gets ±0.45, car 2 ±0.45 and car 3 ±0.5.
    /// </summary>
    public void SetRaceHandicap()
    {
		if (carUser == null)
		{
			return;
		}

		int lastCarIdx = Blackboard.Instance.raceConfig.handicapSettings.targetCPU;
		// A target index past the last CPU is clamped to the last one, and the stored handicap
		// offset is then set to -10.
		if (lastCarIdx > carsCPU.Length - 1)
		{
			lastCarIdx = carsCPU.Length - 1;
			Blackboard.Instance.raceConfig.handicapSettings.handicapOffset = -10.0f;
		}

		for (int i = 0 ; i < carsCPU.Length ; i++)
		{
			CarHandicap carHandicap = carsCPU[i].GetComponent<CarHandicap>();
			if (carHandicap == null)
			{
				// The component is added on first use and reused on later calls.
				carHandicap = carsCPU[i].AddComponent<CarHandicap>();
			}

			if (i < lastCarIdx) 
			{
				if (i + 1 < carsCPU.Length)
				{
					carHandicap.Set(scenarioType, lapCounter.GetTargetData(carsCPU[i].transform), lapCounter.GetTargetData(carsCPU[i + 1].transform),
					                              Blackboard.Instance.raceConfig.handicapSettings.minHandicap - (lastCarIdx - i) * 0.05f, Blackboard.Instance.raceConfig.handicapSettings.maxHandicap + (lastCarIdx - i) * 0.05f,
					                              5.0f, 5.0f);
				}
			}
			else if (i == lastCarIdx)
			{
				carHandicap.Set(scenarioType, lapCounter.GetTargetData(carsCPU[i].transform), lapCounter.GetTargetData(carUser.transform), 
				                              Blackboard.Instance.raceConfig.handicapSettings.minHandicap, Blackboard.Instance.raceConfig.handicapSettings.maxHandicap, 
				                              Blackboard.Instance.raceConfig.handicapSettings.handicapOffset,Blackboard.Instance.raceConfig.handicapSettings.hardPathOffset);
			}
			else
			{
				carHandicap.Set(scenarioType, lapCounter.GetTargetData(carsCPU[i].transform), lapCounter.GetTargetData(carsCPU[i - 1].transform), 
				                              Blackboard.Instance.raceConfig.handicapSettings.minHandicap - (i - lastCarIdx) * 0.05f, Blackboard.Instance.raceConfig.handicapSettings.maxHandicap + (i - lastCarIdx) * 0.05f,
				                              -5.0f,-5.0f);
			}
		}
    }

	/// <summary>
	/// Same chaining as the parameterless overload, but the target CPU is _posPercent rounded and
	/// clamped to the CPU range (2.6 becomes 3, then 2 if there are only 3 CPUs). Neighbour offsets
	/// are ±_carDistance, and every Set call passes false as its last argument.
	/// </summary>
	public void SetRaceHandicap(float _posPercent, float _carDistance)
	{
		int	idx	= Mathf.RoundToInt(_posPercent);
        idx = Mathf.Clamp(idx, 0, carsCPU.Length - 1);

        Debug.Log(string.Empty + _posPercent + "," + idx);
        
		for (int i = 0 ; i < carsCPU.Length ; i++)
		{
			CarHandicap carHandicap = carsCPU[i].GetComponent<CarHandicap>();
			if (carHandicap == null)
			{
				carHandicap = carsCPU[i].AddComponent<CarHandicap>();
			}

			if (i < idx) 
			{
				carHandicap.Set(scenarioType, lapCounter.GetTargetData(carsCPU[i].transform), lapCounter.GetTargetData(carsCPU[i + 1].transform),
                    Blackboard.Instance.raceConfig.handicapSettings.minHandicap - (idx - i) * 0.05f, Blackboard.Instance.raceConfig.handicapSettings.maxHandicap + (idx - i) * 0.05f, _carDistance, _carDistance, false);
			}
			else if (i == idx)
			{
				carHandicap.Set(scenarioType, lapCounter.GetTargetData(carsCPU[i].transform), lapCounter.GetTargetData(carUser.transform), 
													Blackboard.Instance.raceConfig.handicapSettings.minHandicap, Blackboard.Instance.raceConfig.handicapSettings.maxHandicap, 
													Blackboard.Instance.raceConfig.handicapSettings.handicapOffset, Blackboard.Instance.raceConfig.handicapSettings.hardPathOffset, 
                                                    false);
			}
			else
			{
				carHandicap.Set(scenarioType, lapCounter.GetTargetData(carsCPU[i].transform), lapCounter.GetTargetData(carsCPU[i - 1].transform), 
                    Blackboard.Instance.raceConfig.handicapSettings.minHandicap - (i - idx) * 0.05f, Blackboard.Instance.raceConfig.handicapSettings.maxHandicap + (i - idx) * 0.05f, -_carDistance, -_carDistance, false);
			}
		}
	}

	/// <summary>
	/// Any failed server call shows its message and returns to the main menu through OnError.
	/// </summary>
	public void OnConnectionError(int _status, int _code, string _message)
	{
		OnError(_message);
	}

	public void OnError(string _msg)
	{
	    TRN2Utils.ShowInfoPopUp(_msg, delegate() {
	        SceneLoader.LoadScene("main_menu");
	    });
	}
	
    /// <summary>
    /// Leaving the app mid-race opens the pause state; other states are left as they are.
    /// </summary>
    public void OnApplicationPause(bool _pauseStatus)
    {
        if (fsm != null && fsm.GetCurrentState() == stateRace)
        {
            fsm.ChangeState(statePause);
        }
    }

    /// <summary>
    /// A retry costs one fuel unit and reloads the current scene; with no fuel left, the fuel popup
    /// is shown instead.
    /// </summary>
    public void OnRetryClicked()
    {
        if (Blackboard.Instance.gasMeter.GetNumUnits() > 0)
        {
            Blackboard.Instance.gasMeter.Consume();
            // Reload scene
            SceneLoader.LoadScene(Application.loadedLevelName);
        }
        else
        {
            CharacterPopUp.ShowFuelPopUp(Blackboard.Instance.gasMeter, delegate()
            {
            });
        }
    }
    
    /// <summary>
    /// Builds a random car for a daily race. Each field of the category's spec type gets a level of
    /// 7 to 9, and each common spec field a random index below its size. The same specs then tune
    /// the user and every CPU car, and fixed handicap settings are written.
    /// </summary>
    public GameObject CreateDailyRacesCar()
    {
        Dictionary<string, int> carParts = new Dictionary<string,int>();
        Type t;
        switch (scenarioType)
        {
        case Blackboard.ScenarioType.DIRT:
            t = typeof(VehicleSpecs.CarSpecs);
            break;
        case Blackboard.ScenarioType.F1:
            t = typeof(VehicleSpecs.CarSpecs);
            break;
        case Blackboard.ScenarioType.WATER:
            t = typeof(VehicleSpecs.BoatSpecs);
            break;
        default:
            Debug.LogError("Unknown category");
            // Unknown categories log an error and return null.
            return null;
        }

        System.Reflection.FieldInfo[] fields = t.GetFields();


        // Min 7
        foreach(System.Reflection.FieldInfo fInfo in fields)
        {
            // Integer Random.Range(7, 10) yields 7, 8 or 9.
            carParts[fInfo.Name]	= UnityEngine.Random.Range(7, 10);
        }

		// Common parts	randomize
        {
            System.Reflection.FieldInfo[] info = typeof(VehicleSpecs.CommonSpecs).GetFields();
            foreach(System.Reflection.FieldInfo fInfo in info)
            {
                // An index from 0 to the size reported by vehicleSpecs minus one.
                carParts[fInfo.Name]	= UnityEngine.Random.Range(0, Blackboard.Instance.vehicleSpecs.GetSize(scenarioType, fInfo.Name));
            }
		}
		
		GameObject car = TRN2Utils.CreateCar(scenarioType, carParts, true);

		// Set handicap config
		Blackboard.RaceConfig.CPUSettings	setup = new Blackboard.RaceConfig.CPUSettings();
		setup = TRN2Utils.GetCarSpecs(scenarioType, carParts);
        TRN2Utils.SetupCar(car.GetComponent<IVehicle>(), scenarioType, setup.speed, setup.accel, setup.stiffness);
		// The CPU cars get exactly the user's specs, so the race is decided by driving and
		// handicaps rather than car stats.
		foreach(GameObject c in carsCPU)
		{
        	TRN2Utils.SetupCar(c.GetComponent<IVehicle>(), scenarioType, setup.speed, setup.accel, setup.stiffness);
		}

		Blackboard.Instance.raceConfig.handicapSettings.targetCPU 				= 0;
		Blackboard.Instance.raceConfig.handicapSettings.handicapOffset 			= -20.0f;
		Blackboard.Instance.raceConfig.handicapSettings.hardPathOffset 			= -20.0f;
		Blackboard.Instance.raceConfig.handicapSettings.minHandicap 			= -0.4f;
		Blackboard.Instance.raceConfig.handicapSettings.maxHandicap 			= 0.4f;
		// When this runs from Start, carUser is not yet assigned, so this call returns at once;
		// the values written above take effect when SetupUserCar calls SetRaceHandicap.
		SetRaceHandicap();

	    return car;
	}
	
	/// <summary>
	/// Tuning screen shown instead of the countdown when career settings are ignored. Init creates
	/// the menu hidden under the owner, Enter shows it, and Go applies the entered values to all
	/// cars and handicaps before the countdown.
	/// </summary>
	[Serializable]
    public class StateDebugMenu : FSM.State
    {
        public GameObject debugMenuPrefab;

        RaceState owner;
        DebugMenu debugMenu;

		public void Init(RaceState _owner)
		{
			owner = _owner;
			
			debugMenu = ((GameObject)Instantiate(debugMenuPrefab)).GetComponent<DebugMenu>();
			debugMenu.transform.parent = owner.transform;
			debugMenu.goButton.onTouch += OnGoClicked;
			debugMenu.gameObject.SetActive(false);
		}

		public override void Enter ()
		{
			debugMenu.gameObject.SetActive(true);
		}

        public void OnGoClicked(BoundingBoxButton _okButton)
        {
            ChangeState(owner.stateCountdown);
            debugMenu.gameObject.SetActive(false);
            TRN2Utils.SetupCar(owner.carUser.GetComponent<IVehicle>(), owner.scenarioType, debugMenu.speed.val, debugMenu.acceleration.val, debugMenu.handling.val);
            foreach(GameObject c in owner.carsCPU)
            {
	            TRN2Utils.SetupCar(c.GetComponent<IVehicle>(), owner.scenarioType, debugMenu.CPUspeed.val, debugMenu.CPUacceleration.val, debugMenu.CPUhandling.val);
            }

			Blackboard.Instance.raceConfig.handicapSettings.handicapOffset 			= debugMenu.offset.val;
			Blackboard.Instance.raceConfig.handicapSettings.hardPathOffset 			= debugMenu.hardPathOffset.val;
			Blackboard.Instance.raceConfig.handicapSettings.minHandicap 			= debugMenu.minHandicap.val;
			Blackboard.Instance.raceConfig.handicapSettings.maxHandicap 			= debugMenu.maxHandicap.val;
            
            // Recomputes the handicaps so the values just written to handicapSettings take effect.
            owner.SetRaceHandicap();
        }
    }

    /// <summary>
    /// Shows the countdown and polls it each frame until it is done. Exit releases physics on every
    /// car, unpauses the user's recorder and all ghosts, and hides the asynchronous message, so
    /// replay, recording and race start together.
    /// </summary>
    [Serializable]
    public class StateCountdown : FSM.State
    {
        RaceState owner;

		public void Init(RaceState _owner)
		{
			owner = _owner;
		}
		
        public override void Enter()
        {
            owner.display.countdown.gameObject.SetActive(true);
        }

        /// <summary>
        /// The race state is entered only when the countdown reports done.
        /// </summary>
        public override void Execute()
        {
            if (owner.display.countdown.Done())
            {
                ChangeState(owner.stateRace);
            }
        }

        public override void Exit()
        {
            foreach(GameObject g in owner.carsCPU)
            {
                g.rigidbody.isKinematic = false;
            }
            
            foreach(GhostPlayer g in owner.carsGhost)
            {
                g.rigidbody.isKinematic = false;
            }

            if(owner.carUser != null)
            {
                owner.carUser.rigidbody.isKinematic = false;
                if (owner.carUser.GetComponent<GhostRecorder>() != null)
                {
					owner.carUser.GetComponent<GhostRecorder>().paused = false;
                }
            }

			if(Blackboard.Instance.raceConfig.gameMode == Blackboard.GameMode.VsAsynch)
			{
                owner.display.HideAssynchMultiplayerMessage();
			}

            foreach(GhostPlayer g in owner.carsGhost)
            {
                g.paused = false;
            }
        }
    }

	/// <summary>
	/// Runs the race clock and HUD. Enter wires either the normal HUD (pause and reset) or, when
	/// watching asynchronous results, the skip HUD; hudShown records which one, so Exit
	/// unsubscribes and hides the same one.
	/// </summary>
	[Serializable]
	public class StateRace : FSM.State
	{
        enum HudShown
        {
            Hud,
            HudSkip
        };
        
		RaceState	owner;
        HudShown    hudShown;
        
		public void Init(RaceState _owner)
		{
			owner = _owner;
		}
		
		public override void Enter()
		{
			if (Blackboard.Instance.raceConfig.gameMode != Blackboard.GameMode.VsAsynch ||
				Blackboard.Instance.assynchMatchInfo.match.RaceState != Match.MatchState.WatchingResults)
			{
				owner.display.hud.pauseButton.onTouch += OnPauseClicked;
				owner.display.hud.resetButton.onTouch += OnResetClicked;
				owner.display.hud.Show();
                hudShown    = HudShown.Hud;
		    }
		    else
		    {
		        owner.display.hudWatchRaceResults.SkipButton.onTouch += OnSkipRaceClicked;
				owner.display.hudWatchRaceResults.Show();
                hudShown    = HudShown.HudSkip;
		    }
		}
		
		public override void Execute()
		{
			// Uses scaled time; the clock only runs while this state executes, so pause and car
			// reset do not add to it.
			owner.raceTime += Time.deltaTime;
			owner.display.hud.SetTime(owner.raceTime);

			if (owner.carUser != null)
			{
				RaceState.racePercent = owner.lapCounter.GetTargetData(owner.carUser.transform).GetCircuitPercent();
			}
		}

		public override void Exit()
		{
            if (hudShown == HudShown.Hud)
            {
	            owner.display.hud.pauseButton.onTouch -= OnPauseClicked;
	            owner.display.hud.resetButton.onTouch -= OnResetClicked;
	            owner.display.hud.Hide();
            }
            else
            {
                owner.display.hudWatchRaceResults.SkipButton.onTouch -= OnSkipRaceClicked;
				owner.display.hudWatchRaceResults.Hide();
            }
		}
		
		public void OnPauseClicked(BoundingBoxButton _button)
	    {
	        ChangeState(owner.statePause);
	    }

	    public void OnResetClicked(BoundingBoxButton _button)
	    {
	        ChangeState(owner.stateResetCar);
	    }

        public void OnSkipRaceClicked(BoundingBoxButton _button)
        {
            // Skipping a result replay ends the match with no winner and infinite time.
            owner.FinishAssynchMatch(null, float.PositiveInfinity);
        }
	}

	/// <summary>
	/// Pause overlay. Enter freezes time, subscribes the menu buttons and moves the audio listener
	/// away; Exit saves and restores both. Resume only plays the out animation; returning to the
	/// race happens when that animation reports it has finished.
	/// </summary>
	[Serializable]
	public class StatePause : FSM.State
	{
		[HideInInspector]
		public	PauseMenu	pauseMenu;
		RaceState	owner;

		AudioListener	audioListener;
		Vector3			audioListenerPosition;
		
		public void Init(RaceState _owner)
		{
			owner = _owner;
			
			// Reuses a PauseMenu already in the scene, or instantiates the prefab, and keeps it
			// hidden until paused.
			pauseMenu = ((PauseMenu)FindObjectOfType(typeof(PauseMenu)));
			if(pauseMenu == null)
			{
				pauseMenu = ((GameObject)Instantiate(owner.pauseMenuPrefab)).GetComponent<PauseMenu>();
			}
			pauseMenu.gameObject.SetActive(false);
		}
		
		public override void Enter()
		{
			// A time scale of 0 freezes physics and scaled timers; tweens keep running because
			// Start switched them to time-scale-independent updates.
			Time.timeScale = 0.0f;
			pauseMenu.resumeButton.onTouch += OnResumeClicked;
			pauseMenu.exitButton.onTouch += OnExitClicked;
			pauseMenu.onPauseAnimFinished += OnPauseAnimFinished;
	        pauseMenu.retryButton.onTouch += OnRetryClicked;
	        pauseMenu.toggleControlButton.onTouch += OnControlTypeChanged;
			pauseMenu.toggleWheelPosition.onTouch += OnWheelSizeOrPositionChanged;
			pauseMenu.toggleWheelSize.onTouch += OnWheelSizeOrPositionChanged;
			pauseMenu.PlayPauseAnimIn();
			owner.display.topBar.Show();
			
			audioListener = ((AudioListener)FindObjectOfType(typeof(AudioListener)));
			if(audioListener != null)
			{
				// The local position is stored so Exit can put the listener back, while the pause
				// moves it to a distant world point away from the scene's sound sources.
				audioListenerPosition		= audioListener.transform.localPosition;
				audioListener.transform.position = new Vector3(1000.0f, 1000.0f, 1000.0f);
			}
		}
		
		public override void Exit()
		{
            // Saving on exit keeps any control or wheel settings changed from the pause menu.
            Blackboard.Instance.Save();
			Time.timeScale = 1.0f;
			
			if(audioListener != null)
			{
				audioListener.transform.localPosition = audioListenerPosition;
			}
		}
		
		public void OnResumeClicked(BoundingBoxButton _button)
		{
			pauseMenu.PlayPauseAnimOut();
			owner.display.topBar.Hide();
		}

		public void OnRetryClicked(BoundingBoxButton _button)
        {
            owner.OnRetryClicked();
		}

		public void OnExitClicked(BoundingBoxButton _button)
		{
            SceneLoader.LoadScene("main_menu");
		}
		
		public void OnPauseAnimFinished()
		{
			// All handlers are removed before returning to the race, so the next Enter does not
			// subscribe them a second time.
			pauseMenu.resumeButton.onTouch -= OnResumeClicked;
            pauseMenu.exitButton.onTouch -= OnExitClicked;
			pauseMenu.onPauseAnimFinished -= OnPauseAnimFinished;
	        pauseMenu.retryButton.onTouch -= OnRetryClicked;
	        pauseMenu.toggleControlButton.onTouch -= OnControlTypeChanged;
	        pauseMenu.toggleWheelPosition.onTouch -= OnWheelSizeOrPositionChanged;
	        pauseMenu.toggleWheelSize.onTouch -= OnWheelSizeOrPositionChanged;

			ChangeState(owner.stateRace);
		}

        public void OnControlTypeChanged(ToggleBoundingboxButton _button, int idx, GameObject id)
        {
			// Handlers ignore the toggle arguments and reapply the saved game config.
			owner.display.SetControl(Blackboard.Instance.saveGame.gameConfig.controlType);
		}

		public void OnWheelSizeOrPositionChanged(ToggleBoundingboxButton _button, int idx, GameObject id)
        {
            owner.display.SetWheel(Blackboard.Instance.saveGame.gameConfig.wheelPosition, Blackboard.Instance.saveGame.gameConfig.wheelSize);
        }
    }

    /// <summary>
    /// Fades the screen in over 0.5 seconds; when the fade finishes, it resets the user's car,
    /// makes it flicker, fades back out and returns to the race. The clock does not advance
    /// meanwhile.
    /// </summary>
    [Serializable]
    public class StateResetCar : FSM.State
    {
        RaceState owner;

        public void Init(RaceState _owner)
        {
            owner = _owner;
        }

        public override void Enter()
        {
            Blackboard.Instance.fader.Fade(Fader.FadeType.FadeIn, 0.5f);
            Blackboard.Instance.fader.onFadeFinish += OnFadeFinish;
        }

        public void OnFadeFinish(Fader.FadeType _type)
        {
            // One-shot subscription: removed first so the fade out started below does not call
            // this again.
            Blackboard.Instance.fader.onFadeFinish -= OnFadeFinish;
            owner.ResetCar(owner.carUser);
            Flickering f = owner.carUser.GetComponent<Flickering>();
            if (f == null)
            {
                f = owner.carUser.AddComponent<Flickering>();
            }
            f.Set(owner.carUser, 3.0f, 0.2f);
            Blackboard.Instance.fader.Fade(Fader.FadeType.FadeOut, 0.5f);
            ChangeState(owner.stateRace);
        }
    }

	[Serializable]
	public class StateRaceEnd : FSM.State
	{
		RaceState	owner;
		
		public void Init(RaceState _owner)
		{
			owner = _owner;
			// Starts the rankings buttons with all three flags false; the finish handlers set them
			// later.
			owner.display.rankings.SetButtons(false, false, false);
		}

		/// <summary>
		/// One handler serves all three ranking buttons and tells them apart by reference.
		/// </summary>
		public override void Enter()
		{
			owner.display.rankings.buttonMainMenu.onTouch += OnButtonTouch;
			owner.display.rankings.buttonRetry.onTouch += OnButtonTouch;
			owner.display.rankings.buttonNext.onTouch += OnButtonTouch;
			owner.display.topBar.Show();
		}
		
		public override void Execute()
		{
			// The clock keeps running after the user finishes, so cars that finish later are
			// ranked with later times.
			owner.raceTime += Time.deltaTime;
			
		}
		
		public void OnButtonTouch(BoundingBoxButton _button)
		{
			if (_button == owner.display.rankings.buttonMainMenu)
			{
				SceneLoader.LoadScene("main_menu");
			}
			else if (_button == owner.display.rankings.buttonRetry)
			{
                // An interstitial ad is requested before the retry, which still needs a fuel unit.
                MyAdsManager.Instance.ShowAds(eMyAdsTypes.INTERSTITIAL);
				owner.OnRetryClicked();
			}
			else if (_button == owner.display.rankings.buttonNext)
			{
				MyAdsManager.Instance.ShowAds(eMyAdsTypes.INTERSTITIAL);

				if(Blackboard.Instance.raceConfig.gameMode == Blackboard.GameMode.VsAsynch)
				{
					TRN2Utils.LoadNextAssynchMultiplayerScene();
				}
				else if(Blackboard.Instance.raceConfig.careerSettings.tierItem == TierNode.ItemType.Boss)
				{
					SaveGame.CareerProgression	progression	= Blackboard.Instance.saveGame.careerProgression;
					Blackboard.RaceConfig.CareerSettings	careerInfo	= Blackboard.Instance.raceConfig.careerSettings;
					// Boss outcome key: a win has already raised bossStage past raceIdx, for
					// example stage 2 becomes 3, which is greater than 2 and adds the win suffix.
					string						tag					= "BOSS_MSG_TIER_" + careerInfo.tier + "_CATEGORY_" + (int)owner.scenarioType + "_RACE_" + careerInfo.raceIdx;
					if(progression.GetTierProgression(careerInfo.tier).Get(owner.scenarioType).bossStage > careerInfo.raceIdx)
					{
						tag	+= "_WIN";
					}
					else
					{
						tag	+= "_LOSE";
					}

                    CharacterPopUp.ShowBossPopUp(owner.scenarioType,
					                    careerInfo.tier,
					                    tag,
					                    delegate()
					                    {
								        	SceneLoader.LoadScene("main_menu");
					                    },
					                    LocalizationManager.DefaultTag.General);
				}
		        else if(Blackboard.Instance.raceConfig.careerSettings.tierItem == TierNode.ItemType.DailyRace 
		            && (Blackboard.Instance.saveGame.careerProgression.dailyRacesInfo.dailyRaceIndex >= 3))
		        {
                    CharacterPopUp.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "DAILY_RACES_OVER", delegate()
                    {
			            SceneLoader.LoadScene("main_menu");
			        });
		        }
				else 
				{
					SceneLoader.LoadScene("main_menu");
				}
			}
		}
	}
}
