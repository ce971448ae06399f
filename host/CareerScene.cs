using System;
using UnityEngine;

public static partial class Scenes
{
	// The career map's part of the main menu scene (StateCareer, CareerMap, TierNode, TrackSelector).
	static void CareerPrefabs()
	{
	}
}
