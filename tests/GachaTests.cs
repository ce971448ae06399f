/*
 * Checks the prize machine opened from the main menu. Turn presses GetPrizeButton, waits up to 15
 * for GachaPopUp, reads its text and dismisses it with SeeLater. IsPrizePart checks the live and
 * the saved state: the category's selected part must be one whose first level costs nothing in
 * prize1 but something in prize2, and it must be unlocked to level 1 and still selected.
 */
using UnityEngine;
using Xunit;

public class GachaTests
{
	// One turn of the prize machine: the text of the prize pop-up, then the pop-up is dismissed.
	static string Turn()
	{
		TestGame.Touch("GetPrizeButton");
		Assert.True(TestGame.WaitFor(() => Object.FindObjectOfType<GachaPopUp>() != null, 15), "no prize came:\n" + Host.Screen());
		Host.Wait(1);
		string text = Object.FindObjectOfType<GachaPopUp>().text.GetText();
		TestGame.Touch("SeeLater");
		Host.Wait(1);
		return text;
	}

	static bool IsPrizePart(Blackboard.ScenarioType _category)
	{
		// WATER cars are checked by their chassis, the others by their skin.
		string part = _category == Blackboard.ScenarioType.WATER ? "chassis" : "skin";
		int idx = Blackboard.Instance.saveGame.selectedPart.Get(_category, part);
		VehicleSpecs.Cost cost = Blackboard.Instance.vehicleSpecs.GetPartSpec(_category, part, idx).levels[0].cost;
		SaveGame saved = DataStore.Load<SaveGame>(DataStore.persistentDataPath + "/savegame.json");
		return cost.prize1 == 0 && cost.prize2 != 0 && saved.vehiclePartsStatus.Get(_category, part, idx).level >= 1 && saved.selectedPart.Get(_category, part) == idx;
	}

	[Fact]
	public void TheFirstTurnsFollowTheRewardSequenceAndACarPartIsUnlockedEquippedAndSaved()
	{
		TestGame.MainMenu(_s => _s.money2 = 100);
		TestGame.Touch("Gacha");
		// The default sequence 1, 0, 4 sets the first three turns: a decal, then a body or spoiler
		// colour, then a car part, whose pop-up has no "You got" text.
		Assert.Equal(new[] { 1, 0, 4 }, Blackboard.Instance.gameParams.gachaRewardSequence);
		int price = Blackboard.Instance.gameParams.gachaMachinePrice;

		string first = Turn();
		Assert.StartsWith("You got a new decal for", first);
		// After the first turn, money2 is 100 less gachaMachinePrice.
		Assert.Equal(100 - price, Blackboard.Instance.saveGame.money2);
		string second = Turn();
		Assert.True(second.StartsWith("You got a new body colour") || second.StartsWith("You got a new spoiler colour"), second);
		string third = Turn();
		Assert.DoesNotContain("You got", third);
		Assert.True(IsPrizePart(Blackboard.ScenarioType.F1) || IsPrizePart(Blackboard.ScenarioType.DIRT) || IsPrizePart(Blackboard.ScenarioType.WATER), third);
		// All three turns are counted in the saved gachaUses.
		Assert.Equal(3, DataStore.Load<SaveGame>(DataStore.persistentDataPath + "/savegame.json").gachaUses);
	}

	[Fact]
	public void AfterTheSequenceTheChancesDecide()
	{
		TestGame.MainMenu(_s => { _s.money2 = 100; _s.gachaUses = 3; });
		// Three uses put the machine past the sequence. With every chance on index 3 and Random
		// seeded, each turn gives neon lights.
		Blackboard.Instance.gameParams.gachaDefaultChances = new float[] { 0, 0, 0, 1, 0 };
		Random.seed = 7;
		TestGame.Touch("Gacha");
		Assert.StartsWith("You got new neon lights", Turn());
		Assert.StartsWith("You got new neon lights", Turn());
	}

	[Fact]
	public void TooFewDiamondsTakeNothingAndOfferPacks()
	{
		TestGame.MainMenu(_s => _s.money2 = 1);
		TestGame.Touch("Gacha");
		TestGame.Touch("GetPrizeButton");
		Host.Wait(1);
		Assert.NotNull(Object.FindObjectOfType<CoinsPopUp3>());
		Assert.Equal(1, Blackboard.Instance.saveGame.money2);
		// Neither diamonds nor the use count change, and CoinsPopUp3 offers packs instead.
		Assert.Equal(0, Blackboard.Instance.saveGame.gachaUses);
	}

	[Fact]
	public void AFreeRoundCostsNothingAndIsUsedUp()
	{
		TestGame.MainMenu(_s => { _s.money2 = 0; _s.gachaFreeRounds = 1; });
		// With a free round saved, the main menu opens straight into the machine's state.
		Assert.IsType<StateGacha>(TestGame.CurrentState());
		Turn();
		Assert.Equal(0, Blackboard.Instance.saveGame.money2);
		// The free round is used up and counted as a use, while money2 stays 0.
		Assert.Equal(0, Blackboard.Instance.saveGame.gachaFreeRounds);
		Assert.Equal(1, Blackboard.Instance.saveGame.gachaUses);
	}
}
