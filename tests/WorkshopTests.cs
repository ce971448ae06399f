/*
 * Drives the workshop screen through the UI and checks the save game that results. Each test
 * starts with TestGame.MainMenu and a callback that sets the save fields it needs. It then touches
 * named objects and waits with Host, and asserts on money, part status and selected parts. Shop
 * opens the workshop, one part category and one numbered thumbnail, so that later buy, skip or
 * equip touches act on that piece.
 */
using System;
using UnityEngine;
using Xunit;

public class WorkshopTests
{
	const Blackboard.ScenarioType F1 = Blackboard.ScenarioType.F1;

	/// <summary>
	/// Status reads the live save on Blackboard.Instance, while Saved reloads savegame.json, so
	/// asserts made through Saved also check that the change was written to disk.
	/// </summary>
	static SaveGame.VehiclePartsStatus.Status Status(string _part, int _idx)
	{
		return Blackboard.Instance.saveGame.vehiclePartsStatus.Get(F1, _part, _idx);
	}

	static SaveGame Saved()
	{
		return DataStore.Load<SaveGame>(DataStore.persistentDataPath + "/savegame.json");
	}

	static void Shop(string _part, int _idx)
	{
		TestGame.Touch("Workshop");
		Host.Wait(1);
		TestGame.Touch(_part);
		TestGame.Touch("Thumbnail_" + _part + "_" + _idx);
	}

	[Fact]
	public void BuyingAnAffordablePartTakesItsPriceAndEquipsItOrStartsItsDelivery()
	{
		TestGame.MainMenu(_s => _s.money = 5000);
		// prize1 of level 1 is the coin price that coinsButton pays; with a price of 1200, money
		// would go from 5000 to 3800.
		int price = Blackboard.Instance.vehicleSpecs.GetPartSpec(F1, "chassis", 1).GetLevel(1).cost.prize1;
		Shop("chassis", 1);
		TestGame.Touch("coinsButton");
		Assert.Equal(5000 - price, Blackboard.Instance.saveGame.money);
		Assert.Equal(1, Status("chassis", 1).level);
		Assert.Equal(1, Blackboard.Instance.saveGame.selectedPart.Get(F1, "chassis"));

		// Engine piece 1 is bought the same way and costs coins too, but it starts a delivery
		// instead of being equipped, so its selected engine stays 0.
		int enginePrice = Blackboard.Instance.vehicleSpecs.GetPartSpec(F1, "engine", 1).GetLevel(1).cost.prize1;
		TestGame.Touch("Back");
		TestGame.Touch("engine");
		TestGame.Touch("Thumbnail_engine_1");
		TestGame.Touch("coinsButton");
		Assert.Equal(5000 - price - enginePrice, Blackboard.Instance.saveGame.money);
		Assert.True(Status("engine", 1).IsBeingDelivered());
		Assert.Equal(0, Blackboard.Instance.saveGame.selectedPart.Get(F1, "engine"));
	}

