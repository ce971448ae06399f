using System;
using UnityEngine;

public static partial class Scenes
{
	// "classic_menu": the classic MenuState (championship, time trial, team, options, multiplayer).
	static void ClassicMenu()
	{
		EnsureBlackboard();
	}

	static void ClassicMenuPrefabs()
	{
	}
}
