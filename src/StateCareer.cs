/*
 * Runs the career screen of a menu state machine. Enter moves the camera and hooks the map, spec,
 * track and go buttons, and Exit unhooks the same handlers. Clicking a map node (OnItemClicked)
 * records the race type and category and fills the right-hand panel through SetStageInfo or
 * SetStageBossInfo. Those paths call OnStageSelectionChanged and SetWarnings, which store a CPU
 * handicap on the shared Blackboard race config and set the stat warnings. OnGoClicked then reads
 * the recorded currentTier, currentRaceCategory, currentRaceType and currentTrack, spends fuel and
 * loads a race scene. OnSimulateClicked, wired only in debug builds, grants rewards and progress
 * without racing.
 */
using UnityEngine;

[System.Serializable]
public class StateCareer : MainMenuState
{
    public override void Init(MenuState2 _owner)
    {
        base.Init(_owner);

        // Both the map camera and the icons camera sort transparent objects orthographically, so
        // overlapping flat sprites on the map are ordered consistently.
        camera.transparencySortMode = UnityEngine.TransparencySortMode.Orthographic;
        iconsCamera.transparencySortMode = UnityEngine.TransparencySortMode.Orthographic;

        // The right-hand detail panel starts hidden and stays hidden until a map node is clicked.
        ShowContent(false);

        // The simulate button is subscribed here, once, rather than in Enter, so Exit never
        // unsubscribes it. In non-debug builds the button is hidden instead.
        if (Debug.isDebugBuild)
        {
            simulateButton.onTouch += OnSimulateClicked;
        }
        else
        {
            simulateButton.gameObject.SetActive(false);
        }

        // The screen opens on the highest tier recorded in the save game. After that,
        // OnTierChanged keeps currentTier in step with the map.
        currentTier = Blackboard.Instance.saveGame.careerProgression.GetHighestTier();
    }

    /// <summary>
    /// Each handler added here is removed in Exit. The two lists must stay paired, or re-entering
    /// the state would subscribe a handler twice and run it twice per event.
    /// </summary>
    public override void Enter()
    {
        base.Enter();
        owner.bottomBar.gameObject.SetActive(false);
        owner.cameraManager.MoveToTarget(camera, 1);
        // The icons camera is reparented under the camera manager with a zeroed local pose so it
        // follows the transition to the career camera. Exit puts it back under the career camera.
        iconsCamera.transform.parent = owner.cameraManager.transform;
        iconsCamera.transform.localPosition = Vector3.zero;
        iconsCamera.transform.localRotation = Quaternion.identity;
        
        careerMap.onTierChanged += OnTierChanged;
        careerMap.onItemClicked += OnItemClicked;
        speedButton.onTouch += OnSpecClicked;
        accelerationButton.onTouch += OnSpecClicked;
        handlingButton.onTouch += OnSpecClicked;
        trackSelector.onSelectionChanged += OnStageSelectionChanged;
        gobutton.onTouch += OnGoClicked;

        // Restores the map to the remembered tier without the second-argument behaviour being
        // requested (false).
        careerMap.SetTier(currentTier, false);

		owner.barBottom.Hide();

        // The review prompt is only asked for once the fuel pop-up has been shown at least once
        // according to the save game.
        if(Blackboard.Instance.saveGame.nTimesFuelPopUpShown > 0)
        {
            bool showNeverAgain = false;
		    EtceteraAndroid.askForReview(3, 0, 24, LocalizationManager.getInstance().GetText("APP_RATE_TITLE"), LocalizationManager.getInstance().GetText("APP_RATE_MESSAGE"), showNeverAgain);
        }
    }
    
    public override void OnOptionClicked(int _idx, Transform _option) {}
    
    public override void OnBackClicked(BoundingBoxButton _button)
    {
        ChangeState(owner.stateMainMenu);
    }

	/// <summary>
	/// Handles the map's tier change. It updates currentTier, the 1-based tier title, the page dots
	/// and the locked message, then closes the detail panel because the previously selected node
	/// belongs to the old tier.
	/// </summary>
	public void OnTierChanged(int _tier)
	{
        SoundManager.Instance.Play2DSound(owner.changeTierSound);

		currentTier = _tier;
		
		// The title is 1-based: tier index 0 is shown as "TIER 1", index 2 as "TIER 3".
		tierText.SetText(LocalizationManager.getInstance().GetText("TIER") + " " + (_tier + 1));

		for (int i = 0; i < scrollDots.Length; i++)
		{
            // Exactly one dot, the one whose index equals the tier, gets the selected sprite;
            // every other dot gets the unselected sprite.
            scrollDots[i].SetSprite(scrollDots[i].atlas, scrollDots[i].atlas.GetIndexByName(_tier != i ? "tier_unselected" : "tier_selected"));
		}
        bool isLocked = Blackboard.Instance.saveGame.careerProgression.GetTierProgression(_tier).locked;
        lockedText.gameObject.SetActive(isLocked);

        if(isLocked)
        {
            string txt = LocalizationManager.getInstance().GetText("TIER_LOCKED_TEXT");
            // The "%" placeholder in the locked text is replaced by _tier itself, the zero-based
            // index, and not by _tier + 1 as in the title.
            lockedText.SetText(txt.Replace("%", string.Empty + _tier));
        }
        ShowContent(false);
    }

