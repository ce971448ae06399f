// Stand-in for the studio's Facebook sign-in wrapper: the profile ("me") and friends come from the local JSON file that the setting "facebookProfileFile" names;
// posts are written to the log and appended to facebook_posts.log in the data folder. Answers arrive on the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public static class BravoFacebookManager {
	public delegate void OnLogin(IFacebook.FriendData _user);
	public delegate void OnError(string _error);
	public delegate void OnFriends(List<IFacebook.FriendData> _friends);

	private class ProfileFile {
		public IFacebook.FriendData me;
		public List<IFacebook.FriendData> friends = new List<IFacebook.FriendData>();
	}

	private static IFacebook.FriendData user;

	private static ProfileFile Read(out string _error) {
		string file = Settings.Get("facebookProfileFile");
		string text = file == null ? null : Settings.ReadText(file);
		_error = text == null ? "Facebook profile file not found: " + file : null;
		if (text == null)
			return null;
		try {
			return JsonConvert.DeserializeObject<ProfileFile>(text);
		} catch (JsonException e) {
			_error = "Facebook profile file " + file + " is broken: " + e.Message;
			return null;
		}
	}

	public static void Login(OnLogin _onLogin, OnError _onError) {
		string error;
		ProfileFile profile = Read(out error);
		if (profile != null && profile.me == null)
			error = "no Facebook profile to log in with";
		if (error == null)
			user = profile.me;
		ServiceRunner.NextFrame(() => {
			if (error == null)
				_onLogin(profile.me);
			else
				_onError(error);
		});
	}

	public static bool IsUserLoggedIn() {
		return user != null;
	}

	public static void LogOut() {
		user = null;
	}

	public static void RetrieveFriends(OnFriends _onFriends, OnError _onError) {
		string error;
		ProfileFile profile = Read(out error);
		ServiceRunner.NextFrame(() => {
			if (error == null)
				_onFriends(profile.friends);
			else
				_onError(error);
		});
	}

	public static void RetrieveUserInfo(string _id, OnLogin _onUser, OnError _onError) {
		string error;
		ProfileFile profile = Read(out error);
		IFacebook.FriendData found = null;
		if (profile != null) {
			found = profile.me != null && profile.me.id == _id ? profile.me : profile.friends.Find(f => f.id == _id);
			if (found == null)
				error = "unknown Facebook user " + _id;
		}
		ServiceRunner.NextFrame(() => {
			if (error == null)
				_onUser(found);
			else
				_onError(error);
		});
	}

	public static void PublishScreenshot(string _message, Action _onSuccess, OnError _onError) {
		if (user == null) {
			ServiceRunner.NextFrame(() => _onError("not logged in to Facebook"));
			return;
		}
		Post("screenshot with message: " + _message);
		ServiceRunner.NextFrame(_onSuccess);
	}

	public static void ShowDialog(string _method, Dictionary<string, string> _args) {
		List<string> args = new List<string>();
		foreach (KeyValuePair<string, string> arg in _args)
			args.Add(arg.Key + "=" + arg.Value);
		Post("dialog " + _method + ": " + string.Join(", ", args));
	}

	private static void Post(string _what) {
		string line = DateTime.Now.ToString("s") + " " + (user != null ? user.id : "(not logged in)") + " posts " + _what;
		Debug.Log("Facebook: " + line);
		File.AppendAllText(Path.Combine(Application.persistentDataPath, "facebook_posts.log"), line + Environment.NewLine);
	}
}
