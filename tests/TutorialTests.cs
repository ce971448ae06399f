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
		return Object.FindObjectsOfType<MonoBehaviour>().Where(_m => _m.GetType().Name.StartsWith("Tutorial") && _m.transform.parent == null)
			.Select(_m => _m.GetType().Name).ToArray();
	}

	static void Ok()
	{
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
		Host.Touch("Workshop");
		Host.Wait(0.5f);
		Assert.IsType<StateMainMenu>(TestGame.CurrentState());
		TestGame.Touch("Career");
		Ok();
		TestGame.Touch("F1Race");
		TestGame.Touch("Go");
		Assert.True(TestGame.WaitFor(() => Host.FindControl("buttonNext") != null, 300), Host.Screen());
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
		Assert.Equal(State.End, Saved());
		FyberManager.GrantNextVideo();
		Ok();
		Host.Wait(2);
		Assert.Equal(State.Done, Saved());
		Assert.Equal(diamonds + 20, Blackboard.Instance.saveGame.money2);
		Assert.Empty(Tutorials());
	}
}
