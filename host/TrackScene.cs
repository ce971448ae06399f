using System;
using UnityEngine;

public static partial class Scenes
{
	// A track scene ("track_" + the stage's scene): RaceState with a closed circuit, its goal and prefabs.
	static void Track(string _name)
	{
		EnsureBlackboard();
	}

	static void TrackPrefabs()
	{
	}
}
