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
		// Scene, exception and menu-jump state is static. Clearing it keeps one test's leftovers
		// out of the next.
		Host.pendingScene = null;
		Host.missingScene = null;
		Engine.exceptions.Clear();
		MenuState2.jumpToMap = MenuState2.jumpToMultiplayer = MenuState.jumpToMultiplayer = false;
		// A new folder on every call keeps each test's save file to itself.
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
		// Time advances one host frame at a time. The check after the loop counts a condition met
		// on the last frame.
		for (float t = 0; t < _seconds; t += Host.frameTime)
		{
			if (_done())
				return true;
			Host.Frame();
		}
		return _done();
	}

	// The main menu on a save past the tutorial, changed as the test needs, past the new-parts pop-up.
	public static SaveGame MainMenu(Action<SaveGame> _edit)
	{
		Fresh();
		SaveGame save = new SaveGame();
		save.tutorialInfo.mainTutorialState = SaveGame.TutorialInfo.MaintutorialState.Done;
		// nAffordableItems is set to 10000 here.
		save.nAffordableItems = 10000;
		_edit(save);
		DataStore.Save(save, DataStore.persistentDataPath + "/savegame.json");
		Host.Start("main_menu");
		Host.Wait(1);
		// The result is not asserted, so a menu without the pop-up still goes on.
		Host.Touch("cancelButton");
		Host.Wait(0.5f);
		return save;
	}

	public static void Touch(string _name)
	{
		Assert.True(Host.Touch(_name), "no " + _name + " on screen:\n" + Host.Screen());
		// Half a second after each touch lets the screen change.
		Host.Wait(0.5f);
	}

	public static FSM.State CurrentState()
	{
		return UnityEngine.Object.FindObjectOfType<MenuState2>().fsm.GetCurrentState();
	}

	// The main menu's multiplayer list, once the player is logged in and the matches are in.
	public static void OpenMultiplayer()
	{
		Touch("Multiplayer");
		Assert.True(WaitFor(() => !string.IsNullOrEmpty(Blackboard.Instance.saveGame.parseUser), 20), Host.Screen());
		Host.Wait(1);
		Assert.True(WaitFor(() => UnityEngine.Object.FindObjectOfType<LoadingPopUp>() == null, 20), Host.Screen());
		Host.Wait(1);
	}

	// A Facebook profile of the test's own for the stand-in sign-in.
	public static void WithProfile(string _json, Action _test)
	{
		string path = Path.Combine(Path.GetTempPath(), "trn2-profile-" + Guid.NewGuid().ToString("N") + ".json");
		File.WriteAllText(path, _json);
		// Logging out first means the next sign-in has to read this profile file.
		Environment.SetEnvironmentVariable("TRN2_facebookProfileFile", path);
		BravoFacebookManager.LogOut();
		try
		{
			_test();
		}
		finally
		{
			// The variable is cleared even when the test fails, so later tests do not pick up the
			// profile.
			Environment.SetEnvironmentVariable("TRN2_facebookProfileFile", null);
		}
	}

	// Boots from the splash until the game leaves it.
	public static string Boot()
	{
		Host.Start("splash");
		Assert.True(WaitFor(() => Application.loadedLevelName != "splash", 15), "the boot never left the splash");
		return Application.loadedLevelName;
	}
}
