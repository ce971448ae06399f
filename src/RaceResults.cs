/*
 * Results table for a race. The first AddRank call builds eight rows, the prefab plus seven copies
 * spaced sepY apart downward, hidden. Every call then adds the entry, sorts all entries by
 * ascending time, and rewrites the visible rows.
 */
using UnityEngine;
using System;

using System.Collections.Generic;

public class RaceResults : MonoBehaviour {

	class RankInfo
	{
		public string name;
		public float time;
		
		public RankInfo(string _name, float _time)
		{
			name = _name;
			time = _time;
		}
	}

	public GameObject rankPrefab;
	
	private Transform[] ranks;
	private int currentRankIdx;
	
	private List<RankInfo> rankInfos = new List<RankInfo>(); 
	
	private float sepY = 48;
	
	public void AddRank(string _name, float _time)
	{
		if(ranks == null)
		{
			currentRankIdx = 0;
			int nRanks = 8;
			
			ranks = new Transform[nRanks];
			ranks[0] = rankPrefab.transform;
			
			for(int i = 1; i < nRanks; i++)
			{
				ranks[i] = (Instantiate(rankPrefab, rankPrefab.transform.position, rankPrefab.transform.rotation) as GameObject).transform; 
				ranks[i].parent = rankPrefab.transform.parent;
				
				
				ranks[i].position = new Vector3(ranks[i].position.x, rankPrefab.transform.position.y - i * sepY, ranks[i].position.z);
				
				ranks[i].gameObject.SetActive(false);
			}
			
			// This only sets the initial capacity; entries past eight still get added.
			rankInfos.Capacity = nRanks;
		}
		
		rankInfos.Add(new RankInfo(_name, _time));
		
		rankInfos.Sort(delegate(RankInfo r1, RankInfo r2) 
			{
      			return r1.time.CompareTo(r2.time);
    		}
			);
		// After n calls, the first min(n, 8) rows are shown and rewritten, because sorting can
		// move earlier entries down. Adding 62 and then 58 shows 58 in position 1 and 62 in
		// position 2. A ninth or later entry appears only if it sorts into the top eight.
		for(int i = 0; i <= currentRankIdx && i < ranks.Length; i++)
		{
			ranks[i].FindChild("Position").GetComponent<BravoText>().SetText(string.Empty + (i + 1));
			ranks[i].FindChild("Name").GetComponent<BravoText>().SetText(rankInfos[i].name);
			ranks[i].FindChild("Time").GetComponent<BravoText>().SetText(TRN2Utils.TimeToString(rankInfos[i].time));
			
			ranks[i].gameObject.SetActive(true);
		}
		
		currentRankIdx++;
	}
}
