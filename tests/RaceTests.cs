/*
 * Runs races in the track scenes. Some start from the main menu and go through the career screens
 * to an AI-driven race; others start a track directly into its debug menu through DebugRace. Tests
 * follow the race's state machine through Now, read the player's standing from the lap counter,
 * and check the save written to disk afterwards. Strong gives the player part 9 of each F1 kind at
 * level 3, so the ladder race is expected to be won.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RaceTests
{
	const Blackboard.ScenarioType F1 = Blackboard.ScenarioType.F1;

	static FSM.State Now()
	{
		// Needs RaceState.instance and its FSM to exist already.
		return RaceState.instance.GetComponent<FSM>().GetCurrentState();
	}

	static LapCounter.TargetData Player()
	{
		// The lap counter's entry for the player's car, which holds its position and its furthest
		// point.
		return RaceState.instance.lapCounter.GetTargetData(RaceState.instance.carUser.transform);
	}

	static float TopSpeed(GameObject _car)
	{
		// The time of the torque curve's second key, compared between cars in the debug-menu test.
		return _car.GetComponent<Vehicle>().carSpecs.torqueCurve.keys[1].time;
	}

	// The player's F1 car with the best parts, driven by the AI.
	static void Strong(SaveGame _save)
	{
		_save.gameConfig.controlType = SaveGame.GameConfig.ControlType.AI;
		foreach (string part in new[] { "chassis", "engine", "wheel", "spoiler" })
		{
			// Each listed F1 part at index 9 is raised to level 3 and also selected.
			_save.vehiclePartsStatus.Get(F1, part, 9).level = 3;
			_save.selectedPart.Set(F1, part, 9);
		}
	}

	static void RaceToTheEnd()
	{
		// The track must be loaded and its RaceState and FSM present before Now can be called.
		Assert.True(TestGame.WaitFor(() => Application.loadedLevelName.StartsWith("track_") && RaceState.instance != null && RaceState.instance.GetComponent<FSM>() != null, 10), Host.Screen());
		Assert.True(TestGame.WaitFor(() => Now() == RaceState.instance.stateRaceEnd, 300), Host.Screen());
		// One more second passes at the race end before the caller reads the save.
		Host.Wait(1);
	}

	[Fact]
	public void ALadderRaceRunToItsEndPaysForItsPositionAdvancesTheSeriesOnAWinAndSaves()
	{
		TestGame.MainMenu(Strong);
		int money = Blackboard.Instance.saveGame.money;
		TestGame.Touch("Career");
		Host.Wait(1);
		TestGame.Touch("F1Race");
		TestGame.Touch("Go");
		RaceToTheEnd();

		int position = Player().position;
		Assert.Equal(0, position);
		CareerDef.LadderRace.RaceSet race = Blackboard.Instance.careerDef.tier[0].tierRaces[(int)F1].ladderRaces.races[0];
		VehicleFeedback feedback = RaceState.instance.carUser.GetComponent<VehicleFeedback>();
		// The reward is divided by position plus one, so first place (0) takes it whole and second
		// would take half. The coins the car earned in the race are added on top.
		int expected = money + race.reward / (position + 1) + feedback.nitroCoins + feedback.driftCoins + feedback.overtakeCoins;
		SaveGame saved = DataStore.Load<SaveGame>(DataStore.persistentDataPath + "/savegame.json");
		Assert.Equal(expected, saved.money);
		// A win must move the F1 ladder series from stage 0 to stage 1.
		Assert.Equal(1, saved.careerProgression.GetTierProgression(0).Get(F1).raceSeriesStage);
	}

	// The boats are driven while they are held on the grid; they still leave it from rest.
	[Fact]
	public void EveryCarLeavesTheGridFromRestWhenTheCountdownEnds()
	{
		TestGame.MainMenu(_s => _s.gameConfig.controlType = SaveGame.GameConfig.ControlType.AI);
		TestGame.Touch("Career");
		Host.Wait(1);
		TestGame.Touch("BoatRace");
		TestGame.Touch("Go");
		Assert.True(TestGame.WaitFor(() => RaceState.instance != null && RaceState.instance.GetComponent<FSM>() != null && Now() == RaceState.instance.stateCountdown, 10), Host.Screen());
		// Waits until the countdown is seen, then until the race state starts.
		Assert.True(TestGame.WaitFor(() => Now() == RaceState.instance.stateRace, 10), Host.Screen());
		SimpleCar[] boats = UnityEngine.Object.FindObjectsOfType<SimpleCar>();
		Assert.True(boats.Length > 1);
		foreach (SimpleCar boat in boats)
			Assert.InRange(boat.rigidbody.velocity.magnitude, 0f, 1f);
	}

	static int BossRace(bool _strongBoss)
	{
		TestGame.MainMenu(Strong);
		if (_strongBoss)
			Blackboard.Instance.careerDef.tier[0].tierRaces[(int)F1].bossRaces.races[0].cpuSettings = new Blackboard.RaceConfig.CPUSettings(1, 1, 1);
		TestGame.Touch("Career");
		Host.Wait(1);
		TestGame.Touch("F1Boss");
		TestGame.Touch("Go");
		// The center button, then an okButton touched as soon as one shows, must be passed before
		// the race starts.
		Host.Touch("buttonCenter");
		Host.Wait(1);
		Assert.True(TestGame.WaitFor(() => Host.Touch("okButton"), 10), Host.Screen());
		RaceToTheEnd();
		return DataStore.Load<SaveGame>(DataStore.persistentDataPath + "/savegame.json").careerProgression.GetTierProgression(0).Get(F1).bossStage;
	}

	[Fact]
	public void ABossWinAdvancesTheBossStageAndALossDoesNot()
	{
		// Each BossRace starts from a fresh game, so the stage is 1 after a win and stays 0 after
		// a loss.
		Assert.Equal(1, BossRace(false));
		Assert.Equal(0, BossRace(true));
	}

	// A track started directly, its debug menu open: the cars wait at the goal.
	static void DebugRace(SaveGame.GameConfig.ControlType _control = SaveGame.GameConfig.ControlType.AI)
	{
		TestGame.Fresh();
		SaveGame save = TestGame.Save(SaveGame.TutorialInfo.MaintutorialState.Done);
		save.gameConfig.controlType = _control;
		// The save is written before the track starts, so the race reads the control type from it.
		DataStore.Save(save, DataStore.persistentDataPath + "/savegame.json");
		Host.Start("track_F1_01");
		Host.Wait(1);
		// A track started directly opens in its debug menu, where the cars wait until go.
		Assert.Equal(RaceState.instance.stateDebugMenu, Now());
	}

	[Fact]
	public void TheLapCounterOrdersCarsByLapsAndDistanceAndReportsTheWrongWay()
	{
		DebugRace();
		LapCounter counter = RaceState.instance.lapCounter;
		Circuit circuit = counter.circuit;
		Transform a = counter.data[0].target, b = counter.data[1].target;
		bool wrongWay = false;
		counter.onWrongWayChanged += (LapCounter.TargetData _t, bool _v) => { if (_t.target == a) wrongWay = _v; };
		System.Action<Transform, int> place = (Transform _car, int _idx) => {
			// Puts the car halfway along the segment from circuit point idx to idx + 1, then runs
			// a frame so the counter sees it there.
			_car.position = Vector3.Lerp(circuit.GetPoint(_idx), circuit.GetPoint(_idx + 1), 0.5f);
			Host.Frame();
		};
		for (int i = 0; i <= 6; i++)
			place(a, i);
		for (int i = 0; i <= 3; i++)
			place(b, i);
		Assert.Equal(0, counter.GetTargetData(a).position);
		Assert.Equal(1, counter.GetTargetData(b).position);

		// b runs on to index NPoints + 4, going round more of the circuit than a, and must now
		// lead.
		for (int i = 4; i <= circuit.GetNPoints() + 4; i++)
			place(b, i);
		Assert.Equal(0, counter.GetTargetData(b).position);
		Assert.Equal(1, counter.GetTargetData(a).position);

		for (int i = 5; i >= 1; i--)
			place(a, i);
		Assert.True(wrongWay);
		for (int i = 2; i <= 6; i++)
			place(a, i);
		Assert.False(wrongWay);
	}

	static bool Follows(Display _display, GameObject _car)
	{
		// Reads the private onNitroTaken event of the car's VehicleFeedback through reflection.
		System.Delegate handlers = (System.Delegate)typeof(VehicleFeedback).GetField("onNitroTaken", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_car.GetComponent<VehicleFeedback>());
		// The display counts as following the car while one of the event's handlers belongs to it.
		return handlers != null && System.Array.Exists(handlers.GetInvocationList(), _d => _d.Target == _display);
	}

	[Fact]
	public void TheDisplayLetsGoOfTheCarItFollowedWhenGivenAnotherOrNone()
	{
		DebugRace();
		Display display = RaceState.instance.display;
		GameObject user = RaceState.instance.carUser;
		Transform other = RaceState.instance.lapCounter.data.Find(_d => _d.target.gameObject != user).target;
		Assert.True(Follows(display, user));
		display.target = other;
		// After one frame the display must have dropped the old car's handler, and the race camera
		// must follow the new target.
		Host.Frame();
		Assert.False(Follows(display, user));
		Assert.Equal(other, display.raceCamera.GetComponent<SpringCamera>().target);
		// Passing null and then the user checks that the display can follow again after letting
		// go.
		display.SetTarget(null);
		display.SetTarget(user.transform);
		Assert.True(Follows(display, user));
	}

	[Fact]
	public void TheDebugMenusGoAppliesTheSlidersToTheCarsAndTheHandicap()
	{
		DebugRace();
		// 60 pixels right raises the CPU speed slider; 60 pixels left lowers the offset slider.
		Host.Drag(Host.ScreenPosition(Host.FindControl("CPUspeedSlider").gameObject), new Vector2(60, 0));
		Host.Drag(Host.ScreenPosition(Host.FindControl("offsetSlider").gameObject), new Vector2(-60, 0));
		DebugMenu menu = Object.FindObjectOfType<DebugMenu>();
		Assert.True(menu.CPUspeed.val > menu.speed.val);
		TestGame.Touch("goButton");
		Assert.Equal(RaceState.instance.stateCountdown, Now());
		// Go must copy the offset slider's value into the race config's handicap offset.
		Assert.Equal(menu.offset.val, Blackboard.Instance.raceConfig.handicapSettings.handicapOffset);
		Assert.NotEqual(menu.offset.defaultValue, menu.offset.val);
		foreach (LapCounter.TargetData car in RaceState.instance.lapCounter.data)
			if (car.target.gameObject != RaceState.instance.carUser)
			{
				// Every CPU car must end up with a higher value than the player's car and must
				// carry a CarHandicap.
				Assert.True(TopSpeed(car.target.gameObject) > TopSpeed(RaceState.instance.carUser));
				Assert.NotNull(car.target.GetComponent<CarHandicap>());
			}
	}

	[Fact]
	public void PauseStopsTheRaceResumeGoesOnRetryReloadsTheTrackAndExitGoesToTheMenu()
	{
		DebugRace();
		TestGame.Touch("goButton");
		Host.Wait(8);
		Transform car = RaceState.instance.carUser.transform;
		TestGame.Touch("pauseButton");
		// The position is taken right after the pause; two seconds later it must be unchanged.
		Vector3 paused = car.position;
		Host.Wait(2);
		Assert.Equal(RaceState.instance.statePause, Now());
		Assert.Equal(paused, car.position);
		float volume = Blackboard.Instance.saveGame.gameConfig.musicVolume;
		Host.Drag(Host.ScreenPosition(Host.FindControl("musicVolumeSlider").gameObject), new Vector2(-5, 0));
		// The volume changes live from the pause menu: a 5 pixel drag left must lower it by
		// between 0.01 and 0.1.
		Assert.InRange(Blackboard.Instance.saveGame.gameConfig.musicVolume, volume - 0.1f, volume - 0.01f);
		TestGame.Touch("resumeButton");
		Host.Wait(1);
		Assert.Equal(RaceState.instance.stateRace, Now());
		// After resuming, the car must move more than 5 m; the message also shows timeScale.
		Assert.True((car.position - paused).magnitude > 5, "moved " + (car.position - paused).magnitude + " timeScale " + Time.timeScale);

		List<string> loads = new List<string>();
		System.Action<string> onLoad = (string _n) => loads.Add(_n);
		// Records each level load; the handler is removed in finally, so it collects no loads from
		// later tests.
		Engine.onLoadLevel += onLoad;
		try
		{
			TestGame.Touch("pauseButton");
			TestGame.Touch("retryButton");
			Host.Wait(1);
			TestGame.Touch("goButton");
			Host.Wait(4);
			TestGame.Touch("pauseButton");
			TestGame.Touch("exitButton");
			Host.Wait(1);
		}
		finally
		{
			Engine.onLoadLevel -= onLoad;
		}
		// Retry must reload the track and exit must load the main menu, with no other loads in
		// between.
		Assert.Equal(new[] { "track_F1_01", "main_menu" }, loads);
		// Leaving the race must put time back at normal speed.
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void TheKeyboardControlDrivesTheCarWhileTheUpKeyIsHeld()
	{
		DebugRace(SaveGame.GameConfig.ControlType.KEYBOARD);
		TestGame.Touch("goButton");
		Host.Wait(5);
		Vector3 start = RaceState.instance.carUser.transform.position;
		// Holding Up for 3 seconds must carry the car more than 10 m.
		Host.Key(KeyCode.UpArrow, 3);
		Assert.True((RaceState.instance.carUser.transform.position - start).magnitude > 10);
	}

	[Fact]
	public void AResetPutsTheCarBackOnTheCircuitAtItsLapCountersPoint()
	{
		DebugRace();
		TestGame.Touch("goButton");
		Host.Wait(10);
		Assert.True(Host.Touch("resetButton"));
		Assert.True(TestGame.WaitFor(() => Now() == RaceState.instance.stateRace, 5));
		Circuit circuit = RaceState.instance.lapCounter.circuit;
		// Integer division rounds maxIdx down to a multiple of divs; for example, maxIdx 47 with
		// divs 10 gives point 40.
		int idx = (Player().maxIdx / circuit.divs) * circuit.divs;
		Vector3 offset = TRN2Utils.NullY(RaceState.instance.carUser.transform.position - circuit.GetPoint(idx));
		// After NullY, the car must lie within 2 m of that point.
		Assert.True(offset.magnitude < 2, "the car is " + offset.magnitude + " m from its reset point");
	}
}
