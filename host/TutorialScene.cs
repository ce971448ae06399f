using System;
using UnityEngine;

public static partial class Scenes
{
	// The tutorial components in the scenes where the code expects them (the first race's track, "main_menu").
	static void TutorialPrefabs()
	{
	}
}