    /// <summary>
    /// Called by the track selector, and directly by SetStageInfo, with the chosen ladder stage
    /// index. It reads currentTier and currentRaceCategory, so OnItemClicked must have set them
    /// first. The method sets currentTrack, shows the stage's rewards, stores the handicap for that
    /// stage in the race config and refreshes the stat warnings.
    /// </summary>
    public void OnStageSelectionChanged(int _idx)
    {
        CareerDef.LadderRace.RaceSet[] races = Blackboard.Instance.careerDef.tier[currentTier].tierRaces[(int)currentRaceCategory].ladderRaces.races;
        Blackboard.RaceConfig.CPUSettings playerCarSpecs = TRN2Utils.GetCarSpecs(currentRaceCategory);

        currentTrack = _idx;

        // A reward label is hidden when its value is 0, but its text is still set.
        // OnSimulateClicked parses these labels, so they must always hold a number.
        rewardTxt.gameObject.SetActive(races[currentTrack].reward != 0);
        rewardTxt.SetText("" + races[currentTrack].reward);
        reward2Txt.gameObject.SetActive(races[currentTrack].reward2 != 0);
        reward2Txt.SetText("" + races[currentTrack].reward2);

        // Only the CPU settings of every stage are passed to GetHandicap, which interpolates
        // between neighbouring stages to place the player on the ladder.
        Blackboard.RaceConfig.CPUSettings[] racesCPU = new Blackboard.RaceConfig.CPUSettings[races.Length];
        for (int i = 0; i < racesCPU.Length; i++)
            racesCPU[i] = races[i].cpuSettings;

        Blackboard.Instance.raceConfig.handicapSettings = GetHandicap(racesCPU, playerCarSpecs, _idx);

        SetWarnings(playerCarSpecs, racesCPU[_idx]);
	}
	
	/// <summary>
	/// Opens the mechanic's stat pop-up for the touched button, falling back to Speed. The
	/// comparison uses cpuWarningSettings, so it reflects the opponent last passed to SetWarnings.
	/// The first callback sends the player to the shop at the best next part for the category; the
	/// second does nothing.
	/// </summary>
	public void OnSpecClicked(BoundingBoxButton _button)
	{
        CharacterPopUpSpec.Spec spec = CharacterPopUpSpec.Spec.Speed;

        if (_button == speedButton) spec = CharacterPopUpSpec.Spec.Speed;
        else if (_button == accelerationButton) spec = CharacterPopUpSpec.Spec.Acceleration;
        else if (_button == handlingButton) spec = CharacterPopUpSpec.Spec.Handling;

        Blackboard.RaceConfig.CPUSettings carSpecs = TRN2Utils.GetCarSpecs(currentRaceCategory);

        CharacterPopUp.ShowCharacterSpecPopUp(CharacterPopUp.Character.Mechanic, string.Empty, spec, carSpecs, cpuWarningSettings, () => {
		    string part; int partIdx;
            TRN2Utils.GetBestNextPiece(currentRaceCategory, out part, out partIdx);
            owner.GoToShop(currentRaceCategory, part, partIdx);
		}, () => {});
	}

    /// <summary>
    /// Maps a level to dot sprites. Dots whose index is above the level show the empty marker, and
    /// the rest show the level's marker. Levels 0 and 1 share marker_1. For example, level 2 gives
    /// dots 0 to 2 marker_2 and any later dots marker_0.
    /// </summary>
    public void SetDifficulty(int _level)
    {
        string dotSprite = string.Empty;
        switch (_level)
        {
            case 0:
            case 1: dotSprite = "difficulty_marker_1"; break;
            case 2: dotSprite = "difficulty_marker_2"; break;
            case 3: dotSprite = "difficulty_marker_3"; break;
        }

        for (int i = 0; i < difficultyDots.Length; i++)
        {
            difficultyDots[i].SetSprite(difficultyDots[i].atlas, difficultyDots[i].atlas.GetIndexByName(i > _level ? "difficulty_marker_0" : dotSprite));
        }
    }

    /// <summary>
    /// Stores the CPU settings for OnSpecClicked and toggles one warning per stat. If the CPU is
    /// LessEqual to the player, all warnings are off. Otherwise each stat warns only when the
    /// player's value is strictly lower and not approximately equal, so values differing only by
    /// float rounding never raise a warning.
    /// </summary>
    public void SetWarnings(Blackboard.RaceConfig.CPUSettings _player, Blackboard.RaceConfig.CPUSettings _cpu)
    {
        cpuWarningSettings = _cpu;

        if (_cpu.LessEqual(_player))
        {
            warningSpeed.SetActive(false);
            warningAcceleration.SetActive(false);
            warningHandling.SetActive(false);
        }
        else
        {
            warningSpeed.SetActive(_player.speed < _cpu.speed && !Mathf.Approximately(_player.speed, _cpu.speed));
            warningAcceleration.SetActive(_player.accel < _cpu.accel && !Mathf.Approximately(_player.accel, _cpu.accel));
            warningHandling.SetActive(_player.stiffness < _cpu.stiffness && !Mathf.Approximately(_player.stiffness, _cpu.stiffness));
        }
    }

