/*
 * Drives the node for one career tier: it wires the ladder, boss, daily and multiplayer buttons
 * and raises onItemClicked with a category and item type. Refresh writes progress labels, coloured
 * red or green by comparing each race's required CPU settings with the player's car specs. When
 * autoSelect is on, enabling the node picks one button on the next frame. Update refreshes again
 * when the next daily reset passes and shows a countdown once the daily races are done.
 */
using System;
using UnityEngine;

public class TierNode : MonoBehaviour
{
    /// <summary>
    /// When true, OnEnable picks a button automatically.
    /// </summary>
    public bool autoSelect = true;

    /// <summary>
    /// Index into careerDef.tier and into the save's tier progression.
    /// </summary>
    public int tier;

    public enum ItemType
    {
        Race,
        Boss,
        DailyRace,
        Multiplayer
    }

    public BoundingBoxButton F1Race;
    public BoundingBoxButton F1Boss;                
    public BoundingBoxButton OffroadRace;
    public BoundingBoxButton OffroadBoss;           
    public BoundingBoxButton BoatRace;
    public BoundingBoxButton BoatBoss;              
    public BoundingBoxButton DailyRace;
	public BoundingBoxButton Multiplayer;
    
	public BravoText F1Progression;		
	public BravoText OffroadProgression;	
	public BravoText BoatProgression;	
	
    public BravoText F1BossProgression;
    public BravoText OffroadBossProgression;                        
    public BravoText BoatBossProgression;
	public BravoText DailyProgression;
    
    /// <summary>
    /// Carries the scenario category, the kind of entry and the button transform; daily and
    /// multiplayer entries always report F1 as the category.
    /// </summary>
    public delegate void OnItemClicked(Blackboard.ScenarioType _category, ItemType _type, Transform _transform);
    public event OnItemClicked onItemClicked;

    /// <summary>
    /// Time of the next daily reset, set by Refresh's next-frame callback; until that runs it holds
    /// the default DateTime, so Update sees a negative span and calls Refresh again.
    /// </summary>
    DateTime nextDailyRace;

    void Start()
    {
		F1Race.onTouch                  += OnButtonClicked;
		F1Boss.onTouch                  += OnButtonClicked;

		OffroadRace.onTouch             += OnButtonClicked;
		OffroadBoss.onTouch             += OnButtonClicked;

		BoatRace.onTouch                += OnButtonClicked;
		BoatBoss.onTouch                += OnButtonClicked;

		DailyRace.onTouch               += OnButtonClicked;
		Multiplayer.onTouch             += OnButtonClicked;
        
        // Labels are filled once at start; Update calls Refresh again after each daily reset.
        Refresh();
    }

    

