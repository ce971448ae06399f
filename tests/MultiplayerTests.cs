/*
 * Plays two-player turns against a running server. Each player is a game started on its own
 * profile file with the AI driving, and turns are checked by reading that player's matches
 * straight from the server. The long test hands one match back and forth: A records a race, B
 * races A's ghost, then B deletes the match. Players are switched by starting the game again on
 * the other profile. The two shorter tests check how refused requests and pushes reach their
 * callbacks.
 */
using System;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// Against the running Parse server (server/start.sh); each test makes players of its own.
public class MultiplayerTests
{
	static string Profile(string _me, string _friend)
	{
		// The path depends only on the player's id, so asking for the same player again rewrites
		// the same file.
		string path = Path.Combine(Path.GetTempPath(), "trn2-profile-" + _me + ".json");
		File.WriteAllText(path, "{ \"me\": { \"id\": \"" + _me + "\", \"name\": \"" + _me + "\", \"installed\": true }, \"friends\": [ { \"id\": \"" + _friend + "\", \"name\": \"" + _friend + "\", \"installed\": true } ] }");
		return path;
	}

	// A player's game: own data folder and Facebook profile, the multiplayer list open.
	static void Player(string _profile)
	{
		// Logging out first makes the next start sign in from the profile named by the environment
		// variable.
		BravoFacebookManager.LogOut();
		Environment.SetEnvironmentVariable("TRN2_facebookProfileFile", _profile);
		TestGame.MainMenu(_s => _s.gameConfig.controlType = SaveGame.GameConfig.ControlType.AI);
		TestGame.OpenMultiplayer();
	}

	static List<Match> Matches(string _userId)
	{
		List<Match> matches = null;
		// A failure gives an empty list, so the wait ends either way and a failed call reads as no
		// matches.
		ParseCalls.GetUserMatches(_userId, (List<Match> _m) => matches = _m, (int _s, int _c, string _m) => matches = new List<Match>());
		Assert.True(TestGame.WaitFor(() => matches != null, 20));
		return matches;
	}

	static void RaceToTheEnd()
	{
		Assert.True(TestGame.WaitFor(() => Application.loadedLevelName.StartsWith("track_"), 20), Host.Screen());
		// Done when a result text shows or the game is back on the main menu, with up to 300
		// seconds allowed for an AI-driven race.
		Assert.True(TestGame.WaitFor(() => Host.Screen().Contains("You win") || Host.Screen().Contains("You lose") || Host.Screen().Contains("Draw") || Application.loadedLevelName == "main_menu", 300), Host.Screen());
	}

