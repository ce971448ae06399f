using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the host does, each time on a fresh engine and a data folder of its own.
public static class TestGame
{
	public static string Fresh()
	{
		Engine.Reset();
		Host.pendingScene = null;
		Host.missingScene = null;
		Engine.exceptions.Clear();
		MenuState2.jumpToMap = MenuState2.jumpToMultiplayer = MenuState.jumpToMultiplayer = false;
		string dir = Path.Combine(Path.GetTempPath(), "trn2-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Application.persistentDataPath = dir;
		return dir;
	}

	// A save as the game writes it, with the tutorial at the given state.
	public static SaveGame Save(SaveGame.TutorialInfo.MaintutorialState _state)
	{
		SaveGame save = new SaveGame();
		save.tutorialInfo.mainTutorialState = _state;
		DataStore.Save(save, DataStore.persistentDataPath + "/savegame.json");
		return save;
	}

	public static bool WaitFor(Func<bool> _done, float _seconds)
	{
		for (float t = 0; t < _seconds; t += Host.frameTime)
		{
			if (_done())
				return true;
			Host.Frame();
		}
		return _done();
	}

	// Boots from the splash until the game leaves it.
	public static string Boot()
	{
		Host.Start("splash");
		Assert.True(WaitFor(() => Application.loadedLevelName != "splash", 15), "the boot never left the splash");
		return Application.loadedLevelName;
	}
}
