/*
 * Runs the main tutorial's stages. Menu starts the main menu with the tutorial at a chosen state
 * and the AI driving, Tutorials lists the tutorial objects at the scene's root by type name, and
 * Saved reads the stage back from the save file. Tests step through each stage's pop-ups with Ok,
 * then check which tutorial comes next and what was saved.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using State = SaveGame.TutorialInfo.MaintutorialState;

public class TutorialTests
{
	static void Menu(State _state)
	{
		TestGame.MainMenu(_s => {
			_s.tutorialInfo.mainTutorialState = _state;
			_s.gameConfig.controlType = SaveGame.GameConfig.ControlType.AI;
		});
	}

	static State Saved()
	{
		return DataStore.Load<SaveGame>(DataStore.persistentDataPath + "/savegame.json").tutorialInfo.mainTutorialState;
	}

	static string[] Tutorials()
	{
		// Only root objects count, so tutorial objects nested under another object are left out.
		return Object.FindObjectsOfType<MonoBehaviour>().Where(_m => _m.GetType().Name.StartsWith("Tutorial") && _m.transform.parent == null)
			.Select(_m => _m.GetType().Name).ToArray();
	}

	static void Ok()
	{
		// Waits up to 10 seconds for the button, then half a second more before touching it.
		Assert.True(TestGame.WaitFor(() => Host.FindControl("okButton") != null, 10), Host.Screen());
		Host.Wait(0.5f);
		TestGame.Touch("okButton");
	}

	[Fact]
	public void TheRacingSeriesTutorialLeadsToARaceBlocksOtherTouchesAndAdvancesToTheShop()
	{
		Menu(State.RacingSeries);
		Assert.Equal(new[] { "TutorialRacingSeries" }, Tutorials());
		Ok();
		// During this stage a touch on Workshop must be ignored, leaving the menu in its main
		// state.
		Host.Touch("Workshop");
		Host.Wait(0.5f);
		Assert.IsType<StateMainMenu>(TestGame.CurrentState());
		TestGame.Touch("Career");
		Ok();
		TestGame.Touch("F1Race");
		TestGame.Touch("Go");
		Assert.True(TestGame.WaitFor(() => Host.FindControl("buttonNext") != null, 300), Host.Screen());
		// Touches buttonNext on every frame until the game is back on the main menu.
		Assert.True(TestGame.WaitFor(() => { Host.Touch("buttonNext"); return Application.loadedLevelName == "main_menu"; }, 60), Host.Screen());
		Host.Wait(1);
		Assert.Equal(State.Shop, Saved());
		Assert.Equal(new[] { "TutorialShop" }, Tutorials());
	}

	[Fact]
	public void TheEndTutorialOffersItsVideoUntilItIsWatchedThenPaysAndEnds()
	{
		Menu(State.End);
		Assert.Equal(new[] { "TutorialEnd" }, Tutorials());
		int diamonds = Blackboard.Instance.saveGame.money2;
		Ok();
		Ok();
		Ok();
		Host.Wait(2);
		// After these pop-ups no video has been watched yet, so the stage must still be End.
		Assert.Equal(State.End, Saved());
		// Marks the next video as watched, so the next Ok must finish the stage, add 20 to money2
		// and remove every tutorial.
		FyberManager.GrantNextVideo();
		Ok();
		Host.Wait(2);
		Assert.Equal(State.Done, Saved());
		Assert.Equal(diamonds + 20, Blackboard.Instance.saveGame.money2);
		Assert.Empty(Tutorials());
	}

	[Fact]
	public void AFreshGameLearnsTheControlsInTheFirstRaceAndGoesOnToTheMainMenu()
	{
		TestGame.Fresh();
		// A fresh game must boot straight into the tutorial track.
		Assert.Equal("track_F1_03", TestGame.Boot());
		Ok();
		Ok();
		for (int lap = 0; lap < 2; lap++)
		{
			Assert.True(TestGame.WaitFor(() => Object.FindObjectOfType<TutorialFingerGuide>() != null, 30), Host.Screen());
			// Holds the finger guide for 2 seconds at a time until its ok pop-up shows.
			while (Object.FindObjectOfType<TutorialFingerGuide>() != null && Host.FindControl("okButton") == null)
				Host.Hold("TutorialFingerGuide(Clone)", 2);
			Ok();
		}
		TestGame.Touch("pauseButton");
		TestGame.Touch("toggleControlButton");
		TestGame.Touch("resumeButton");
		Ok();
		// One toggle from the pause menu is expected to land on VIRTUAL_WHELL.
		Assert.Equal(SaveGame.GameConfig.ControlType.VIRTUAL_WHELL, Blackboard.Instance.saveGame.gameConfig.controlType);
		// Steers until an ok button shows, for up to 300 seconds.
		Assert.True(TestGame.WaitFor(() => { if (Host.FindControl("okButton") == null) Host.Steer(2); return Host.FindControl("okButton") != null; }, 300), Host.Screen());
		Host.Wait(0.5f);
		TestGame.Touch("okButton");
		Assert.Equal(State.RacingSeries, Saved());
		Ok();
		Assert.True(TestGame.WaitFor(() => Application.loadedLevelName == "main_menu", 10), Host.Screen());
		Assert.Equal(new[] { "TutorialRacingSeries" }, Tutorials());
	}

	[Fact]
	public void ATutorialWhoseCameraLooksFromElsewhereHandsATouchToItsTargetWhereTheTargetIsTouched()
	{
		Menu(State.Shop);
		Ok();
		// Shifts the tutorial object by (300, 200, 0); the touch on Workshop must still open the
		// workshop.
		Object.FindObjectOfType<Tutorial>().transform.position += new Vector3(300f, 200f, 0f);
		Host.Wait(0.5f);
		TestGame.Touch("Workshop");
		Host.Wait(1);
		Assert.IsType<StateWorkshop>(TestGame.CurrentState());
	}

	[Fact]
	public void TheShopTutorialBuysAChassisAndADecalThenItsBossRaceEndsIt()
	{
		Menu(State.Shop);
		Blackboard.ScenarioType f1 = Blackboard.ScenarioType.F1;
		Ok();
		TestGame.Touch("Workshop");
		TestGame.Touch("chassis");
		TestGame.Touch("Thumbnail_chassis_1");
		Ok();
		TestGame.Touch("coinsButton");
		Assert.Equal(1, Blackboard.Instance.saveGame.selectedPart.Get(f1, "chassis"));
		Ok();
		TestGame.Touch("Back");
		Ok();
		TestGame.Touch("Customize");
		TestGame.Touch("decal");
		Ok();
		TestGame.Touch("Thumbnail_decal_1");
		TestGame.Touch("diamondsButton");
		Assert.Equal(1, Blackboard.Instance.saveGame.selectedPart.Get(f1, "decal"));
		Ok();
		MenuState2 menu = Object.FindObjectOfType<MenuState2>();
		// Touches Back at most five times, stopping once the menu is in its main state.
		for (int i = 0; i < 5 && menu.fsm.GetCurrentState() != menu.stateMainMenu; i++)
			TestGame.Touch("Back");
		Host.Wait(1);
		Assert.Equal(State.Shop, Saved());
		TestGame.Touch("Career");
		TestGame.Touch("F1Boss");
		TestGame.Touch("Go");
		Assert.True(TestGame.WaitFor(() => Application.loadedLevelName.StartsWith("track_"), 10), Host.Screen());
		// Touches any ok button that shows while waiting for the race's end buttons.
		Assert.True(TestGame.WaitFor(() => { if (Host.FindControl("okButton") != null) Host.Touch("okButton"); return Host.FindControl("buttonNext") != null || Host.FindControl("buttonMainMenu") != null; }, 300), Host.Screen());
		// Ending the boss race must move the saved stage from Shop to End.
		Assert.Equal(State.End, Saved());
	}
}