    public void OnEnable()
    {
        if (autoSelect)
        {
            //We need this in order to give time to the refresh the races being displayed
            TRN2Utils.DoOnNextFrame(this, () =>
                {
                    //If multiplayer is enabled and we have mp fuel and tank on the most part, select multiplayer first
                    if(Blackboard.Instance.saveGame.multiplayerEnabled && Blackboard.Instance.multiplayerGasMeter.GetNumUnits() > 0 && Blackboard.Instance.gasMeter.GetNumUnits() == 0)
                    {
                        // Multiplayer wins first only when it is enabled, has fuel, and the main
                        // meter is empty.
                        OnButtonClicked(Multiplayer);
                        return;
                    }
                    else
                    {
                        //Get the actual tier
                        SaveGame.CareerProgression.TierProgression actualTier = Blackboard.Instance.saveGame.careerProgression.GetTierProgression(tier);
                        
                        //Get the boss race with the least stars where you have the correct car specs
                        {
                            //Store the progression of boss we are at
                            int stage = int.MaxValue;
                            // Picks the category whose next boss race is earliest among those
                            // within range and affordable; the strict less-than keeps the first
                            // category on ties, e.g. stages F1 2, DIRT 1, WATER 1 choose DIRT.
                            int index = -1;

                            // The button arrays below are indexed by (int)category, so their order
                            // must match the categories this loop visits below 3.
                            for(Blackboard.ScenarioType category = Blackboard.ScenarioType.F1; (int)category < 3; ++category)
                            {
                                //Get the vehicle spec
                                Blackboard.RaceConfig.CPUSettings carSpecs = TRN2Utils.GetCarSpecs(category);
                                
                                    //The race to pick
                                CareerDef.BossRace.Race[] careerDefRaces = Blackboard.Instance.careerDef.tier[tier].tierRaces[(int)category].bossRaces.races;
                                int raceToBeDone = actualTier.Get(category).bossStage;
                                
                                // A stage equal to the array length means every boss race in that
                                // category is done, so it is skipped.
                                if(raceToBeDone < careerDefRaces.Length && careerDefRaces[raceToBeDone].cpuSettings.LessEqual(carSpecs) && raceToBeDone < stage)
                                {
                                    stage = raceToBeDone;
                                    index = (int)category;
                                }
                            }
                            //Means we have found a boss race
                            if(index != -1)
                            {
                                // The array order matches the category index the loop stored.
                                OnButtonClicked(new BoundingBoxButton[]{F1Boss, OffroadBoss, BoatBoss}[index]);
                                return;
                            }
                        }
                        
                        //Get the ladder with the least stars where you have the correct car specs
                        {
                            //Store the progression of ladder we are at
                            int stage = int.MaxValue;
                            int index = -1;
                               
                            for(Blackboard.ScenarioType category = Blackboard.ScenarioType.F1; (int)category < 3; ++category)
                            {
                                //Get the vehicle spec
                                Blackboard.RaceConfig.CPUSettings carSpecs = TRN2Utils.GetCarSpecs(category);
                                
                                //The race to pick
                                CareerDef.LadderRace.RaceSet[] careerDefRaces = Blackboard.Instance.careerDef.tier[tier].tierRaces[(int)category].ladderRaces.races;
                                int raceToBeDone = actualTier.Get(category).raceSeriesStage;
                                
                                // Same rule as for bosses, but applied to the ladder series stage.
                                if(raceToBeDone < careerDefRaces.Length && careerDefRaces[raceToBeDone].cpuSettings.LessEqual(carSpecs) && raceToBeDone < stage)
                                {
                                    stage = raceToBeDone;
                                    index = (int)category;
                                }
                            }
                            //Means we have found a ladder race
                            if(index != -1)
                            {
                                OnButtonClicked(new BoundingBoxButton[]{F1Race, OffroadRace, BoatRace}[index]);
                                return;
                            }
                        }

						//Select daily races if they are enabled and not all of them are done
						if(Blackboard.Instance.saveGame.dailyRacesEnabled && Blackboard.Instance.saveGame.careerProgression.dailyRacesInfo.GetRaceIndex() < 3) 
						{
							OnButtonClicked(DailyRace);
                            return;
						}

                        //Final fall back
                        {
                            // Range with int arguments excludes the upper bound, so this picks one
                            // of the three ladder buttons.
                            OnButtonClicked(new BoundingBoxButton[]{F1Race, OffroadRace, BoatRace}[UnityEngine.Random.Range(0,3)]);
                        }
                    }
                });
        }
    }

