/*
 * Every call here builds a REST request with CreateRequest, sends it through Send and decodes the
 * JSON reply into a Hashtable for a callback; failures go straight to the caller's _onFailed.
 * Query filters go as a JSON where clause. Pointers from CreatePointer and operators from Operator
 * are the values that match pointer fields and exclude ids. Matches live in two classes: a pending
 * match is a PendingMatch object whose pendingId equals its objectId, and GetRandomMatch turns one
 * into a Match object with a second player. Nothing is cached: each call is one request, or two
 * for QueryRandom.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// The game's calls to its Parse backend (REST API): users (TRN2User), matches (Match), pending matches (PendingMatch), push channels.
public static class ParseCalls {
	public delegate void OnUserRetrieved(User _user);
	public delegate void OnMatchRetrieved(Match _match);
	public delegate void OnMatchesRetrieved(List<Match> _matches);

	const string USER_CLASS = "TRN2User";
	const string MATCH_CLASS = "Match";
	const string PENDING_MATCH_CLASS = "PendingMatch";

	/// <summary>
	/// The pointer shape is how a where clause matches pointer fields such as p0 and p1 against a
	/// user's objectId.
	/// </summary>
	public static object CreatePointer(string _className, string _objectId) {
		Hashtable pointer = new Hashtable();
		pointer["__type"] = "Pointer";
		pointer["className"] = _className;
		pointer["objectId"] = _objectId;
		return pointer;
	}

	// Parse's Bytes shape without "__type": parse-server's PostgreSQL adapter cannot update Bytes fields, an object field it can.
	public static object CreateBytes(string _base64) {
		if (string.IsNullOrEmpty(_base64))
			return null;
		Hashtable bytes = new Hashtable();
		bytes["base64"] = _base64;
		return bytes;
	}

	public static bool AppLaunchedFromPush() {
		return false;
	}

	public static void CreateUser(Hashtable _userData, OnUserRetrieved _onUserCreated, HTTPRequest.OnRequestFailed _onFailed) {
		// The caller's table is copied so removing objectId does not change it; the server assigns
		// the new id, and the callback reads facebookId from the copy (null when absent).
		Hashtable body = _userData != null ? new Hashtable(_userData) : new Hashtable();
		body.Remove("objectId");
		Send("POST", "/classes/" + USER_CLASS, body, (ht) => {
			_onUserCreated(new User((string)ht["objectId"], (string)body["facebookId"]));
		}, _onFailed);
	}

	public static void GetUser(string _objectId, OnUserRetrieved _onUserRetrieved, HTTPRequest.OnRequestFailed _onFailed) {
		Send("GET", "/classes/" + USER_CLASS + "/" + _objectId, null, (ht) => {
			_onUserRetrieved(User.Decode(ht));
		}, _onFailed);
	}

	public static void GetUserWithFacebookId(string _facebookId, OnUserRetrieved _onUserRetrieved, HTTPRequest.OnRequestFailed _onFailed) {
		Hashtable where = new Hashtable();
		where["facebookId"] = _facebookId;
		// Only the first hit is fetched; no hit gives the callback null rather than a failure.
		Query(USER_CLASS, where, "limit=1", (results) => {
			_onUserRetrieved(results.Count > 0 ? User.Decode(results[0]) : null);
		}, _onFailed);
	}

	public static void SetUserFacebookId(User _user, string _facebookId, OnUserRetrieved _onUserUpdated, HTTPRequest.OnRequestFailed _onFailed) {
		Hashtable body = new Hashtable();
		body["facebookId"] = _facebookId;
		// The local user is changed only after the server accepts the update.
		Send("PUT", "/classes/" + USER_CLASS + "/" + _user.objectId, body, (ht) => {
			_user.facebookId = _facebookId;
			_onUserUpdated(_user);
		}, _onFailed);
	}

	// A random user that is neither the player nor an opponent in one of the player's matches.
	public static void GetRandomOpponent(User _user, List<Match> _matches, OnUserRetrieved _onUserRetrieved, HTTPRequest.OnRequestFailed _onFailed) {
		ArrayList excluded = new ArrayList();
		excluded.Add(_user.objectId);
		if (_matches != null) {
			foreach (Match m in _matches) {
				foreach (Match.PlayerData player in new Match.PlayerData[] { m.player0, m.player1 }) {
					// Players with an empty objectId are skipped, so no empty id goes into the
					// $nin list.
					if (!string.IsNullOrEmpty(player.user.objectId))
						excluded.Add(player.user.objectId);
				}
			}
		}
		Hashtable where = new Hashtable();
		where["objectId"] = Operator("$nin", excluded);
		QueryRandom(USER_CLASS, where, null, (ht) => {
			// An empty result is reported through _onFailed, so _onUserRetrieved never gets null.
			if (ht != null)
				_onUserRetrieved(User.Decode(ht));
			else
				_onFailed(404, 101, "No opponent found");
		}, _onFailed);
	}

	public static void CreateMatch(User _opponent, OnMatchRetrieved _onMatchCreated, HTTPRequest.OnRequestFailed _onFailed) {
		Match match = new Match();
		match.player0 = new Match.PlayerData(Blackboard.Instance.assynchMatchInfo.user, 0);
		match.player1 = new Match.PlayerData(_opponent, 0);
		// Both races start empty; SaveMatch creates the object with a POST when matchId is null.
		match.solvedRace = new Match.RaceData(string.Empty, 0, null, null);
		match.onGoingRace = new Match.RaceData(string.Empty, 0, null, null);
		SaveMatch(MATCH_CLASS, match, _onMatchCreated, _onFailed);
	}

	public static void UpdateMatch(Match _match, OnMatchRetrieved _onMatchUpdated, HTTPRequest.OnRequestFailed _onFailed) {
		SaveMatch(MATCH_CLASS, _match, _onMatchUpdated, _onFailed);
	}

	public static void DeleteMatch(Match _match, OnMatchRetrieved _onMatchDeleted, HTTPRequest.OnRequestFailed _onFailed) {
		// A match still stored as a pending object has matchId equal to pendingId (set by
		// UploadPendingMatch), so its delete goes to the PendingMatch class.
		string className = _match.matchId == _match.pendingId ? PENDING_MATCH_CLASS : MATCH_CLASS;
		Send("DELETE", "/classes/" + className + "/" + _match.matchId, null, (ht) => { _onMatchDeleted(_match); }, _onFailed);
	}

	public static void GetUserMatches(string _userId, OnMatchesRetrieved _onMatchesRetrieved, HTTPRequest.OnRequestFailed _onFailed) {
		// The two clauses combine as "user is p0 or user is p1".
		ArrayList or = new ArrayList();
		foreach (string player in new string[] { "p0", "p1" }) {
			Hashtable clause = new Hashtable();
			clause[player] = CreatePointer(USER_CLASS, _userId);
			or.Add(clause);
		}
		Hashtable where = new Hashtable();
		where["$or"] = or;
		QueryMatches(MATCH_CLASS, where, _onMatchesRetrieved, _onFailed);
	}

	// Matches the user raced alone, waiting for a random opponent (new match-making mode).
	public static void GetUserPendingMatches(string _userId, OnMatchesRetrieved _onMatchesRetrieved, HTTPRequest.OnRequestFailed _onFailed) {
		Hashtable where = new Hashtable();
		where["p0"] = CreatePointer(USER_CLASS, _userId);
		QueryMatches(PENDING_MATCH_CLASS, where, _onMatchesRetrieved, _onFailed);
	}

	public static void UploadPendingMatch(Match _match, OnMatchRetrieved _onMatchUploaded, HTTPRequest.OnRequestFailed _onFailed) {
		Hashtable body = _match.Encode();
		// Both ids are dropped because the server creates the object's id; afterwards matchId and
		// pendingId both hold that new id.
		body.Remove("objectId");
		body.Remove("pendingId");
		Send("POST", "/classes/" + PENDING_MATCH_CLASS, body, (ht) => {
			_match.matchId = _match.pendingId = (string)ht["objectId"];
			_onMatchUploaded(_match);
		}, _onFailed);
	}

	// Takes a random pending match of another player (not one the user already plays) and makes it a match with the user as player 1, or gives null.
	public static void GetRandomMatch(User _user, List<Match> _matches, OnMatchRetrieved _onMatchRetrieved, HTTPRequest.OnRequestFailed _onFailed) {
		ArrayList players = new ArrayList();
		ArrayList pendingIds = new ArrayList();
		players.Add(CreatePointer(USER_CLASS, _user.objectId));
		if (_matches != null) {
			foreach (Match m in _matches) {
				// The opponent is whichever player is not the user, so pending matches of players
				// the user already races against are excluded too.
				string opponentId = m.GetPlayer(m.player0.user.objectId == _user.objectId ? 1 : 0).user.objectId;
				if (!string.IsNullOrEmpty(opponentId))
					players.Add(CreatePointer(USER_CLASS, opponentId));
				// Pending matches the user has already joined are excluded by id, so the same one
				// is not picked twice.
				if (!string.IsNullOrEmpty(m.pendingId))
					pendingIds.Add(m.pendingId);
			}
		}
		Hashtable where = new Hashtable();
		where["p0"] = Operator("$nin", players);
		where["objectId"] = Operator("$nin", pendingIds);
		QueryRandom(PENDING_MATCH_CLASS, where, "include=p0", (ht) => {
			if (ht == null) {
				_onMatchRetrieved(null);
				return;
			}
			// The decoded match keeps the pending object's id as pendingId, while a null matchId
			// makes SaveMatch POST a new Match object; the pending object itself is left in place
			// here.
			ht["pendingId"] = ht["objectId"];
			Match match = Match.Decode(ht);
			match.matchId = null;
			match.player1.user = _user;
			SaveMatch(MATCH_CLASS, match, _onMatchRetrieved, _onFailed);
		}, _onFailed);
	}

	public static void DeletePendingMatch(string _pendingId, Action _onDeleted, HTTPRequest.OnRequestFailed _onFailed) {
		Send("DELETE", "/classes/" + PENDING_MATCH_CLASS + "/" + _pendingId, null, (ht) => { _onDeleted(); }, _onFailed);
	}

	// The device's installation follows this one channel only (an empty channel unsubscribes).
	public static void SubscribeToChannel(string _channel, Action _onSubscribed, HTTPRequest.OnRequestFailed _onFailed) {
		string installationId = GetInstallationId();
		ArrayList channels = new ArrayList();
		// An empty channel leaves the list empty, which replaces any earlier subscription with
		// none.
		if (!string.IsNullOrEmpty(_channel))
			channels.Add(_channel);
		Hashtable body = new Hashtable();
		body["deviceType"] = "android";
		body["installationId"] = installationId;
		// The installation id is also sent as the device token, so the same file-based id is used
		// for both.
		body["deviceToken"] = installationId;
		body["channels"] = channels;
		Send("POST", "/installations", body, (ht) => { _onSubscribed(); }, _onFailed);
	}

	// Parse only accepts pushes sent with the master key, which stays on the server: its cloud function sends the push.
	public static void SendPushToChannel(string _channel, string _message, Action _onSent, HTTPRequest.OnRequestFailed _onFailed) {
		Hashtable body = new Hashtable();
		body["channel"] = _channel;
		body["message"] = _message;
		Send("POST", "/functions/sendPushToChannel", body, (ht) => { _onSent(); }, _onFailed);
	}

	static void SaveMatch(string _className, Match _match, OnMatchRetrieved _onMatchSaved, HTTPRequest.OnRequestFailed _onFailed) {
		Hashtable body = _match.Encode();
		// The id goes in the URL, never in the body.
		body.Remove("objectId");
		// A null matchId means the match has no server object yet: POST creates one and stores its
		// id; otherwise PUT updates it in place.
		if (_match.matchId == null) {
			Send("POST", "/classes/" + _className, body, (ht) => {
				_match.matchId = (string)ht["objectId"];
				_onMatchSaved(_match);
			}, _onFailed);
		}
		else {
			Send("PUT", "/classes/" + _className + "/" + _match.matchId, body, (ht) => { _onMatchSaved(_match); }, _onFailed);
		}
	}

	static void QueryMatches(string _className, Hashtable _where, OnMatchesRetrieved _onMatchesRetrieved, HTTPRequest.OnRequestFailed _onFailed) {
		// include replaces the p0 and p1 pointers with full user objects; results come most
		// recently updated first, at most 1000.
		Query(_className, _where, "include=p0,p1&order=-updatedAt&limit=1000", (results) => {
			List<Match> matches = new List<Match>();
			foreach (Hashtable ht in results) {
				// Pending objects get pendingId from objectId, which is what DeleteMatch uses to
				// route their deletion.
				if (_className == PENDING_MATCH_CLASS)
					ht["pendingId"] = ht["objectId"];
				matches.Add(Match.Decode(ht));
			}
			_onMatchesRetrieved(matches);
		}, _onFailed);
	}

	// Counts the objects matching _where, then fetches one of them at a random position (null when there is none).
	static void QueryRandom(string _className, Hashtable _where, string _options, Action<Hashtable> _onRetrieved, HTTPRequest.OnRequestFailed _onFailed) {
		// count=1 with limit=0 returns only the number of matching objects, no rows.
		Send("GET", "/classes/" + _className + "?where=" + Uri.EscapeDataString(HTTP.JsonSerializer.Encode(_where)) + "&count=1&limit=0", null, (ht) => {
			int count = Convert.ToInt32(ht["count"]);
			if (count == 0) {
				_onRetrieved(null);
				return;
			}
			// Ordering by createdAt keeps positions stable for skip; with count 5, Range gives 0
			// to 4, so skip picks one of the five. The count can change between the two requests,
			// and an empty second result gives null.
			string options = "order=createdAt&limit=1&skip=" + UnityEngine.Random.Range(0, count) + (_options != null ? "&" + _options : string.Empty);
			Query(_className, _where, options, (results) => { _onRetrieved(results.Count > 0 ? results[0] : null); }, _onFailed);
		}, _onFailed);
	}

	static void Query(string _className, Hashtable _where, string _options, Action<List<Hashtable>> _onResults, HTTPRequest.OnRequestFailed _onFailed) {
		// _options is appended after "&", so every caller passes a non-empty option string.
		Send("GET", "/classes/" + _className + "?where=" + Uri.EscapeDataString(HTTP.JsonSerializer.Encode(_where)) + "&" + _options, null, (ht) => {
			List<Hashtable> results = new List<Hashtable>();
			foreach (Hashtable result in (IEnumerable)ht["results"])
				results.Add(result);
			_onResults(results);
		}, _onFailed);
	}

	static void Send(string _method, string _path, Hashtable _body, Action<Hashtable> _onDone, HTTPRequest.OnRequestFailed _onFailed) {
		HTTPRequest.DoRequest(CreateRequest(_method, _path, _body), (r) => {
			// Each reply body is decoded as a JSON object, including DELETE replies whose contents
			// the callbacks ignore.
			_onDone((Hashtable)HTTP.JsonSerializer.Decode(r.response.Text));
		}, _onFailed);
	}

	static HTTP.Request CreateRequest(string _method, string _path, Hashtable _body) {
		// Trimming the trailing slash keeps a configured base URL ending in "/" from producing
		// "//" before the path.
		string url = Settings.Get("parseServerURL").TrimEnd('/') + _path;
		// GET and DELETE pass a null body and send none.
		HTTP.Request request = _body != null ? new HTTP.Request(_method, url, _body) : new HTTP.Request(_method, url);
		request.SetHeader("X-Parse-Application-Id", Settings.Get("parseApplicationId"));
		request.SetHeader("X-Parse-REST-API-Key", Settings.Get("parseRestApiKey"));
		return request;
	}

	static Hashtable Operator(string _operator, object _value) {
		Hashtable op = new Hashtable();
		op[_operator] = _value;
		return op;
	}

	// Parse identifies a device by its installation id: one per data folder, kept in a file like the Parse SDK does.
	static string GetInstallationId() {
		string path = Path.Combine(Application.persistentDataPath, "parseInstallationId");
		// The first call creates a new GUID; later calls read the same file back, so the id
		// survives restarts until the data folder is cleared.
		if (!File.Exists(path))
			File.WriteAllText(path, Guid.NewGuid().ToString());
		return File.ReadAllText(path);
	}
}
