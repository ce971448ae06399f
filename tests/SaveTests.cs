/*
 * Checks the save file. Values set on the blackboard's save must survive Save and Load, an
 * unreadable file must leave a new game, and a missing file must load as null.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SaveTests
{
	[Fact]
	public void TheSaveIsReadBackAsItWasWritten()
	{
		TestGame.Fresh();
		Blackboard board = SceneFiller.Create("Blackboard", typeof(Blackboard)).GetComponent<Blackboard>();
		board.saveGame.money = 1234;
		board.saveGame.selectedPart.Set(Blackboard.ScenarioType.DIRT, "engine", 3);
		board.saveGame.gameConfig.controlType = SaveGame.GameConfig.ControlType.KEYBOARD;
		board.Save();

		board.Load();
		Assert.Equal(1234, board.saveGame.money);
		Assert.Equal(3, board.saveGame.selectedPart.Get(Blackboard.ScenarioType.DIRT, "engine"));
		Assert.Equal(SaveGame.GameConfig.ControlType.KEYBOARD, board.saveGame.gameConfig.controlType);
	}

	[Fact]
	public void ABrokenOrMissingSaveStartsAFreshGame()
	{
		string dir = TestGame.Fresh();
		// Creating the blackboard reads this broken file, and the test expects it to fall back to
		// a new save's money and the tutorial's start.
		File.WriteAllText(dir + "/savegame.json", "{ not json");
		Blackboard board = SceneFiller.Create("Blackboard", typeof(Blackboard)).GetComponent<Blackboard>();
		Assert.Equal(new SaveGame().money, board.saveGame.money);
		Assert.Equal(SaveGame.TutorialInfo.MaintutorialState.Start, board.saveGame.tutorialInfo.mainTutorialState);
		Assert.Null(DataStore.Load<SaveGame>(dir + "/nothing.json"));
	}
}
