/*
 * Drives the main menu through TestGame.MainMenu, which writes a save past the tutorial, applies
 * each test's edit to it and starts the menu on it. Tests then touch controls by name and check
 * the menu's state machine, the text on screen and the save written to disk. Each call starts from
 * a fresh data folder, so no save from an earlier test is read.
 */
using UnityEngine;
using Xunit;

public class MainMenuTests
{
	[Fact]
	public void TheMainMenuShowsItsOptionsAndATouchOnCareerEntersTheCareer()
	{
		TestGame.MainMenu(_s => { });
		Assert.IsType<StateMainMenu>(TestGame.CurrentState());
		foreach (string option in new[] { "Workshop", "Career", "Multiplayer", "Options", "Gacha" })
			Assert.Contains("\"" + option + "\"", Host.Screen());
		Assert.DoesNotContain("MultiplayerFuel", Host.Screen());
		Assert.DoesNotContain("backButton", Host.Screen());
		TestGame.Touch("Career");
		Assert.IsType<StateCareer>(TestGame.CurrentState());
	}

	[Fact]
	public void ATouchOnACarOpensTheWorkshopForIt()
	{
		TestGame.MainMenu(_s => { });
		TestGame.Touch("Boat");
		Host.Wait(1);
		Assert.IsType<StateWorkshop>(TestGame.CurrentState());
		// Touching Boat must open the workshop on a car of the water category.
		Assert.Equal(Blackboard.ScenarioType.WATER, Object.FindObjectOfType<MenuState2>().selectedCar.category);
	}

	[Fact]
	public void EscapeAsksToQuitOnTheMainMenuAndNotInTheWorkshop()
	{
		TestGame.MainMenu(_s => { });
		TestGame.Touch("Workshop");
		// In the workshop, Escape must neither leave the workshop nor open the quit pop-up.
		Host.Key(KeyCode.Escape, 0f);
		Host.Wait(1);
		Assert.IsType<StateWorkshop>(TestGame.CurrentState());
		Assert.Null(Object.FindObjectOfType<CharacterPopUp>());
		TestGame.Touch("Back");
		Host.Key(KeyCode.Escape, 0f);
		Host.Wait(1);
		Assert.Contains("\"Do you want to quit the game?\"", Host.Screen());
	}

	[Fact]
	public void TheOptionsSaveAChangedVolumeAndControlType()
	{
		TestGame.MainMenu(_s => { });
		SaveGame.GameConfig before = Blackboard.Instance.saveGame.gameConfig;
		float volume = before.musicVolume;
		SaveGame.GameConfig.ControlType control = before.controlType;
		TestGame.Touch("Options");
		Host.Wait(1);
		Assert.DoesNotContain("resumeButton", Host.Screen());
		// A 30 pixel drag to the left on the volume slider; the saved volume must then be more
		// than 0.05 lower.
		Host.Drag(Host.ScreenPosition(Host.FindControl("musicVolumeSlider").gameObject), new Vector2(-30, 0));
		TestGame.Touch("toggleControlButton");
		TestGame.Touch("Back");
		Host.Wait(1);

		// Reads the file, not the in-memory save, so this checks that leaving the options wrote
		// the change to disk.
		SaveGame saved = DataStore.Load<SaveGame>(DataStore.persistentDataPath + "/savegame.json");
		Assert.True(saved.gameConfig.musicVolume < volume - 0.05f, "volume " + saved.gameConfig.musicVolume + " after " + volume);
		Assert.NotEqual(control, saved.gameConfig.controlType);
		Assert.IsType<StateMainMenu>(TestGame.CurrentState());
	}

	[Fact]
	public void TheMenuStartsWhereItsFlagsAndTheSaveSay()
	{
		// Each MainMenu call clears the jump flags through Fresh, so one case's flag does not
		// carry into the next case.
		TestGame.MainMenu(_s => MenuState2.jumpToMap = true);
		Assert.IsType<StateCareer>(TestGame.CurrentState());

		TestGame.MainMenu(_s => _s.gachaFreeRounds = 1);
		Assert.IsType<StateGacha>(TestGame.CurrentState());

		TestGame.MainMenu(_s => MenuState2.jumpToMultiplayer = true);
		Assert.IsType<StateAssynchMultiplayer>(TestGame.CurrentState());
	}

	[Fact]
	public void TheOptionsShowTheGooglePlayerWhoIsSignedInAndTheirAchievements()
	{
		TestGame.MainMenu(_s => { });
		// Achievements are initialised before the options open, so a signed-in user name is there
		// to be shown.
		AchievementsManager.Init(() => { });
		TestGame.Touch("Options");
		Host.Wait(1);
		Assert.Contains("\"" + AchievementsManager.GetUserName() + "\"", Host.Screen());
		TestGame.Touch("Achievements");
		Host.Wait(2);
		Assert.True(AchievementsManager.IsUserLoggedIn());
		Assert.NotNull(Host.FindControl("Achievements"));
	}
}