    /// <summary>
    /// The following three fields hold the current selection. OnItemClicked,
    /// OnStageSelectionChanged and SetStageBossInfo write them; OnGoClicked and OnSimulateClicked
    /// read them.
    /// </summary>
    TierNode.ItemType currentRaceType;
    Blackboard.ScenarioType currentRaceCategory;
    int currentTrack;

    /// <summary>
    /// Handles a click on a map node. It records the item type and category, opens the panel, moves
    /// the wave effect onto the node, and fills the panel for the item type. Any other item type
    /// closes the panel again.
    /// </summary>
    public void OnItemClicked(int _tier, Blackboard.ScenarioType _category, TierNode.ItemType _item, Transform _transform)
    {
        currentRaceType = _item;
        currentRaceCategory = _category;
        LocalizationManager local = LocalizationManager.getInstance();

        ShowContent(true);

        wavesEffect.transform.position = _transform.transform.position;
        // Shifts the effect by -0.05 on x and +0.05 on z from the node's position.
        wavesEffect.transform.position += new Vector3(-0.05f, 0f, 0.05f);

        switch (_item)
        {
            case TierNode.ItemType.Multiplayer:
            {
                // Multiplayer and daily races take their reward from the highest unlocked tier,
                // not from currentTier. A difficulty of -1 hides the warnings, and a stage count
                // of 0 hides the track selector.
                SetStageInfo("carrer_circle_icon_blue", "multiplayer_race_icon", local.GetText("MULTIPLAYER_TITLE"), local.GetText("MULTIPLAYER_INFO"), Blackboard.Instance.careerDef.tier[Blackboard.Instance.saveGame.careerProgression.GetHighestTier()].multiplayerReward, 0, -1, 0, 0);
            }
            break;
            case TierNode.ItemType.DailyRace:
            {
                SetStageInfo("carrer_circle_icon_blue", "daily_race_icon", local.GetText("DAILY_RACES_TITLE"), local.GetText("DAILY_RACES_INFO"), Blackboard.Instance.careerDef.tier[Blackboard.Instance.saveGame.careerProgression.GetHighestTier()].dailyRacesReward, 0, -1, 0, 0);
            }
            break;
            case TierNode.ItemType.Race:
            {
                CareerDef.LadderRace.RaceSet[] races = Blackboard.Instance.careerDef.tier[currentTier].tierRaces[(int)currentRaceCategory].ladderRaces.races;
                
                Blackboard.RaceConfig.CPUSettings playerCarSpecs = TRN2Utils.GetCarSpecs(currentRaceCategory);
                
                // Starts at stage 0 and advances while the next stage's CPU settings are LessEqual
                // to the player's car. With five stages where stages 1 and 2 pass and stage 3
                // fails, the loop stops at 2.
                int newTrack = 0;
                while (newTrack + 1 < races.Length &&
                    races[newTrack + 1].cpuSettings.LessEqual(playerCarSpecs))
                    newTrack++;

                // The pick is then capped by the stage the player has reached in this tier and
                // category. In the example above, a saved raceSeriesStage of 1 turns 2 into 1.
                newTrack = Mathf.Min(newTrack, Blackboard.Instance.saveGame.careerProgression.GetTierProgression(currentTier).Get(currentRaceCategory).raceSeriesStage);

                // These three-entry tables are indexed by the category's integer value, so only
                // categories 0 to 2 have an icon and title here. Every category uses the same
                // description key.
                string[] sprite = new string[] { "f1_race_icon", "offroad_race_icon", "boat_race_icon" };
                string[] text = new string[] { "F1_LADDER_TITLE", "OFFROAD_LADDER_TITLE", "BOAT_LADDER_TITLE" };
                // A difficulty of 3 (anything but -1) makes SetStageInfo show the warnings for
                // newTrack. The stage count makes it open the track selector on newTrack.
                SetStageInfo("carrer_circle_icon_orange", sprite[(int)currentRaceCategory], local.GetText(text[(int)currentRaceCategory]), local.GetText("F1_LADDER_INFO"), 0, 0, 3, races.Length, newTrack);
                break;
            }
            case TierNode.ItemType.Boss:
            {
                SetStageBossInfo();
                break;
            }
            default:
                ShowContent(false);
                break;
        }
    }
    
    public Camera camera;
    public Camera iconsCamera;
    public CareerMap careerMap;
	public BravoText tierText;
	public exSprite[] scrollDots;
	
    public GameObject difficultyNode;
    public exSprite[] difficultyDots;

    public GameObject warningsNode;
    public GameObject warningSpeed;
    public GameObject warningAcceleration;
    public GameObject warningHandling;

	public BravoText lockedText;

	public BoundingBoxButton gobutton;

    public exSprite stageSpriteBG;
    public exSprite stageSprite;

    public GameObject bossNode;
    public Transform bossPivot;

    public BravoText raceTitleTxt;
    public BravoText raceDescriptionTxt;
	public BravoText rewardTxt;
    public BravoText reward2Txt;

    public TrackSelector trackSelector;

    public BoundingBoxButton simulateButton;

    public GameObject rightBarContent;

    public GameObject wavesEffect;

    public int currentTier;

    public bool skipHardRaceWarning;

