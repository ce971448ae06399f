using System;
using UnityEngine;

public static partial class Scenes
{
	// The multiplayer states' part of the menu scenes: list items, match info pop-up, and the option names they compare.
	static void MultiplayerPrefabs()
	{
	}
}
