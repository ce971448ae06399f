/*
 * Drives the career map. Map writes a save changed by _edit, opens the main menu, touches Career
 * and waits. Each test then touches named controls and checks the race configuration, the fuel
 * meter and the loaded scene.
 */
using UnityEngine;
using Xunit;

public class CareerTests
{
	static void Map(System.Action<SaveGame> _edit)
	{
		TestGame.MainMenu(_edit);
		TestGame.Touch("Career");
		Host.Wait(1);
	}

	static void Touch(string _name)
	{
		TestGame.Touch(_name);
	}

	[Fact]
	public void GoOnALadderRaceWithFuelConfiguresTheRaceAndLoadsItsTrack()
	{
		Map(_s => { });
		// Fuel before Go: starting a race takes one unit, both in memory and in savegame.json.
		int fuel = Blackboard.Instance.gasMeter.GetNumUnits();
		Touch("F1Race");
		Touch("Go");
		Host.Wait(1);
		Assert.StartsWith("track_F1", Application.loadedLevelName);
		Blackboard.RaceConfig config = Blackboard.Instance.raceConfig;
		Assert.Equal(Blackboard.GameMode.Career, config.gameMode);
		Assert.Equal(TierNode.ItemType.Race, config.careerSettings.tierItem);
		Assert.Equal(8, config.nCars);
		Assert.Equal(fuel - 1, Blackboard.Instance.gasMeter.GetNumUnits());
		Assert.Equal(fuel - 1, DataStore.Load<SaveGame>(DataStore.persistentDataPath + "/savegame.json").gasMeter.units);
	}

	[Fact]
	public void GoWithoutFuelOpensTheFuelPopUpAndStaysOnTheMap()
	{
		// No units, and charging started just now, so Go finds the meter empty and opens FuelPopUp
		// instead of loading a track.
		Map(_s => { _s.gasMeter.units = 0; _s.gasMeter.chargeStart = System.DateTime.Now.Ticks; _s.nTimesFuelPopUpShown = 1; });
		Touch("F1Race");
		Touch("Go");
		Assert.Equal("main_menu", Application.loadedLevelName);
		Assert.NotNull(Object.FindObjectOfType<FuelPopUp>());
	}

	[Fact]
	public void ALadderOfFewerRacesThanTheBossSeriesShowsItsOwnRaceAfterTheBoss()
	{
		Map(_s => _s.careerProgression.GetTierProgression(0).Get(Blackboard.ScenarioType.F1).bossStage = 1);
		CareerDef.LadderRace ladder = Blackboard.Instance.careerDef.tier[0].tierRaces[(int)Blackboard.ScenarioType.F1].ladderRaces;
		// The ladder is cut to a single race while the boss stage is 1. Selecting that race after
		// the boss must throw nothing and show its reward.
		ladder.races = new[] { ladder.races[0] };
		Touch("F1Boss");
		Touch("F1Race");
		Assert.Empty(Engine.exceptions);
		Assert.Equal(ladder.races[0].reward.ToString(), Object.FindObjectOfType<MenuState2>().stateCareer.rewardTxt.GetText());
	}

	[Fact]
	public void ARaceHarderThanTheCarAsksBeforeItStarts()
	{
		Map(_s => { });
		Touch("F1Boss");
		// Go on the boss first asks on the menu. buttonCenter answers, and then the boss race
		// loads with two cars.
		Touch("Go");
		Assert.Equal("main_menu", Application.loadedLevelName);
		Touch("buttonCenter");
		Host.Wait(1);
		Assert.StartsWith("track_F1", Application.loadedLevelName);
		Assert.Equal(TierNode.ItemType.Boss, Blackboard.Instance.raceConfig.careerSettings.tierItem);
		Assert.Equal(2, Blackboard.Instance.raceConfig.nCars);
	}
}
