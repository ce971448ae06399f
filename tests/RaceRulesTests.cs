/*
 * Checks race rules that need little or no scene: handicaps from a probe component and from
 * StateCareer, the gas meter's refill over time and across a save, a car's engine sounds, and a
 * ghost recorded and then played back. Handicap builds a RaceConfigTest with three fixed races,
 * sets the player's level and the race index, and reads the handicap after one frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RaceRulesTests
{
	static Blackboard.RaceConfig.CPUSettings Cpu(float _level)
	{
		// Uses the same level for all three settings.
		return new Blackboard.RaceConfig.CPUSettings(_level, _level, _level);
	}

	static Blackboard.RaceConfig.HandicapSettings Handicap(float _player, int _raceIdx)
	{
		RaceConfigTest probe = SceneFiller.Create("RaceConfigTest", typeof(RaceConfigTest)).GetComponent<RaceConfigTest>();
		probe.races = new[] { Cpu(0.3f), Cpu(0.4f), Cpu(0.5f) };
		probe.player = _player;
		probe.raceIdx = _raceIdx;
		// The probe's handicap is read after this frame.
		Host.Frame();
		return probe.handicap;
	}

	[Fact]
	public void TheLadderHandicapFollowsThePlayersCarAgainstTheRaces()
	{
		TestGame.Fresh();
		// 0.2 is below all three race levels; 0.5 on race 1 is above that race's 0.4; 0.35 on race
		// 2 lies between the first two races' levels.
		Blackboard.RaceConfig.HandicapSettings weaker = Handicap(0.2f, 0);
		Assert.Equal(8, weaker.targetCPU);
		Assert.Equal(10f, weaker.handicapOffset, 3);

		Blackboard.RaceConfig.HandicapSettings stronger = Handicap(0.5f, 1);
		Assert.Equal(0, stronger.targetCPU);
		Assert.Equal(-17.5f, stronger.handicapOffset, 2);

		Blackboard.RaceConfig.HandicapSettings between = Handicap(0.35f, 2);
		Assert.Equal(6, between.targetCPU);
		Assert.Equal(-3f, between.handicapOffset, 2);
		Assert.Equal(between.handicapOffset, between.hardPathOffset);
	}

	[Fact]
	public void TheBossHandicapDependsOnWhichCarIsBetter()
	{
		// Only the argument order changes, so the same 0.1 gap must give -15.5 one way and 15.5
		// the other. maxHandicap is checked only for the second call.
		Blackboard.RaceConfig.HandicapSettings beaten = StateCareer.GetBossHandicap(Cpu(0.5f), Cpu(0.6f));
		Assert.Equal(-15.5f, beaten.handicapOffset, 2);
		Blackboard.RaceConfig.HandicapSettings harder = StateCareer.GetBossHandicap(Cpu(0.6f), Cpu(0.5f));
		Assert.Equal(15.5f, harder.handicapOffset, 2);
		Assert.Equal(0.4f, harder.maxHandicap);
	}

	[Fact]
	public void AGasMeterRefillsOneUnitAPeriodNeverPastFullAcrossASave()
	{
		TestGame.Fresh();
		Blackboard board = SceneFiller.Create("Blackboard", typeof(Blackboard)).GetComponent<Blackboard>();
		GasMeter meter = board.gasMeter;
		int full = meter.maxSize;
		// One refill period in ticks, the unit that chargeStart is shifted by.
		long period = System.TimeSpan.FromSeconds(board.gameParams.rechargingSpeed).Ticks;
		meter.Consume();
		meter.Consume();
		Assert.Equal(full - 2, meter.GetNumUnits());

		// Moving the charge start back by one period and one tick puts just over one period behind
		// it, so one of the two spent units comes back.
		meter.chargeStart -= period + 1;
		Assert.Equal(full - 1, meter.GetNumUnits());
		board.Save();
		board.Load();
		// The count after Load must still be full - 1, so the charge time must survive the save.
		Assert.Equal(full - 1, board.gasMeter.GetNumUnits());

		// Ten periods is far more than the one missing unit, yet the meter must stop at full and
		// report no time left.
		board.gasMeter.chargeStart -= period * 10;
		Assert.Equal(full, board.gasMeter.GetNumUnits());
		Assert.Equal(System.TimeSpan.Zero, board.gasMeter.TimeUntilFull());
	}

	static bool Plays(GameObject _car, AudioClip[] _clips)
	{
		// True if any audio source under the car is playing one of the given clips.
		return System.Array.Exists(_car.GetComponentsInChildren<AudioSource>(), _s => _s.isPlaying && System.Array.IndexOf(_clips, _s.clip) >= 0);
	}

	// A car whose sounds bank is set: its engine is heard starting before it idles, and stopping.
	[Fact]
	public void AnEngineIsHeardStartingBeforeItIdlesAndStopping()
	{
		TestGame.Fresh();
		SceneFiller.Create("Blackboard", typeof(Blackboard));
		GameObject car = TRN2Utils.CreateSavedCar(Blackboard.ScenarioType.F1);
		// A kinematic body is not moved by physics, so the car stays put while its sounds are
		// checked.
		car.rigidbody.isKinematic = true;
		SceneFiller.Add(car, typeof(VehicleSoundsBank));
		VehicleSoundsBank bank = car.GetComponent<VehicleSoundsBank>();
		car.GetComponent<Vehicle>().soundsBank = bank;
		Host.Frame();
		// The start clip must play on the first frame; 1.5 seconds later the idle clip must be
		// playing.
		Assert.True(Plays(car, bank.engineTurnOn));
		Host.Wait(1.5f);
		Assert.True(Plays(car, bank.engineIdle));
		car.GetComponent<Vehicle>().TurnEngine(false);
		Host.Frame();
		Assert.True(Plays(car, bank.engineTurnOff));
	}

	[Fact]
	public void ARecordedGhostIsReadBackAndPlayedAlongItsPath()
	{
		TestGame.Fresh();
		GameObject car = new GameObject("Car");
		GhostRecorder recorder = car.AddComponent<GhostRecorder>();
		recorder.SetFrameSkip(1, 1000);
		recorder.SetTarget(car.transform, Cpu(0.4f), new Dictionary<string, int> { { "chassis", 2 } });
		List<Vector3> path = new List<Vector3>();
		for (int i = 0; i < 60; i++)
		{
			car.transform.position = new Vector3(i * 0.5f, 0, Mathf.Sin(i * 0.1f) * 3);
			path.Add(car.transform.position);
			Host.Frame();
		}
		// The recording goes through a Base64 string and back, the form LoadFromBase64String
		// reads.
		GhostData data = GhostData.LoadFromBase64String(System.Convert.ToBase64String(recorder.Save(2f)));
		Assert.Equal(2f, data.raceTime);
		Assert.Equal(2, data.carData["chassis"]);
		// 60 frames are recorded, and any count from 20 to 61 samples is accepted.
		Assert.InRange(data.samples.Count, 20, 61);

		GameObject ghost = new GameObject("Ghost");
		GhostPlayer player = ghost.AddComponent<GhostPlayer>();
		player.target = ghost.transform;
		bool done = false;
		player.onGhostPlayDone += () => done = true;
		player.Set(data);
		float worst = 0;
		// Runs up to 90 frames and stops as soon as playback reports it is done.
		for (int i = 0; i < 90 && !done; i++)
		{
			Host.Frame();
			Vector3 p = ghost.transform.position;
			float nearest = float.MaxValue;
			foreach (Vector3 q in path)
				nearest = Mathf.Min(nearest, (q - p).magnitude);
			worst = Mathf.Max(worst, nearest);
		}
		Assert.True(done);
		Assert.True(worst < 0.3f, "the ghost left the recorded path by " + worst);
		// Playback must end exactly on the last sample.
		Assert.Equal(data.samples[data.samples.Count - 1].position, ghost.transform.position);
	}
}