    /// <summary>
    /// Starts or stops the wave particles, including child systems, and shows or hides the
    /// right-hand panel together, so the effect only plays while details are shown.
    /// </summary>
    public void ShowContent(bool _enable)
    {
        if (_enable)
        {
            wavesEffect.particleSystem.Play(true);
        }
        else
        {
            wavesEffect.particleSystem.Stop(true);
        }
        rightBarContent.SetActive(_enable);
    }

    /// <summary>
    /// Returns a level from 0 to 3 by comparing stat sums. The formula is ((cpuSum - playerSum +
    /// 0.2) / 0.1) - 0.1, clamped to [0, 3] and floored. With a player sum of 1.5, a CPU sum of 1.6
    /// gives 2.9 and level 2. An equal sum gives 1.9 and level 1. A CPU sum of 1.3 or lower clamps
    /// to 0.
    /// </summary>
    int GetDifficulty(Blackboard.ScenarioType _category, Blackboard.RaceConfig.CPUSettings _cpu)
    {
        Blackboard.RaceConfig.CPUSettings playerCarSpecs = TRN2Utils.GetCarSpecs(_category);
        float playerDiff = (playerCarSpecs.speed + playerCarSpecs.accel + playerCarSpecs.stiffness);
        float difficulty = (_cpu.speed + _cpu.accel + _cpu.stiffness);
        float errorRange = 0.1f;
        float normalizedDif = Mathf.Clamp((difficulty - playerDiff + errorRange * 2) / errorRange - 0.1f, 0.0f, 3.0f);

        return Mathf.FloorToInt(normalizedDif);
    }