	public void Refresh()
	{

        CareerDef.Tier.TierRaces[] tierDef = Blackboard.Instance.careerDef.tier[tier].tierRaces;
        
        // The ladder and boss labels are filled only when the tier defines any races.
        if(tierDef.Length > 0)
        {
            SetLadderNode(F1Race, F1Progression, Blackboard.ScenarioType.F1);
            SetLadderNode(OffroadRace, OffroadProgression, Blackboard.ScenarioType.DIRT);
            SetLadderNode(BoatRace, BoatProgression, Blackboard.ScenarioType.WATER);

            SetBossNode(F1Boss, F1BossProgression, Blackboard.ScenarioType.F1);
            SetBossNode(OffroadBoss, OffroadBossProgression, Blackboard.ScenarioType.DIRT);
            SetBossNode(BoatBoss, BoatBossProgression, Blackboard.ScenarioType.WATER);
        }
        
		//Do this next frame as Blackboards are loaded on awake and they maybe changed by a tutorial
		TRN2Utils.DoOnNextFrame(Blackboard.Instance, () =>
		{
            //Multiplayer
			if(Blackboard.Instance.saveGame.multiplayerEnabled)
			{
				Tutorial.Enable(Multiplayer.transform);
			}
			else
			{
				Tutorial.Disable(Multiplayer.transform);
			}

            //Daily races
            nextDailyRace = Blackboard.Instance.saveGame.careerProgression.dailyRacesInfo.GetDateForNextDay();
            int raceIdx = Blackboard.Instance.saveGame.careerProgression.dailyRacesInfo.GetRaceIndex();
			if(!Blackboard.Instance.saveGame.dailyRacesEnabled || raceIdx >= 3) 
			{
				Tutorial.Disable(DailyRace.transform);
				DailyProgression.SetText(string.Empty);
                DailyRace.transform.Find("Daily_Stars").gameObject.SetActive(false);
			}
			else
			{
				Tutorial.Enable(DailyRace.transform);
				// The percent is truncated toward zero; for example, 2 of 3 races done gives 66%.
				DailyProgression.SetText(string.Empty + (int)((100f * raceIdx) / 3) + "%");
                DailyRace.transform.Find("Daily_Stars").gameObject.SetActive(true);
			}

		});
	}
	
    private void SetBossNode(BoundingBoxButton _node, BravoText _text, Blackboard.ScenarioType _category)
    {
        CareerDef.Tier.TierRaces[] TierDef = Blackboard.Instance.careerDef.tier[tier].tierRaces;
        
        //Get the actual tier
        SaveGame.CareerProgression.TierProgression actualTier = Blackboard.Instance.saveGame.careerProgression.GetTierProgression(tier);

        int raceToBeDone = actualTier.Get(_category).bossStage;
        
        CareerDef.BossRace.Race[] careerDefRaces = TierDef[(int)_category].bossRaces.races;
        
        // Equality means the last boss race in this category is done, so the node is hidden.
        if(raceToBeDone == careerDefRaces.Length)
        {
            _node.gameObject.SetActive(false);
        }
        else
        {
            // Progress is stages done over total, truncated; for example, stage 1 of 4 shows 25%.
            _text.SetText(string.Empty + (int)(raceToBeDone * 100f / careerDefRaces.Length) + "%");
                
            Blackboard.RaceConfig.CPUSettings raceSpecs = careerDefRaces[raceToBeDone].cpuSettings;
            Blackboard.RaceConfig.CPUSettings trnSpec = TRN2Utils.GetCarSpecs(_category);

            // The label turns red and the warning shows when the race's CPU settings are not all
            // within the car's specs.
            bool isRed = !raceSpecs.LessEqual(trnSpec);
                
            TRN2Utils.GetChild(_node.transform, "warning").gameObject.SetActive(isRed);
            _text.transform.GetComponent<EasyFontTextMesh>().FontColorTop = isRed? Color.red: Color.green;
            _text.transform.GetComponent<EasyFontTextMesh>().FontColorBottom = isRed? Color.red: Color.green;
        }
    }

