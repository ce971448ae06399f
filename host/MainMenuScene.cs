using System;
using UnityEngine;

public static partial class Scenes
{
	// "main_menu": MenuState2 with its states, bars and cars.
	static void MainMenu()
	{
		EnsureBlackboard();
	}

	static void MainMenuPrefabs()
	{
	}
}