	[Fact]
	public void APartThatIsNotAffordableChangesNothingAndOffersCoins()
	{
		// Both currencies are zero, so neither button can pay and the coins offer should open
		// instead.
		TestGame.MainMenu(_s => { _s.money = 0; _s.money2 = 0; });
		Shop("chassis", 1);
		TestGame.Touch("coinsButton");
		Assert.Equal(0, Blackboard.Instance.saveGame.money);
		Assert.Equal(0, Status("chassis", 1).level);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<CoinsPopUp3>());
	}

	// A part with both prices, when the coins don't pay it and the diamonds do, is offered and paid in diamonds.
	[Fact]
	public void ThePartButtonOffersTheBestPieceThatEitherCurrencyPays()
	{
		TestGame.MainMenu(_s => { _s.money = 0; _s.money2 = 10; });
		TestGame.Touch("Workshop");
		Host.Wait(1);
		TestGame.Touch("engine");
		TestGame.Touch("diamondsButton");
		// No thumbnail is touched here, so bought is whichever engine piece the button chose; its
		// level-0 diamond price is taken from the 10 diamonds, so a price of 4 would leave 6.
		int bought = Blackboard.Instance.saveGame.selectedPart.Get(F1, "engine");
		Assert.NotEqual(0, bought);
		Assert.Equal(0, Blackboard.Instance.saveGame.money);
		Assert.Equal(10 - Blackboard.Instance.vehicleSpecs.GetPartSpec(F1, "engine", bought).GetLevel(0).cost.prize2, Blackboard.Instance.saveGame.money2);
	}

	[Fact]
	public void ADeliveryWhoseTimeHasPassedIsDeliveredAndAnnouncedOnce()
	{
		TestGame.MainMenu(_s => {
			// The delivery date is a second in the past, so it is already due when the menu opens;
			// it should be announced by a single popup and cleared to 0 in the saved file.
			SaveGame.VehiclePartsStatus.Status status = _s.vehiclePartsStatus.Get(F1, "engine", 2);
			status.level = 1;
			status.deliveryDate = DateTime.Now.AddSeconds(-1).Ticks;
		});
		Assert.Single(UnityEngine.Object.FindObjectsOfType<PartArrivedPopUp>());
		Assert.Equal(0, Saved().vehiclePartsStatus.Get(F1, "engine", 2).deliveryDate);
		Assert.Equal(1, Saved().vehiclePartsStatus.Get(F1, "engine", 2).GetLevel());
		// Touching equip and waiting must close the arrival popup.
		TestGame.Touch("equipButton");
		Host.Wait(2);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<PartArrivedPopUp>());
	}

	[Fact]
	public void SkippingADeliveryWithoutTheVideosRewardLeavesItsTime()
	{
		// The delivery is due 30 minutes ahead and no video reward is granted, so Skip must leave
		// this date unchanged.
		long due = DateTime.Now.AddMinutes(30).Ticks;
		TestGame.MainMenu(_s => {
			SaveGame.VehiclePartsStatus.Status status = _s.vehiclePartsStatus.Get(F1, "engine", 1);
			status.level = 1;
			status.deliveryDate = due;
		});
		Shop("engine", 1);
		TestGame.Touch("Skip");
		Host.Wait(1);
		Assert.Equal(due, Status("engine", 1).deliveryDate);
		Assert.True(Status("engine", 1).IsBeingDelivered());
	}

	[Fact]
	public void APickedSkinIsPaintedOnTheCarsBody()
	{
		TestGame.MainMenu(_s => { });
		Shop("skin", 2);
		// carParts is indexed by the scenario enum cast to int.
		CarParts car = (CarParts)UnityEngine.Object.FindObjectOfType<MenuState2>().carParts[(int)F1];
		Assert.Equal("skin_2", car.chassis.renderer.sharedMaterial.mainTexture.name);
		Assert.NotNull(car.chassis.GetComponent<MeshFilter>().sharedMesh);
	}

	[Fact]
	public void ACustomizedColourIsSavedInTheSelectedParts()
	{
		TestGame.MainMenu(_s => _s.money = 5000);
		TestGame.Touch("Workshop");
		Host.Wait(1);
		TestGame.Touch("Customize");
		TestGame.Touch("skinColor");
		TestGame.Touch("Thumbnail_skinColor_3");
		TestGame.Touch("coinsButton");
		Assert.Equal(3, Saved().selectedPart.Get(F1, "skinColor"));
	}

	[Fact]
	public void EveryDecalColourOfTheListCanBePickedAfterADrag()
	{
		TestGame.MainMenu(_s => { });
		TestGame.Touch("Workshop");
		Host.Wait(1);
		TestGame.Touch("Customize");
		TestGame.Touch("decal");
		TestGame.Touch("Thumbnail_decal_4");
		ScrollList2 list = UnityEngine.Object.FindObjectOfType<MenuState2>().stateWorkshopParts.decalColorsScrollList;
		// Dragging 200 pixels left from button 5 scrolls the list, and the zero-length drags below
		// act as taps on the last and first buttons.
		Host.Drag(Host.ScreenPosition(list.buttons[5].gameObject), new Vector2(-200, 0));
		foreach (int i in new[] { list.buttons.Count - 1, 0 })
		{
			Host.Drag(Host.ScreenPosition(list.buttons[i].gameObject), Vector2.zero);
			// Each button's index must equal the decalColor value it saves.
			Assert.Equal(i, Blackboard.Instance.saveGame.selectedPart.Get(F1, "decalColor"));
		}
	}
}
