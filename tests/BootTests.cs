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
		TestGame.Save(SaveGame.TutorialInfo.MaintutorialState.Done);
		Assert.Equal("main_menu", TestGame.Boot());
	}

	[Fact]
	public void AnUnreadableTweaksFileStillEndsTheBoot()
	{
		string dir = TestGame.Fresh();
		Environment.SetEnvironmentVariable("TRN2_tweaksFile", Path.Combine(dir, "missing.json"));
		try
		{
			Assert.Equal("track_F1_03", TestGame.Boot());
			Assert.Equal(new GameParams().fuelCells, Blackboard.Instance.gameParams.fuelCells);
		}
		finally
		{
			Environment.SetEnvironmentVariable("TRN2_tweaksFile", null);
		}
	}

	[Fact]
	public void ATweakThatIsNotANumberKeepsTheDefault()
	{
		string dir = TestGame.Fresh();
		string file = Path.Combine(dir, "tweaks.json");
		File.WriteAllText(file, "{ \"fuelCells\": \"many\", \"multiplayerFuelCells\": \"7\", \"gachaRewardSequence\": [\"2\", \"x\", \"4\"] }");
		Environment.SetEnvironmentVariable("TRN2_tweaksFile", file);
		try
		{
			TestGame.Boot();
			GameParams saved = DataStore.Load<GameParams>(dir + "/gameParams.json");
			Assert.Equal(new GameParams().fuelCells, saved.fuelCells);
			Assert.Equal(7, saved.multiplayerFuelCells);
			Assert.Equal(new[] { 2, 0, 4 }, saved.gachaRewardSequence);
		}
		finally
		{
			Environment.SetEnvironmentVariable("TRN2_tweaksFile", null);
		}
	}

	[Fact]
	public void AStartTimeOfOnlyAnHourAndDecimalPointTweaksReadTheSameOnADeviceWithDecimalCommas()
	{
		string dir = TestGame.Fresh();
		string file = Path.Combine(dir, "tweaks.json");
		File.WriteAllText(file, "{ \"dailyRacesStartTime\": \"18\", \"inGameRewardNitroChainMult\": \"2.5\" }");
		Environment.SetEnvironmentVariable("TRN2_tweaksFile", file);
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			Assert.Equal("track_F1_03", TestGame.Boot());
			GameParams saved = DataStore.Load<GameParams>(dir + "/gameParams.json");
			Assert.Equal(18, saved.dailyRacesStartTimeHour);
			Assert.Equal(0, saved.dailyRacesStartTimeMinutes);
			Assert.Equal(2.5f, saved.inGameRewards.nitroChainMult);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
			Environment.SetEnvironmentVariable("TRN2_tweaksFile", null);
		}
	}
}
