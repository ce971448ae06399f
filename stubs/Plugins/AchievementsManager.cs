// Stand-in for Google Play Games sign-in and achievements: a local player (name from the setting "playerName", else "Player"); progress is recorded, nothing is shown.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AchievementsManager {
	public static Dictionary<string, int> progress = new Dictionary<string, int>();
	private static bool loggedIn;
	private static string userName;

	// Signs the player in silently unless they signed out (GooglePlayMenu keeps that in PlayerPrefs).
	public static void Init(Action _onDone) {
		if (PlayerPrefs.GetInt("AchievementsLoggedInState", 1) == 1)
			LogIn(() => { }, (_e) => { });
		_onDone();
	}

	public static void LogIn(Action _onSuccess, Action<string> _onFail) {
		userName = Settings.Get("playerName") ?? "Player";
		loggedIn = true;
		PlayerPrefs.SetInt("AchievementsLoggedInState", 1);
		Debug.Log("Google Play: signed in as " + userName);
		_onSuccess();
	}

	public static bool IsUserLoggedIn() {
		return loggedIn;
	}

	public static string GetUserName() {
		return loggedIn ? userName : null;
	}

	public static void Show() {
		Debug.Log("Google Play achievements (not shown here): " + (progress.Count == 0 ? "none" : string.Join(", ", progress)));
	}

	public static void ReportProgress(string _id, int _progress, Action _onSuccess, Action<string> _onFail) {
		if (!loggedIn) {
			_onFail("not signed in to Google Play");
			return;
		}
		int old;
		progress[_id] = progress.TryGetValue(_id, out old) ? Math.Max(old, _progress) : _progress;
		_onSuccess();
	}
}
