using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// Records a car into a GhostData: one sample, then frameSkip frames skipped, up to maxSamples (then onGhostRecordFull).
public class GhostRecorder : MonoBehaviour {
	public event Action onGhostRecordFull;
	public bool paused;

	Transform target;
	GhostData data = new GhostData();
	int frameSkip;
	int maxSamples = int.MaxValue;
	int frame;
	float time;

	public void SetTarget(Transform _target, Blackboard.RaceConfig.CPUSettings _specs, Dictionary<string, int> _carData) {
		target = _target;
		data = new GhostData();
		data.specs = _specs;
		data.carData = new Dictionary<string, int>(_carData);
		frame = 0;
		time = 0f;
	}

	public void SetFrameSkip(int _frameSkip, int _maxSamples) {
		frameSkip = _frameSkip;
		maxSamples = _maxSamples;
	}

	// Nothing is sampled while the game is paused (no time goes by).
	void Update() {
		if (paused || Time.deltaTime == 0f) {
			return;
		}

		if (frame % (frameSkip + 1) == 0) {
			AddSample(time);

			if (data.samples.Count >= maxSamples) {
				paused = true;
				if (onGhostRecordFull != null) {
					onGhostRecordFull();
				}
			}
		}
		frame++;
		time += Time.deltaTime;
	}

	// A race that ended at the line is saved with a last sample there, at the race time.
	public byte[] Save(float _raceTime) {
		data.raceTime = _raceTime;
		if (!float.IsInfinity(_raceTime) && (data.samples.Count == 0 || data.samples[data.samples.Count - 1].time < _raceTime)) {
			AddSample(_raceTime);
		}
		return data.ToBytes();
	}

	void AddSample(float _time) {
		GhostData.Sample sample = new GhostData.Sample();
		sample.time = _time;
		sample.position = target.position;
		sample.rotation = target.rotation.eulerAngles;
		data.samples.Add(sample);
	}

	public void Save(string _path, float _raceTime) {
		File.WriteAllBytes(_path, Save(_raceTime));
	}
}