	[Fact]
	public void APlayerRecordsOnItsTurnAndTheOtherRacesTheGhostThenDeletesTheMatch()
	{
		// Eight random hex characters keep these player ids apart from other runs against the same
		// server.
		string id = Guid.NewGuid().ToString("N").Substring(0, 8);
		string a = "fbA" + id, b = "fbB" + id;
		try
		{
			// B starts first, so its server user exists and its id is known before A looks for B
			// as a friend.
			Player(Profile(b, a));
			string userB = Blackboard.Instance.saveGame.parseUser;

			Player(Profile(a, b));
			TestGame.Touch("FacebookFriend");
			Assert.True(TestGame.WaitFor(() => Host.FindControl("playButton", 1) != null && Object.FindObjectOfType<LoadingPopUp>() == null, 20), Host.Screen());
			TestGame.Touch("playButton");
			RaceToTheEnd();
			// Matches is called inside the wait, so each check is a fresh round trip to the
			// server.
			Assert.True(TestGame.WaitFor(() => Matches(userB).Count == 1 && !string.IsNullOrEmpty(Matches(userB)[0].solvedRace.GetGhost(0)), 30));
			Match recorded = Matches(userB)[0];
			Assert.False(string.IsNullOrEmpty(recorded.solvedRace.GetGhost(0)));
			Assert.Equal(1, recorded.turn);

			Player(Profile(b, a));
			// The match is B's only one, so its entry is expected to be the race against A's
			// ghost.
			Assert.Equal(Match.MatchState.RaceAgainstOpponent, Object.FindObjectOfType<MenuState2>().Matches[0].RaceState);
			Assert.True(Host.Touch("playButton", 1));
			Host.Wait(2);
			TestGame.Touch("Race");
			Assert.True(TestGame.WaitFor(() => RaceState.instance != null && RaceState.instance.GetComponent<FSM>() != null && RaceState.instance.GetComponent<FSM>().GetCurrentState() == RaceState.instance.stateRace, 20), Host.Screen());
			// The opponent's ghost ends at its race time; the one who crosses the line first wins.
			float start = Time.time, lineB = 0, ghostEnd = 0;
			Object.FindObjectOfType<GhostPlayer>().onGhostPlayDone += () => ghostEnd = Time.time - start;
			RaceState.instance.lapCounter.onLapCompleted += (LapCounter.TargetData _data, int _laps) => {
				if (_laps == Blackboard.Instance.raceConfig.nLaps && _data.target == RaceState.instance.carUser.transform)
					lineB = Time.time - start;
			};
			RaceToTheEnd();
			Assert.True(TestGame.WaitFor(() => lineB > 0, 10));
			Assert.True(TestGame.WaitFor(() => !string.IsNullOrEmpty(Matches(userB)[0].solvedRace.GetGhost(1)), 30));
			Match raced = Matches(userB)[0];
			float timeA = GhostData.LoadFromBase64String(raced.solvedRace.GetGhost(0)).raceTime;
			// The range lets the ghost's end be seen up to one frame after A's recorded race time,
			// plus a small margin either way.
			Assert.InRange(ghostEnd, timeA - 0.005f, timeA + Host.frameTime + 0.005f);
			// player1 must score 1 if B's final lap finished before the ghost ended, otherwise 0.
			// Exactly one point is given in total.
			Assert.Equal(lineB < ghostEnd ? 1 : 0, raced.player1.score);
			Assert.Equal(1, raced.player0.score + raced.player1.score);
			Assert.Equal(Match.MatchState.RecordingRaceForOpponent, raced.RaceState);

			Player(Profile(b, a));
			Assert.True(Host.Touch("deleteMatchButton", 1));
			Host.Wait(1);
			TestGame.Touch("okButton");
			Assert.True(TestGame.WaitFor(() => Matches(userB).Count == 0, 20));
		}
		finally
		{
			// Cleared even when the test fails, so later tests sign in without this profile.
			Environment.SetEnvironmentVariable("TRN2_facebookProfileFile", null);
		}
	}

	[Fact]
	public void ARequestTheServerRefusesReachesTheFailureWithParsesCode()
	{
		TestGame.Fresh();
		SceneFiller.Create("Blackboard", typeof(Blackboard));
		int status = 0, code = 0;
		// The success callback sets 200 only so that a wrongful success would still end the wait
		// and then fail the status check.
		ParseCalls.GetUser("no-such-user", (User _u) => status = 200, (int _s, int _c, string _m) => { status = _s; code = _c; });
		Assert.True(TestGame.WaitFor(() => status != 0, 20));
		Assert.Equal(404, status);
		Assert.Equal(101, code);

		// A refusal whose body has no code of Parse's ({"error":"unauthorized"}) still reaches the failure.
		Environment.SetEnvironmentVariable("TRN2_parseApplicationId", "another-app");
		try
		{
			status = 0;
			ParseCalls.GetUser("no-such-user", (User _u) => status = 200, (int _s, int _c, string _m) => { status = _s; code = _c; });
			Assert.True(TestGame.WaitFor(() => status != 0, 20));
			Assert.Equal(403, status);
			Assert.Equal(-1, code);
		}
		finally
		{
			// Cleared in finally, so later requests use the usual application id again.
			Environment.SetEnvironmentVariable("TRN2_parseApplicationId", null);
		}
	}

	[Fact]
	public void APushToAPlayersChannelIsSentByTheServerWithoutAMasterKeyInTheGame()
	{
		TestGame.Fresh();
		SceneFiller.Create("Blackboard", typeof(Blackboard));
		// The game's settings must hold no master key, yet the push is still expected to succeed.
		Assert.Null(Settings.Get("parseMasterKey"));
		string result = null;
		// On failure the status and message become the result, so a failed assertion shows them.
		ParseCalls.SendPushToChannel("User_nobody", "hello", () => result = "sent", (int _s, int _c, string _m) => result = _s + " " + _m);
		Assert.True(TestGame.WaitFor(() => result != null, 20));
		Assert.Equal("sent", result);
	}
}
