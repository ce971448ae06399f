// Stand-in for the Fyber rewarded-video wrapper: no video is shown, so the reward never comes, unless a test's own call GrantNextVideo() grants the next one.
using System;
using UnityEngine;

public class FyberManager : MonoBehaviour {
	private static FyberManager instance;
	private static bool grantNextVideo;

	public static FyberManager Instance {
		get {
			if (instance == null) {
				GameObject go = new GameObject("FyberManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<FyberManager>();
			}
			return instance;
		}
	}

	// Test hook only: the next LoadVideoReward completes.
	public static void GrantNextVideo() {
		grantNextVideo = true;
	}

	void Awake() {
		instance = this;
	}

	public void LoadVideoReward(Action _onCompleted, Action _onFailed) {
		bool granted = grantNextVideo;
		grantNextVideo = false;
		Debug.Log(granted ? "Fyber: rewarded video granted by the test" : "Fyber: no video is shown here");
		ServiceRunner.NextFrame(granted ? _onCompleted : _onFailed);
	}
}