	/// <summary>
	/// Fills the panel for the category's current boss. currentTrack becomes the saved bossStage,
	/// so bossStage must be below the number of boss races, which OnSimulateClicked respects by
	/// closing the panel once bosses run out. The method also stores the boss handicap and warnings
	/// and hides the track selector, since a boss has a single stage.
	/// </summary>
	void SetStageBossInfo()
	{	
        currentTrack = Blackboard.Instance.saveGame.careerProgression.GetTierProgression(currentTier).Get(currentRaceCategory).bossStage;

		CareerDef.BossRace.Race[] bossRaces = Blackboard.Instance.careerDef.tier[currentTier].tierRaces[(int)currentRaceCategory].bossRaces.races;

        Blackboard.RaceConfig.CPUSettings playerCarSpecs = TRN2Utils.GetCarSpecs(currentRaceCategory);
        Blackboard.Instance.raceConfig.handicapSettings = GetBossHandicap(bossRaces[currentTrack].cpuSettings, playerCarSpecs);

        bossNode.SetActive(true);
        stageSprite.gameObject.SetActive(false);
        stageSpriteBG.SetSprite(stageSpriteBG.atlas, stageSpriteBG.atlas.GetIndexByName("carrer_circle_icon_red"));
        // Removes any boss sprite left from an earlier click before a new one is attached. Unity's
        // Object.Destroy takes effect at the end of the frame, not immediately.
        foreach (Transform child in bossPivot) Object.Destroy(child.gameObject);
        {
            exSprite bossSprite = CharacterPopUp.GetBossSprite(currentRaceCategory, currentTier);
            bossSprite.transform.parent = bossPivot;
            bossSprite.transform.localPosition = Vector3.zero;
            bossSprite.transform.localScale = Vector3.one;
            // The boss sprite is moved to the HUD layer with its children so the HUD-facing camera
            // renders it with the other panel elements.
            TRN2Utils.ChangeLayerRecursively(bossSprite.gameObject, LayerMask.NameToLayer("HUD"));
            {
                string[] text = new string[] { "F1_BOSS_TITLE", "OFFROAD_BOSS_TITLE", "BOAT_BOSS_TITLE" };
                // The title shows the 1-based boss number over the total. With bossStage 1 of 3
                // bosses, it shows the title followed by "2/3".
                raceTitleTxt.SetText(LocalizationManager.getInstance().GetText(text[(int)currentRaceCategory]) + " " + (currentTrack + 1) + "/" + bossRaces.Length);
                {
                    string[] infoText = new string[] { "F1_BOSS_INFO", "F1_BOSS_INFO", "F1_BOSS_INFO" };
                    raceDescriptionTxt.SetKey(LocalizationManager.getInstance().GetText(infoText[(int)currentRaceCategory]));
                    rewardTxt.gameObject.SetActive(bossRaces[currentTrack].reward != 0);
                    rewardTxt.SetText(string.Empty + bossRaces[currentTrack].reward);
                    reward2Txt.gameObject.SetActive(bossRaces[currentTrack].reward2 != 0);
                    reward2Txt.SetText(string.Empty + bossRaces[currentTrack].reward2);

                    warningsNode.SetActive(true);
                    
                    SetWarnings(playerCarSpecs, bossRaces[currentTrack].cpuSettings);

                    trackSelector.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Shared panel filler for regular items. It switches the icon from boss art to a stage sprite,
    /// sets texts and rewards, and shows the warnings unless _difficulty is -1. It opens the track
    /// selector only when _numStages is above zero. _selectedStage indexes the ladder races of
    /// currentTier and currentRaceCategory, so it must be in range whenever warnings or stages are
    /// requested.
    /// </summary>
    void SetStageInfo(string _stageSpriteColor, string _stageSprite, string _raceTitle, string _raceDescription, int _reward, int _reward2, int _difficulty, int _numStages, int _selectedStage)
    {
        bossNode.SetActive(false);
        stageSprite.gameObject.SetActive(true);

        stageSpriteBG.SetSprite(stageSpriteBG.atlas, stageSpriteBG.atlas.GetIndexByName(_stageSpriteColor));

        stageSprite.SetSprite(stageSprite.atlas, stageSprite.atlas.GetIndexByName(_stageSprite));

        raceTitleTxt.SetText(_raceTitle);
        raceDescriptionTxt.SetText(_raceDescription);

        rewardTxt.gameObject.SetActive(_reward != 0);
        rewardTxt.SetText(string.Empty + _reward);
        reward2Txt.gameObject.SetActive(_reward2 != 0);
        reward2Txt.SetText(string.Empty + _reward2);

        warningsNode.SetActive(_difficulty != -1);

        if (_difficulty != -1)
        {
            Blackboard.RaceConfig.CPUSettings playerCarSpecs = TRN2Utils.GetCarSpecs(currentRaceCategory);
            Blackboard.RaceConfig.CPUSettings cpu = Blackboard.Instance.careerDef.tier[currentTier].tierRaces[(int)currentRaceCategory].ladderRaces.races[_selectedStage].cpuSettings;
            SetWarnings(playerCarSpecs, cpu);
        }

        // When stages exist, the selector is told the total, the initial pick and the saved
        // progress. OnStageSelectionChanged is then called directly so currentTrack, the handicap
        // and the rewards match the initial pick even if the selector raises no event.
        trackSelector.gameObject.SetActive(_numStages > 0);
        
        if (_numStages > 0)
        {
            trackSelector.SetNumStages(_numStages, _selectedStage, Blackboard.Instance.saveGame.careerProgression.GetTierProgression(currentTier).Get(currentRaceCategory).raceSeriesStage);
            OnStageSelectionChanged(_selectedStage);
        }
    }

    /// <summary>
    /// Starts the selected item. Multiplayer only records the career settings and switches state.
    /// Daily, ladder and boss races need at least one fuel unit; without one, the fuel pop-up
    /// opens. For ladder and boss races, fuel is consumed only when the scene actually loads, so
    /// choosing Improve or Cancel in the hard-race pop-up keeps the fuel.
    /// </summary>
    public void OnGoClicked(BoundingBoxButton _goButton)
    {
        CareerDef.Tier tier = Blackboard.Instance.careerDef.tier[currentTier];
        Blackboard.RaceConfig.CPUSettings playerCarSpecs = TRN2Utils.GetCarSpecs(currentRaceCategory);

		switch (currentRaceType)
        {
            case TierNode.ItemType.Multiplayer:
                Blackboard.Instance.raceConfig.careerSettings.Set(currentTier, currentRaceType, currentTrack);
                ChangeState(owner.stateAssynchMultiplayer);
                break;
            case TierNode.ItemType.DailyRace:
                if (Blackboard.Instance.gasMeter.GetNumUnits() > 0)
                {
                    // Daily races spend fuel, count the race and save right away, before any
                    // circuit is loaded.
                    Blackboard.Instance.gasMeter.Consume();
                    Blackboard.Instance.saveGame.careerProgression.dailyRacesInfo.Increase();
                    Blackboard.Instance.Save();

					Blackboard.Instance.raceConfig.careerSettings.Set(currentTier, currentRaceType, currentTrack);
					
                    Blackboard.Instance.raceConfig.Set(0, false, 2, 8, Blackboard.GameMode.Championship);

                    TRN2Utils.LoadRandomCircuit();

					// The flag is static on MenuState2 and is also set on every race launch below.
					MenuState2.jumpToMap = true;
                }
                else
                {
                    CharacterPopUp.ShowFuelPopUp(Blackboard.Instance.gasMeter, () => {});
                }
                break;
            case TierNode.ItemType.Race:
				if (Blackboard.Instance.gasMeter.GetNumUnits() > 0)
                {
                    CareerDef.LadderRace.RaceSet raceSet = tier.tierRaces[(int)currentRaceCategory].ladderRaces.races[currentTrack];
                    // The opponents' CPU settings are taken from the selected stage before raceSet
                    // may be replaced below. A replaced set therefore changes only the circuits,
                    // and the hard-race check further down then tests the replacement's settings.
                    Blackboard.Instance.raceConfig.cpuSettings = raceSet.cpuSettings;

					Blackboard.Instance.raceConfig.careerSettings.Set(currentTier, currentRaceType, currentTrack);
                    
                    // Replaying a stage other than the current frontier stage draws its circuit
                    // from a random tier between 0 and currentTier, and from a random stage of
                    // that tier below that tier's saved progress.
                    if (currentTrack != Blackboard.Instance.saveGame.careerProgression.GetTierProgression(currentTier).Get(currentRaceCategory).raceSeriesStage)
                    {
                        int revengeTier = Random.Range(0, currentTier + 1);
                        int revengetierStage = Blackboard.Instance.saveGame.careerProgression.GetTierProgression(revengeTier).Get(currentRaceCategory).raceSeriesStage;
                        revengetierStage = Random.Range(0, revengetierStage);
                        raceSet = Blackboard.Instance.careerDef.tier[revengeTier].tierRaces[(int)currentRaceCategory].ladderRaces.races[revengetierStage];
                    }

                    // One of the set's circuits is chosen at random, and its stage entry supplies
                    // the circuit index and scene to load.
                    CareerDef.Circuit circuit = raceSet.circuits[Random.Range(0, raceSet.circuits.Length)];
                    
                    StagesDef2.StageDef stage = Blackboard.Instance.stagesDef2.GetStage(currentRaceCategory, circuit.stage);
                    Blackboard.Instance.raceConfig.Set(stage.circuitIndex, circuit.mirrored, 2, 8, Blackboard.GameMode.Championship);
                    
                    if (!raceSet.cpuSettings.LessEqual(playerCarSpecs))
                    {
                        CharacterPopUp.ShowCharacterPopUp3Buttons(CharacterPopUp.Character.Mechanic, "MESSAGE_HARD_RACE_LADDER", "OPTION_IMPROVE", "OPTION_RACE", "OPTION_CANCEL", () => {
                            string part; int partIdx;
                            TRN2Utils.GetBestNextPiece(currentRaceCategory, out part, out partIdx);
                            owner.GoToShop(currentRaceCategory, part, partIdx);
                        }, () => {
                            Blackboard.Instance.gasMeter.Consume();

                            SceneLoader.LoadScene(string.Empty + stage.scene);
                            MenuState2.jumpToMap = true;
                        }, () => { }, 0);
                    }
                    else
                    {
                        Blackboard.Instance.gasMeter.Consume();

                        SceneLoader.LoadScene(string.Empty + stage.scene);
                        MenuState2.jumpToMap = true;
                    }
				} else CharacterPopUp.ShowFuelPopUp(Blackboard.Instance.gasMeter, () => {});
                break;
            case TierNode.ItemType.Boss:
                if (Blackboard.Instance.gasMeter.GetNumUnits() > 0)
                {
                    // The boss race is looked up from the saved bossStage directly, not from
                    // currentTrack, though SetStageBossInfo made the two equal.
                    CareerDef.BossRace.Race raceSet = tier.tierRaces[(int)currentRaceCategory].bossRaces.races[Blackboard.Instance.saveGame.careerProgression.GetTierProgression(currentTier).Get(currentRaceCategory).bossStage];
                    Blackboard.Instance.raceConfig.cpuSettings = raceSet.cpuSettings;

					Blackboard.Instance.raceConfig.careerSettings.Set(currentTier, currentRaceType, Blackboard.Instance.saveGame.careerProgression.GetTierProgression(currentTier).Get(currentRaceCategory).bossStage);

                    StagesDef2.StageDef stage = Blackboard.Instance.stagesDef2.GetStage(currentRaceCategory, raceSet.circuit.stage);
                    // The fourth argument is 2 here where ladder and daily races pass 8.
                    Blackboard.Instance.raceConfig.Set(stage.circuitIndex, raceSet.circuit.mirrored, 2, 2, Blackboard.GameMode.Championship);
                    // The first CPU car is renamed with a localized key built from the tier and
                    // category numbers, for example tier 1, category 2 gives
                    // "BOSS_MSG_TIER_1_CATEGORY_2_NAME". It also gets the boss car.
                    Blackboard.Instance.raceConfig.CPUCars[0].name = LocalizationManager.getInstance().GetText("BOSS_MSG_TIER_" + currentTier + "_CATEGORY_" + (int)currentRaceCategory + "_NAME");
                    Blackboard.Instance.raceConfig.CPUCars[0].carConfig = TRN2Utils.GetBossCar(currentTier, currentRaceCategory);

                    // skipHardRaceWarning lets the boss race start without the Improve, Race or
                    // Cancel pop-up even when the boss outclasses the player.
                    if (!raceSet.cpuSettings.LessEqual(playerCarSpecs) && !skipHardRaceWarning)
                    {
                        CharacterPopUp.ShowCharacterPopUp3Buttons(CharacterPopUp.Character.Mechanic, "MESSAGE_HARD_RACE", "OPTION_IMPROVE", "OPTION_RACE", "OPTION_CANCEL", () => {
                            string part; int partIdx;
                            TRN2Utils.GetBestNextPiece(currentRaceCategory, out part, out partIdx);
                            owner.GoToShop(currentRaceCategory, part, partIdx);
                        }, () => {
                            Blackboard.Instance.gasMeter.Consume();

                            SceneLoader.LoadScene(string.Empty + stage.scene);
                            MenuState2.jumpToMap = true;
                        }, () => { }, 0);
                    }
                    else
                    {
                        Blackboard.Instance.gasMeter.Consume();

                        SceneLoader.LoadScene(string.Empty + stage.scene);
                        MenuState2.jumpToMap = true;
                    }
                }
                else CharacterPopUp.ShowFuelPopUp(Blackboard.Instance.gasMeter, () => { });
                break;
            default:
				CharacterPopUp.ShowCharacterPopUp(CharacterPopUp.Character.Mechanic, "We are still working on this feature, sorry about that. Stay tunned for next builds!", delegate { });
                break;
		}
	}
	
	/// <summary>
	/// Debug shortcut that resolves the selected item without racing. It spends one unit from the
	/// matching fuel meter and pays the rewards shown on the panel. For a win it advances progress,
	/// where a win means the opponent's CPU settings are LessEqual to the player's car; a loss pays
	/// nothing. It then refreshes the map node, reopens or closes the panel and saves.
	/// </summary>
	public void OnSimulateClicked(BoundingBoxButton _button)
	{
		CareerDef.Tier tier = Blackboard.Instance.careerDef.tier[currentTier];
        Blackboard.RaceConfig.CPUSettings playerCarSpecs = TRN2Utils.GetCarSpecs(currentRaceCategory);

        // Multiplayer draws on its own fuel meter; every other item type uses the normal one.
        GasMeter gasMeter = currentRaceType != TierNode.ItemType.Multiplayer ? Blackboard.Instance.gasMeter : Blackboard.Instance.multiplayerGasMeter;

        if (gasMeter.GetNumUnits() > 0)
        {
            gasMeter.Consume();

            // The rewards are read back from the panel labels, which always hold a number because
            // hidden labels are still written with the value 0.
            int reward = int.Parse(rewardTxt.GetText());
            int reward2 = int.Parse(reward2Txt.GetText());

            switch (currentRaceType)
            {
                case TierNode.ItemType.Multiplayer:
                    break;
                case TierNode.ItemType.DailyRace:
                    Blackboard.Instance.saveGame.careerProgression.dailyRacesInfo.Increase();
                    break;
                case TierNode.ItemType.Race:
                    {
                        if (tier.tierRaces[(int)currentRaceCategory].ladderRaces.races[currentTrack].cpuSettings.LessEqual(playerCarSpecs))
                        {
                            SaveGame.CareerProgression.TierProgression.CategoryProgression baseRaceSeries = Blackboard.Instance.saveGame.careerProgression.GetTierProgression(currentTier).Get(currentRaceCategory);
                            // Progress moves forward by at most one, and only when the won stage
                            // is at or beyond the frontier. With raceSeriesStage 2, winning track
                            // 2 gives max(2, min(3, 3)) = 3, while winning track 0 gives max(2,
                            // min(3, 1)) = 2, so nothing changes.
                            baseRaceSeries.raceSeriesStage = Mathf.Max(baseRaceSeries.raceSeriesStage, Mathf.Min(baseRaceSeries.raceSeriesStage + 1, currentTrack + 1));
                        }
                        else
                        {
                            reward = 0;
                            reward2 = 0;
                        }
                        break;
                    }
                case TierNode.ItemType.Boss:
                    {
                        if (tier.tierRaces[(int)currentRaceCategory].bossRaces.races[currentTrack].cpuSettings.LessEqual(playerCarSpecs))
                        {
                            Blackboard.Instance.saveGame.careerProgression.GetTierProgression(currentTier).Get(currentRaceCategory).bossStage++;
                        }
                        else
                        {
                            reward = 0;
                            reward2 = 0;
                        }
                        break;
                    }
            }

            Blackboard.Instance.saveGame.money += reward;
            Blackboard.Instance.saveGame.money2 += reward2;
            
            careerMap.tierNodes[currentTier].Refresh();

            // The panel closes when the last boss of the category has been beaten or the daily
            // race index has passed 2. Otherwise the same item is re-clicked so the panel shows
            // the updated stage, rewards and handicap.
            if ((currentRaceType == TierNode.ItemType.Boss && Blackboard.Instance.saveGame.careerProgression.GetTierProgression(currentTier).Get(currentRaceCategory).bossStage >= Blackboard.Instance.careerDef.tier[currentTier].tierRaces[(int)currentRaceCategory].bossRaces.races.Length) ||
                (currentRaceType == TierNode.ItemType.DailyRace && Blackboard.Instance.saveGame.careerProgression.dailyRacesInfo.GetRaceIndex() > 2))
            {
                ShowContent(false);
            }
            else
            {
                OnItemClicked(currentTier, currentRaceCategory, currentRaceType, _button.transform);
            }

            Blackboard.Instance.Save();
        }
        else
        {
            CharacterPopUp.ShowFuelPopUp(gasMeter, () => { });
        }
	}

    public BoundingBoxButton speedButton;
    public BoundingBoxButton accelerationButton;
    public BoundingBoxButton handlingButton;

    /// <summary>
    /// Averages the three stats into one number. Speed 0.6, accel 0.3 and stiffness 0.3 give 0.4.
    /// </summary>
    public static float HandicapToFloat(Blackboard.RaceConfig.CPUSettings _settings)
    {
        return (_settings.speed + _settings.accel + _settings.stiffness) / 3f;
    }

    /// <summary>
    /// Opponent settings from the last SetWarnings call, shown by the stat pop-up in OnSpecClicked.
    /// </summary>
    Blackboard.RaceConfig.CPUSettings cpuWarningSettings;
    
	/// <summary>
	/// Places the player on the ladder and aims the handicap at the selected stage. If the player's
	/// average is clearly below stage 0, fixed values (CPU 8, offset 10) are used. Otherwise
	/// nearestStageId interpolates between the last stage that is LessEqual to the player and the
	/// first stage that is not. If every stage passes, nearestStageId stays at the stage count.
	/// </summary>
	public static Blackboard.RaceConfig.HandicapSettings GetHandicap(Blackboard.RaceConfig.CPUSettings[] _racesCPU, Blackboard.RaceConfig.CPUSettings _playerSetttings, int _selectedIdx)
    {
        int targetCPU; float handicapOffset;
        if (HandicapToFloat(_playerSetttings) < HandicapToFloat(_racesCPU[0]) && !Mathf.Approximately(HandicapToFloat(_playerSetttings), HandicapToFloat(_racesCPU[0])))
        {
            UnityEngine.Debug.Log("Unable to calculate handicap");
            targetCPU = 8;
            handicapOffset = 10.0f;
        }
        else
        {
            float nearestStageId = _racesCPU.Length;
            for (int i = 1; i < _racesCPU.Length; i++)
            {
                if (!(_racesCPU[i]).LessEqual(_playerSetttings))
                {
                    // With averages of 0.45 and 0.55 for stages 1 and 2 and a player average of
                    // 0.5, where stage 2 is the first to fail, this gives 1 + 0.05 / 0.1 = 1.5.
                    nearestStageId = i - 1 + ((HandicapToFloat(_playerSetttings) - HandicapToFloat(_racesCPU[i - 1])) / (HandicapToFloat(_racesCPU[i]) - HandicapToFloat(_racesCPU[i - 1])));
                    break;
                }
            }

            // When the player already reaches the selected stage, the first CPU is targeted with
            // an offset that falls 1 per 0.008 of average lead. A lead of 0.05 gives -5 - 6.25 =
            // -11.25.
            if (nearestStageId > _selectedIdx || Mathf.Approximately(nearestStageId, _selectedIdx))
            {
                targetCPU = 0;
                handicapOffset = -5.0f - (HandicapToFloat(_playerSetttings) - HandicapToFloat(_racesCPU[_selectedIdx])) / 0.008f;
            }
            else
            {
                int cpusPerStage = 4;
                // Otherwise the gap is measured in quarter stages. With nearestStageId 1.6 and
                // stage 2 selected, the difference is 0.4 / 0.25 = 1.6, so targetCPU is 1 and the
                // offset is 0.6 * 6 - 3 = 0.6. Offsets on this branch stay within [-3, 3).
                float difference = (_selectedIdx - nearestStageId) / (1f / cpusPerStage);

                targetCPU = Mathf.FloorToInt(difference);
                handicapOffset = (difference - targetCPU) * 6.0f - 3.0f;
            }
        }

        Blackboard.RaceConfig.HandicapSettings handicapSettings = new Blackboard.RaceConfig.HandicapSettings();
        handicapSettings.targetCPU = targetCPU;
        handicapSettings.handicapOffset = handicapOffset;
        handicapSettings.hardPathOffset = handicapOffset;
        handicapSettings.minHandicap = -0.3f;
        handicapSettings.maxHandicap = 0.3f;
        return handicapSettings;
    }

    /// <summary>
    /// The boss handicap always targets CPU 0. Its base is -3 when the boss is LessEqual to the
    /// player and +3 otherwise, and it falls by 1 per 0.008 of player average lead. A lead of 0.04
    /// gives -3 - 5 = -8, and a deficit of 0.04 on an outclassing boss gives 3 + 5 = 8. The limits
    /// are ±0.4, against ±0.3 for ladder races.
    /// </summary>
    public static Blackboard.RaceConfig.HandicapSettings GetBossHandicap(Blackboard.RaceConfig.CPUSettings _CPUsettings, Blackboard.RaceConfig.CPUSettings _playerSetttings)
    {
        float handicapOffset = 10.0f;
        if (_CPUsettings.LessEqual(_playerSetttings))
        {
            handicapOffset = -3.0f - (HandicapToFloat(_playerSetttings) - HandicapToFloat(_CPUsettings)) / 0.008f;
        }
        else
        {
            handicapOffset =  3.0f - (HandicapToFloat(_playerSetttings) - HandicapToFloat(_CPUsettings)) / 0.008f;
        }
        Blackboard.RaceConfig.HandicapSettings handicapSettings = new Blackboard.RaceConfig.HandicapSettings();
        handicapSettings.targetCPU = 0;
        handicapSettings.handicapOffset = handicapOffset;
        handicapSettings.hardPathOffset = handicapOffset;
        handicapSettings.minHandicap = -0.4f;
        handicapSettings.maxHandicap = 0.4f;
        return handicapSettings;
    }

    /// <summary>
    /// Reverses Enter: it restores the bottom bars, sends the camera back to the menu camera,
    /// reparents the icons camera under the career camera and removes every handler Enter added.
    /// </summary>
    public override void Exit()
	{
		base.Exit();
        owner.bottomBar.gameObject.SetActive(true);

		owner.cameraManager.MoveToTarget(owner.menuCamera.camera, 1);
        iconsCamera.transform.parent = camera.transform;

        careerMap.onTierChanged -= OnTierChanged;
        careerMap.onItemClicked -= OnItemClicked;
        speedButton.onTouch -= OnSpecClicked;
        accelerationButton.onTouch -= OnSpecClicked;
        handlingButton.onTouch -= OnSpecClicked;
        trackSelector.onSelectionChanged -= OnStageSelectionChanged;
        gobutton.onTouch -= OnGoClicked;
		
		owner.barBottom.Show();
    }
}
