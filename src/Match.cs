using System;
using System.Collections;

[Serializable]
public class Match
{
	[Serializable]
	public class PlayerData
	{
		public User user;
		public int score;
		
		/// <summary>
		/// Placeholder player: a User built from an empty string and null, with a score of -1.
		/// </summary>
		public PlayerData()
		{
			user = new User(string.Empty, null);
			score = -1;
		}
		public PlayerData(User _user, int _score)
		{
			user = _user;
			score = _score;
		}
	}
	
	[Serializable]
	public class RaceData
	{
		public string scenario;
		public int circuitIdx;
		
		public string ghost0URL;
		public string ghost1URL;
		
		public RaceData(string _scenario, int _circuitIdx, string _ghost0, string _ghost1)
		{
			scenario = _scenario;
			circuitIdx = _circuitIdx;
			
			ghost0URL = _ghost0;
			ghost1URL = _ghost1;
		}
		/// <summary>
		/// Only index 0 selects ghost0URL; every other value, including 1, -1 or 5, selects
		/// ghost1URL.
		/// </summary>
		public string GetGhost(int _idx)
		{
			return _idx == 0 ? ghost0URL : ghost1URL;
		}
		/// <summary>
		/// Same index rule as GetGhost: 0 writes ghost0URL, any other value writes ghost1URL.
		/// </summary>
		public void SetGhost(int _idx, string _URL)
		{
			if(_idx == 0)
				ghost0URL = _URL;
			else
				ghost1URL = _URL;
		}
	}
	
	public enum MatchState { WatchingResults, RaceAgainstOpponent, RecordingRaceForOpponent , AwaitingTurn }
	
	public string matchId;
	public string pendingId;
	
	public PlayerData player0;
	public PlayerData player1;
	
	public int turn;
	
	/// <summary>
	/// solvedRace is stored under the race0 keys and onGoingRace under the race1 keys.
	/// </summary>
	public RaceData solvedRace;
	public RaceData onGoingRace;
	
	
	public Match()
	{}
	
	public PlayerData GetPlayer(int _idx)
	{
		return _idx == 0 ? player0 : player1;
	}
	
	/// <summary>
	/// With the turn matching that index: both solved ghosts set gives WatchingResults if
	/// onGoingRace has any ghost, else RecordingRaceForOpponent; no solved ghost gives
	/// RecordingRaceForOpponent; exactly one gives RaceAgainstOpponent. Otherwise the state is
	/// AwaitingTurn. solvedRace is read without a null check.
	/// </summary>
	public MatchState RaceState
	{
		get
		{
			if(turn == TRN2Utils.GetAssynchPlayerIdx(this))
			{
				if(!string.IsNullOrEmpty(solvedRace.ghost0URL) && !string.IsNullOrEmpty(solvedRace.ghost1URL))
				{
					if(onGoingRace != null && (!string.IsNullOrEmpty(onGoingRace.ghost0URL) || !string.IsNullOrEmpty(onGoingRace.ghost1URL)))
						return MatchState.WatchingResults;
					else
						return MatchState.RecordingRaceForOpponent;
				}
				else if(string.IsNullOrEmpty(solvedRace.ghost0URL) && string.IsNullOrEmpty(solvedRace.ghost1URL))
				{
					return MatchState.RecordingRaceForOpponent;
				}
				else
				{
					return MatchState.RaceAgainstOpponent;
				}
			}
			else
				return MatchState.AwaitingTurn;
		}
	}

	/// <summary>
	/// objectId and the race scenario keys are read with ToString, so a missing one throws.
	/// pendingId is optional. A ghost entry is a nested table whose "base64" value becomes the
	/// string; an absent entry yields null.
	/// </summary>
	public static Match Decode(Hashtable _table)
	{
		Match match = new Match();
		
		match.matchId = _table["objectId"].ToString(); 
		if(_table.Contains("pendingId"))
			match.pendingId = (string)_table["pendingId"];
		
		// Convert.ToInt32 returns 0 for a null value, so a missing turn, score or circuit index
		// decodes as 0.
		match.turn = Convert.ToInt32(_table["turn"]);
		
		
		match.player0 = new PlayerData(User.Decode((Hashtable)_table["p0"]), Convert.ToInt32(_table["scoreP0"]));
		match.player1 = new PlayerData(User.Decode((Hashtable)_table["p1"]), Convert.ToInt32(_table["scoreP1"]));
		
		match.solvedRace = new RaceData(_table["race0scenario"].ToString(), Convert.ToInt32(_table["race0circuitIdx"]),
			_table["race0ghostP0"] != null ? ((Hashtable)_table["race0ghostP0"])["base64"].ToString() : null,
			_table["race0ghostP1"] != null ? ((Hashtable)_table["race0ghostP1"])["base64"].ToString() : null);
		match.onGoingRace = new RaceData(_table["race1scenario"].ToString(), Convert.ToInt32(_table["race1circuitIdx"]),
			_table["race1ghostP0"] != null ? ((Hashtable)_table["race1ghostP0"])["base64"].ToString() : null,
			_table["race1ghostP1"] != null ? ((Hashtable)_table["race1ghostP1"])["base64"].ToString() : null);

		return match;
	}
    public Hashtable Encode()
    {
        Hashtable table = new Hashtable();
        table["objectId"] = matchId;
        table["pendingId"] = pendingId;
        table["turn"] = turn;

        table["p0"] = ParseCalls.CreatePointer("TRN2User", player0.user.objectId);
        table["scoreP0"] = player0.score;
        // p1 is written only when the second user has an objectId, so a match without a second
        // player leaves the key out. pendingId is written even when null.
        if (!string.IsNullOrEmpty(player1.user.objectId))
            table["p1"] = ParseCalls.CreatePointer("TRN2User", player1.user.objectId);
        table["scoreP1"] = player1.score;
        table["race0scenario"] = solvedRace.scenario;
        table["race0circuitIdx"] = solvedRace.circuitIdx;
        // Ghost strings go to CreateBytes as they are, null or empty included.
        table["race0ghostP0"] = ParseCalls.CreateBytes(solvedRace.ghost0URL);
        table["race0ghostP1"] = ParseCalls.CreateBytes(solvedRace.ghost1URL);

        table["race1scenario"] = onGoingRace.scenario;
        table["race1circuitIdx"] = onGoingRace.circuitIdx;
        table["race1ghostP0"] = ParseCalls.CreateBytes(onGoingRace.ghost0URL);
        table["race1ghostP1"] = ParseCalls.CreateBytes(onGoingRace.ghost1URL);

        return table;
    }
}
