/*
 * Drives the classic menu scene through championship races, the team choice, time trials against a
 * saved ghost, and the older multiplayer. Menu writes a save past the tutorial, lets _edit change
 * it and starts classic_menu. TimeTrial races the first track to its result. Between trials, Pace
 * rescales the ghost file so the next trial meets a slower or faster ghost. Assertions pass
 * Host.Screen() as their message, so a timeout shows what was on screen.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class ClassicMenuTests
{
	static void Menu(Action<SaveGame> _edit)
	{
		TestGame.Fresh();
		SaveGame save = new SaveGame();
		save.tutorialInfo.mainTutorialState = SaveGame.TutorialInfo.MaintutorialState.Done;
		_edit(save);
		// Written before the scene starts, so that the menu reads this save.
		DataStore.Save(save, DataStore.persistentDataPath + "/savegame.json");
		Host.Start("classic_menu");
		Host.Wait(1);
	}

	[Fact]
	public void ChampionshipTrackSelectShowsThePageWithSavedStatesAndAStageRunsItsCircuitWithEightCarsToTheResults()
	{
		// Stage 1 is saved locked, and AI control lets the race drive itself to its end.
		Menu(_s => { _s.Stage(1).state = Blackboard.StageState.Locked; _s.gameConfig.controlType = SaveGame.GameConfig.ControlType.AI; });
		TestGame.Touch("buttonChampionship");
		Host.Wait(0.5f);
		StageSelector[] page = Array.ConvertAll(new[] { "tracks0", "tracks1" }, _n => GameObject.Find(_n).GetComponent<StageSelector>());
		// tracks0 and tracks1 show stages 0 and 1. Each lock follows the saved state, and the name
		// is the stage's scene followed by " 1".
		Assert.False(page[0].lockedNode.activeSelf);
		Assert.True(page[1].lockedNode.activeSelf);
		Assert.Equal(Blackboard.Instance.stagesDef.stages[0].scene + " 1", page[0].nameText.GetText());

		TestGame.Touch("tracks0");
		Host.Wait(0.5f);
		Assert.StartsWith("track_", Application.loadedLevelName);
		// A championship stage runs eight cars on the stage's own circuit index.
		Assert.Equal(8, Blackboard.Instance.raceConfig.nCars);
		Assert.Equal(Blackboard.Instance.stagesDef.stages[0].circuitIndex, Blackboard.Instance.raceConfig.circuitIdx);

		Assert.True(TestGame.WaitFor(() => RaceState.instance != null && RaceState.instance.GetComponent<FSM>().GetCurrentState() == RaceState.instance.stateRaceEnd, 300), Host.Screen());
		// The offer of more coins for a video goes by itself.
		Assert.True(TestGame.WaitFor(() => Host.FindControl("cancelButton") != null, 30), Host.Screen());
		Assert.True(TestGame.WaitFor(() => Host.FindControl("cancelButton") == null, 30), Host.Screen());
		Host.Wait(3);
		TestGame.Touch("buttonNext");
		Assert.Equal("main_menu", Application.loadedLevelName);
	}

	[Fact]
	public void TheTeamChosenIsSaved()
	{
		Menu(_s => { });
		TestGame.Touch("buttonTeam");
		Host.Wait(1);
		TestGame.Touch("buttonNext");
		Host.Wait(1);
		Assert.Contains("Team Blue", Host.Screen());
		TestGame.Touch("buttonOk");
		Host.Wait(1);
		Assert.Equal(Blackboard.Team.Blue, DataStore.Load<SaveGame>(DataStore.persistentDataPath + "/savegame.json").team);
	}

	// One time trial on the first track, the player's car on AI control, to its end; "You win" or "You Lose".
	// _watch, if given, is handed the ghost as the race starts.
	static string TimeTrial(Action<GhostPlayer> _watch = null)
	{
		Host.Start("classic_menu");
		Host.Wait(1);
		TestGame.Touch("buttonTimeAttack");
		Host.Wait(0.5f);
		TestGame.Touch("tracks0");
		if (_watch != null)
		{
			// Waits for the race state, so _watch gets the ghost as the race begins.
			Assert.True(TestGame.WaitFor(() => RaceState.instance.GetComponent<FSM>().GetCurrentState() == RaceState.instance.stateRace, 10));
			_watch(UnityEngine.Object.FindObjectOfType<GhostPlayer>());
		}
		Assert.True(TestGame.WaitFor(() => Host.Screen().Contains("You win") || Host.Screen().Contains("You Lose"), 300), "the race did not end:\n" + Host.Screen());
		return Host.Screen().Contains("You win") ? "You win" : "You Lose";
	}

	// The saved ghost played at another pace: slower (> 1) or faster (< 1) than it was driven.
	static float Pace(string _path, float _factor)
	{
		// Every sample time and the race time are multiplied by _factor and written back, and the
		// new race time is returned. For example, a 60 s ghost with factor 2 becomes a 120 s ghost
		// played at half speed.
		GhostData ghost = GhostData.Load(_path);
		foreach (GhostData.Sample sample in ghost.samples)
			sample.time *= _factor;
		ghost.raceTime *= _factor;
		File.WriteAllBytes(_path, ghost.ToBytes());
		return ghost.raceTime;
	}

	[Fact]
	public void ATimeTrialFasterThanTheSavedGhostReplacesItAndASlowerOneDoesNot()
	{
		Menu(_s => _s.gameConfig.controlType = SaveGame.GameConfig.ControlType.AI);
		// The first trial meets no ghost and saves one at the path TRN2Utils.GetGhostPath gives.
		Assert.Equal("You win", TimeTrial());
		string path = TRN2Utils.GetGhostPath();
		Assert.True(File.Exists(path));

		// The doubled ghost is beaten again, and the new run replaces it. For example, a 60 s run
		// gives a 120 s ghost, so the saved time must then be under 90 s.
		float slowGhost = Pace(path, 2f);
		Assert.Equal("You win", TimeTrial());
		float driven = GhostData.Load(path).raceTime;
		Assert.True(driven < slowGhost * 0.75f, driven + " against " + slowGhost);

		// The ghost ends, and crosses the line, at its race time.
		float fastGhost = Pace(path, 0.5f);
		// Times are measured from the moment the race state is reached.
		float start = 0, ended = 0, atLine = 0;
		Assert.Equal("You Lose", TimeTrial((GhostPlayer _ghost) => {
			start = Time.time;
			_ghost.onGhostPlayDone += () => ended = Time.time - start;
			// atLine is taken when the ghost's transform completes the last of the race's laps.
			RaceState.instance.lapCounter.onLapCompleted += (LapCounter.TargetData _data, int _laps) => {
				if (_data.target == _ghost.transform && _laps == Blackboard.Instance.raceConfig.nLaps)
					atLine = Time.time - start;
			};
		}));
		// Losing leaves the faster ghost's time in the file.
		Assert.Equal(fastGhost, GhostData.Load(path).raceTime);
		// The end may come up to one Host.frameTime late, with 0.005 s of slack on either side;
		// crossing the line may come up to two frames late.
		Assert.InRange(ended, fastGhost - 0.005f, fastGhost + Host.frameTime + 0.005f);
		Assert.InRange(atLine, fastGhost - 0.005f, fastGhost + 2 * Host.frameTime);
	}

	[Fact]
	public void ATimeTrialWhoseSavedGhostIsBrokenIsRacedWithoutItAndSavesANewOne()
	{
		Menu(_s => _s.gameConfig.controlType = SaveGame.GameConfig.ControlType.AI);
		StagesDef.Stage stage = Blackboard.Instance.stagesDef.stages.Find(_s => _s.scene == StagesDef.SceneId.F1_01);
		// The path is built from the stage's track path, circuit index and mirror flag. The two
		// bytes written there make a ghost that cannot be read.
		string path = DataStore.persistentDataPath + "/ghost_" + Blackboard.trackPaths[(int)stage.scene] + "_" + stage.circuitIndex + (stage.mirrored ? "_mirror" : "") + ".ghost";
		File.WriteAllBytes(path, new byte[] { 9, 9 });
		Assert.Equal("You win", TimeTrial());
		// Winning without the broken ghost saved a readable one in its place.
		Assert.NotNull(GhostData.Load(path));
	}

	[Fact]
	public void TheOlderMultiplayerCreatesAParseUserThenLinksItsFacebookId()
	{
		// A new Facebook id for each run, so server users left by earlier runs do not match.
		string me = "fbC" + Guid.NewGuid().ToString("N").Substring(0, 8);
		TestGame.WithProfile("{ \"me\": { \"id\": \"" + me + "\", \"name\": \"Cleo\" }, \"friends\": [] }", () => {
			Menu(_s => { });
			TestGame.Touch("buttonMultiplayer");
			// Opening multiplayer creates the Parse user and keeps its id in the save. At first
			// that user has no Facebook id.
			Assert.True(TestGame.WaitFor(() => !string.IsNullOrEmpty(Blackboard.Instance.saveGame.parseUser), 20), Host.Screen());
			string id = Blackboard.Instance.saveGame.parseUser;
			Assert.True(string.IsNullOrEmpty(ServerUser(id).facebookId));
			Host.Wait(2);
			// A lookup the server refuses takes the loading pop-up away and shows the error, which leads back to the menu.
			Environment.SetEnvironmentVariable("TRN2_parseApplicationId", "another-app");
			// The changed application id is what the server refuses. It is cleared in finally.
			try
			{
				TestGame.Touch("newFriendsMatchButton");
				Assert.True(TestGame.WaitFor(() => UnityEngine.Object.FindObjectOfType<InfoPopUp>() != null, 20), Host.Screen());
				Host.Wait(1);
				Assert.Null(UnityEngine.Object.FindObjectOfType<LoadingPopUp>());
			}
			finally
			{
				Environment.SetEnvironmentVariable("TRN2_parseApplicationId", null);
			}
			// Once okButton leads back, a second attempt links the Facebook id to the same user.
			TestGame.Touch("okButton");
			Host.Wait(1);
			TestGame.Touch("buttonMultiplayer");
			Host.Wait(2);
			TestGame.Touch("newFriendsMatchButton");
			Assert.True(TestGame.WaitFor(() => ServerUser(id).facebookId == me, 20), Host.Screen());
		});
	}

	static User ServerUser(string _id)
	{
		User user = null;
		// A failed fetch gives an empty User, so the wait ends and facebookId reads as empty
		// instead of timing out.
		ParseCalls.GetUser(_id, (User _u) => user = _u, (int _s, int _c, string _m) => user = new User());
		Assert.True(TestGame.WaitFor(() => user != null, 20));
		return user;
	}
}
