/*
 * Checks refilling an empty fuel meter with diamonds (money2), and buying diamond packs when there
 * are too few. Empty edits a save to hold no fuel, with charging just started and the given count
 * of diamonds.
 */
using System;
using UnityEngine;
using Xunit;

public class FuelTests
{
	static void Empty(SaveGame _save, int _diamonds)
	{
		_save.gasMeter.units = 0;
		// Charging starts now, so no unit comes back during the test.
		_save.gasMeter.chargeStart = DateTime.Now.Ticks;
		_save.nTimesFuelPopUpShown = 1;
		_save.money2 = _diamonds;
	}

	[Fact]
	public void ADiamondRefillFillsTheMeterAndTakesItsPrice()
	{
		TestGame.MainMenu(_s => Empty(_s, 30));
		TestGame.Touch("Fuel");
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<FuelPopUp>());
		TestGame.Touch("refillDiamondButton");
		Host.Wait(1);
		Assert.Equal(Blackboard.Instance.gasMeter.maxSize, Blackboard.Instance.gasMeter.GetNumUnits());
		// The refill costs gameParams.refillCostInDiamonds. Here 30 diamonds cover it, while the 3
		// in the next test do not.
		Assert.Equal(30 - Blackboard.Instance.gameParams.refillCostInDiamonds, Blackboard.Instance.saveGame.money2);
	}

	[Fact]
	public void WithoutDiamondsTheRefillOffersPacksAndTheStoreAnswersUnpaidUnlessGranted()
	{
		TestGame.MainMenu(_s => Empty(_s, 3));
		TestGame.Touch("Fuel");
		TestGame.Touch("refillDiamondButton");
		Host.Wait(1);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<CoinsPopUp3>());
		Assert.Equal(0, Blackboard.Instance.gasMeter.GetNumUnits());
		Assert.Equal(3, Blackboard.Instance.saveGame.money2);

		// While unpaid, the first purchase adds nothing. After okButton, GrantNextPurchase makes
		// the next purchase pay, which adds the pack's quantity both in memory and in the save.
		TestGame.Touch("coins2pack1");
		Host.Wait(1);
		Assert.Equal(3, Blackboard.Instance.saveGame.money2);
		TestGame.Touch("okButton");
		Host.Wait(1);

		StoreManager.GrantNextPurchase();
		TestGame.Touch("coins2pack1");
		Host.Wait(1);
		int pack = Blackboard.Instance.gameParams.getPackQuantity("coins2pack1");
		Assert.Equal(3 + pack, Blackboard.Instance.saveGame.money2);
		Assert.Equal(3 + pack, DataStore.Load<SaveGame>(DataStore.persistentDataPath + "/savegame.json").money2);
	}
}
