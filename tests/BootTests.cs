/*
 * Boots the game from a prepared data folder and checks which scene the boot ends in and which
 * parameters it stores. TestGame.Fresh prepares the folder, TestGame.Boot returns the loaded
 * scene's name, and the boot's gameParams.json is read back with DataStore.Load. WithTweaks points
 * the TRN2_tweaksFile environment variable at a tweaks file for one test and clears it afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void AFreshGameBootsIntoTheFirstRace()
	{
		TestGame.Fresh();
		// With no save written, the boot goes straight into a career race on track_F1_03, with
		// circuit 4, eight laps and only the player's car.
		Assert.Equal("track_F1_03", TestGame.Boot());
		Blackboard.RaceConfig config = Blackboard.Instance.raceConfig;
		Assert.Equal(4, config.circuitIdx);
		Assert.Equal(8, config.nLaps);
		Assert.Equal(1, config.nCars);
		Assert.Equal(Blackboard.GameMode.Career, config.gameMode);
		Assert.False(config.careerSettings.ignoreCareerSettings);
		Assert.True(File.Exists(DataStore.persistentDataPath + "/gameParams.json"));
	}

	[Fact]
	public void ASavePastTheTutorialBootsIntoTheMainMenu()
	{
		TestGame.Fresh();
		// Marking the main tutorial Done in the save is enough to boot into main_menu instead.
		TestGame.Save(SaveGame.TutorialInfo.MaintutorialState.Done);
		Assert.Equal("main_menu", TestGame.Boot());
	}

	[Fact]
	public void AnUnreadableTweaksFileStillEndsTheBoot()
	{
		WithTweaks(null, _dir => {
			// A tweaks file that is not there still lets the boot reach the race, and fuelCells
			// keeps the value a new GameParams has.
			Assert.Equal("track_F1_03", TestGame.Boot());
			Assert.Equal(new GameParams().fuelCells, Blackboard.Instance.gameParams.fuelCells);
		});
	}

	[Fact]
	public void ATweakThatIsNotANumberKeepsTheDefault()
	{
		WithTweaks("{ \"fuelCells\": \"many\", \"multiplayerFuelCells\": \"7\", \"gachaRewardSequence\": [\"2\", \"x\", \"4\"] }", _dir => {
			// Every value here is a string: "many" is no number, so fuelCells keeps its default,
			// while "7" reads as 7; in the array the bad "x" becomes 0 and its neighbours still
			// read, giving 2, 0, 4.
			TestGame.Boot();
			GameParams saved = DataStore.Load<GameParams>(_dir + "/gameParams.json");
			Assert.Equal(new GameParams().fuelCells, saved.fuelCells);
			Assert.Equal(7, saved.multiplayerFuelCells);
			Assert.Equal(new[] { 2, 0, 4 }, saved.gachaRewardSequence);
		});
	}

	[Fact]
	public void AStartTimeOfOnlyAnHourAndDecimalPointTweaksReadTheSameOnADeviceWithDecimalCommas()
	{
		WithTweaks("{ \"dailyRacesStartTime\": \"18\", \"inGameRewardNitroChainMult\": \"2.5\" }", _dir => {
			CultureInfo culture = CultureInfo.CurrentCulture;
			// de-DE writes decimals with a comma, so this checks that "2.5" still reads as 2.5,
			// and that an hour alone, "18", gives 18:00. CurrentCulture belongs to the thread, so
			// it is put back in finally for later tests.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.Equal("track_F1_03", TestGame.Boot());
				GameParams saved = DataStore.Load<GameParams>(_dir + "/gameParams.json");
				Assert.Equal(18, saved.dailyRacesStartTimeHour);
				Assert.Equal(0, saved.dailyRacesStartTimeMinutes);
				Assert.Equal(2.5f, saved.inGameRewards.nitroChainMult);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		});
	}

	// Runs _test on a fresh game whose tweaks setting names a file holding _json (a missing file where _json is null),
	// then puts the setting back.
	static void WithTweaks(string _json, Action<string> _test)
	{
		string dir = TestGame.Fresh();
		string file = Path.Combine(dir, _json == null ? "missing.json" : "tweaks.json");
		if (_json != null)
			File.WriteAllText(file, _json);
		Environment.SetEnvironmentVariable("TRN2_tweaksFile", file);
		try
		{
			_test(dir);
		}
		finally
		{
			// Cleared even when the test fails, so the tweaks file does not reach other tests in
			// the process.
			Environment.SetEnvironmentVariable("TRN2_tweaksFile", null);
		}
	}
}
