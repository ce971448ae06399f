using System;
using System.IO;
using UnityEngine;

// Plays a GhostData back: moves the target along the samples, interpolating between them over time, in step with the recorder
// (a sample is placed at the frame it was taken); onGhostPlayDone at the last one.
public class GhostPlayer : MonoBehaviour {
	public event Action onGhostPlayDone;
	public Transform target;
	public bool paused;
	public GhostData info;

	float time;
	int idx;
	bool done;

	public static bool Exists(string _path) {
		return File.Exists(_path);
	}

	public void Set(GhostData _info) {
		info = _info;
		time = 0f;
		idx = 0;
		done = false;
		Place();
	}

	void Update() {
		if (paused || done) {
			return;
		}

		Place();
		time += Time.deltaTime;

		if (idx >= info.samples.Count - 1) {
			done = true;
			if (onGhostPlayDone != null) {
				onGhostPlayDone();
			}
		}
	}

	void Place() {
		if (info.samples.Count == 0) {
			idx = 0;
			return;
		}
		while (idx < info.samples.Count - 1 && info.samples[idx + 1].time <= time) {
			idx++;
		}

		GhostData.Sample a = info.samples[idx];
		if (idx == info.samples.Count - 1) {
			target.position = a.position;
			target.rotation = Quaternion.Euler(a.rotation);
			return;
		}
		GhostData.Sample b = info.samples[idx + 1];
		float k = Mathf.Clamp((time - a.time) / (b.time - a.time), 0f, 1f);
		target.position = Vector3.Lerp(a.position, b.position, k);
		target.rotation = Quaternion.Lerp(Quaternion.Euler(a.rotation), Quaternion.Euler(b.rotation), k);
	}

	// The velocity between the last two samples (the car goes on at it when the ghost ends).
	public Vector3 GetFinalSpeed() {
		int n = info.samples.Count;
		if (n < 2) {
			return Vector3.zero;
		}
		GhostData.Sample a = info.samples[n - 2];
		GhostData.Sample b = info.samples[n - 1];
		return (b.position - a.position) / (b.time - a.time);
	}
}