    private void SetLadderNode(BoundingBoxButton _node, BravoText _text, Blackboard.ScenarioType _category)
    {
        CareerDef.Tier.TierRaces[] TierDef = Blackboard.Instance.careerDef.tier[tier].tierRaces;
        
        //Get the actual tier
        SaveGame.CareerProgression.TierProgression actualTier = Blackboard.Instance.saveGame.careerProgression.GetTierProgression(tier);
        
        int raceToBeDone = actualTier.Get(_category).raceSeriesStage;
        
        CareerDef.LadderRace.RaceSet[] careerDefRaces = TierDef[(int)_category].ladderRaces.races;

        // Clamping keeps a finished ladder on its last race; for example, stage 5 of 5 becomes
        // index 4 and shows "5/5".
        raceToBeDone = Mathf.Min(raceToBeDone, careerDefRaces.Length - 1);

        _text.SetText((raceToBeDone + 1).ToString() + "/" + careerDefRaces.Length);
        
        Blackboard.RaceConfig.CPUSettings raceSpecs = careerDefRaces[raceToBeDone].cpuSettings;
        Blackboard.RaceConfig.CPUSettings trnSpec = TRN2Utils.GetCarSpecs(_category);
        
        bool isRed = !raceSpecs.LessEqual(trnSpec);
        
        _text.transform.GetComponent<EasyFontTextMesh>().FontColorTop = isRed? Color.red: Color.green;
        _text.transform.GetComponent<EasyFontTextMesh>().FontColorBottom = isRed? Color.red: Color.green;
    }

    private void OnButtonClicked(BoundingBoxButton _button)
    {
        // Clicks do nothing while no listener is attached; any other button is ignored.
        if(onItemClicked != null)
        {
            if(_button == F1Race)
            {
                onItemClicked(Blackboard.ScenarioType.F1, ItemType.Race, _button.transform);
            }
            else if(_button == F1Boss)
            {
                onItemClicked(Blackboard.ScenarioType.F1, ItemType.Boss, _button.transform);
            }
            else if(_button == OffroadRace)
            {
                onItemClicked(Blackboard.ScenarioType.DIRT, ItemType.Race, _button.transform);
            }
            else if(_button == OffroadBoss)
            {
                onItemClicked(Blackboard.ScenarioType.DIRT, ItemType.Boss, _button.transform);
            }
            else if(_button == BoatRace)
            {
                onItemClicked(Blackboard.ScenarioType.WATER, ItemType.Race, _button.transform);
            }
            else if(_button == BoatBoss)
            {
                onItemClicked(Blackboard.ScenarioType.WATER, ItemType.Boss, _button.transform);
            }
            else if(_button == DailyRace)
            {
                onItemClicked(Blackboard.ScenarioType.F1, ItemType.DailyRace, _button.transform);
            }
            else if(_button == Multiplayer)
            {
                onItemClicked(Blackboard.ScenarioType.F1, ItemType.Multiplayer, _button.transform);
            }
        }  
    }

    void Update()
    {
        // A negative span means the reset time has passed, which triggers a Refresh.
        TimeSpan timespan = nextDailyRace - DateTime.Now;
        if(timespan.CompareTo(TimeSpan.Zero) < 0)
        {
            Refresh();
        }

        if (Blackboard.Instance.saveGame.dailyRacesEnabled && Blackboard.Instance.saveGame.careerProgression.dailyRacesInfo.GetRaceIndex() >= 3)
        {
            // While all daily races are done, the daily label shows the countdown to the next
            // reset; Hours is the 0 to 23 component.
            DailyProgression.SetText(string.Format("{0:00}:{1:00}:{2:00}", timespan.Hours, timespan.Minutes, timespan.Seconds));
        }
    }
    
    public Vector3 GetCenter()
    {
        // With no children, max and min stay at the float extremes, and their sum is zero, so the
        // result is the zero vector.
        Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        // Only direct children are visited; the result is the centre of their bounding box in
        // world space.
        foreach (Transform child in transform)
        {
            max = new Vector3(Mathf.Max(max.x, child.position.x), Mathf.Max(max.y, child.position.y), Mathf.Max(max.z, child.position.z));
            min = new Vector3(Mathf.Min(min.x, child.position.x), Mathf.Min(min.y, child.position.y), Mathf.Min(min.z, child.position.z));
        }
        return (max + min) * 0.5f;
    }

    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        // Draws a flat 1.24 by 1.24 green square at the centre in the editor.
        Gizmos.DrawWireCube(GetCenter(), new Vector3(1.24f, 0.01f, 1.24f));	
    }
}
