using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
	// "main_menu": MenuState2 (with NewPartsChecker and DeliveryManager) and its states under it; the 3D camera that
	// MenuCamera and CameraManager move; the HUD camera with the InputManager. Controls sit on SceneFiller's grid (z=10);
	// the bottom bar (MenuBottomBar inside BottomBar) lies along the screen's foot in front of it (z=9); the car pivots
	// stand along the top, on the HUD layer, behind the MenuCameraController's screen-wide collider (z=15), as a touch
	// on a car goes through it. The 2D interface is in pixels, as ex2D lays it out: the HUD camera is orthographic
	// (orthographicSize = half the screen's height) and the menu, laid out here in the grid's units, is scaled to pixels.
	static readonly string[] mainMenuOptions = { "Workshop", "Career", "Multiplayer", "Options", "Gacha" };
	static readonly string[] carParts = { "chassis", "skin", "engine", "wheel", "spoiler", "Customize" };
	static readonly string[] boatParts = { "chassis", "engine", "blade", "spoiler", "Customize" };
	static readonly string[] customizeParts = { "decal", "skinColor", "spoilerColor", "neon", "skid" };

	static void MainMenu()
	{
		EnsureBlackboard();
		Camera hud = UICamera("HUDCamera");
		hud.orthographic = true;
		// With orthographicSize at half the screen height, one world unit on the HUD camera is one
		// pixel. For example, 720 pixels high gives a size of 360.
		hud.orthographicSize = Screen.height / 2f;
		GameObject cam3d = SceneFiller.Create("MainCamera", typeof(Camera), typeof(CameraManager), typeof(MenuCamera));
		PauseMenu options = PauseMenuNode("Options", false);
		GameObject googlePlay = new GameObject("GooglePlay");
		googlePlay.transform.parent = options.transform;
		// Set before Add, so the filler names the achievements button "Achievements" instead of
		// naming it after its field.
		SceneFiller.names["GooglePlayMenu.achievementsButton"] = new[] { "Achievements" };
		SceneFiller.Add(googlePlay, typeof(GooglePlayMenu));
		GooglePlayMenu google = googlePlay.GetComponent<GooglePlayMenu>();
		// The button and the name placeholder go under the menu's node, so they show and hide with
		// it.
		google.achievementsButton.transform.parent = google.name.transform.parent = google.node.transform;
		GameObject go = new GameObject("MenuState2");
		// Inactive until the end, so the menu's components wake only once every reference is
		// filled and laid out.
		go.SetActive(false);
		MenuState2 menu = go.AddComponent<MenuState2>();

		// These are values that the filler sets on these fields in place of placeholders. They
		// hold this scene's objects, so they are removed again after the Add.
		Dictionary<string, object> scene = new Dictionary<string, object>() {
			{ "MenuState2.cameraManager", cam3d.GetComponent<CameraManager>() },
			{ "MenuState2.menuCamera", cam3d.GetComponent<MenuCamera>() },
			{ "GachaMachineController.menuCamera", cam3d.GetComponent<MenuCamera>() },
			{ "MenuCameraController.menuCamera", cam3d.GetComponent<MenuCamera>() },
			{ "GachaMachineController.menu", menu },
			{ "HUDGuide.fovFixer", hud.gameObject.AddComponent<FovFixer>() },
			{ "StateOptions.node", options.gameObject },
			{ "MenuBottomBar.maxOnScreenItems", 6 },
		};
		foreach (KeyValuePair<string, object> v in scene)
			SceneFiller.values[v.Key] = v.Value;
		SceneFiller.names["StateMainMenu.options"] = mainMenuOptions;
		SceneFiller.names["StateWorkshop.carIcons"] = carParts;
		SceneFiller.names["StateWorkshop.boatIcons"] = boatParts;
		SceneFiller.names["StateWorkshopCustomizeCar.optionsCars"] = customizeParts;
		SceneFiller.names["StateWorkshopCustomizeCar.optionsBoat"] = customizeParts;
		SceneFiller.names["StateWorkshopCarSelect.options"] = new[] { "Ok" };
		SceneFiller.names["StateGacha.options"] = new[] { "GetPrizeButton" };
		SceneFiller.names["StateAssynchMultiplayer.options"] = new[] { "Back", "RandomOpponent", "FacebookFriend" };
		SceneFiller.names["StateFacebookMultiplayer.options"] = new[] { "Back" };
		SceneFiller.names["MenuState2.carPivots"] = new[] { "F1", "Offroad", "Boat" };
		SceneFiller.names["WorkshopButton.button"] = new[] { "Spanner" };
		SceneFiller.names["ButtonSkipUpgrade.button"] = new[] { "Skip" };
		SceneFiller.names["StateWorkshopParts.decalColorButtonPrefab"] = new[] { "DecalColor" };
		SceneFiller.names["TopBar.gasButton"] = new[] { "Fuel" };
		SceneFiller.names["TopBar.multiplayerGasButton"] = new[] { "MultiplayerFuel" };
		// The counts match the name lists, one item per name. The zero counts below leave those
		// option arrays empty instead of holding three placeholders.
		SceneFiller.counts["StateMainMenu.options"] = mainMenuOptions.Length;
		SceneFiller.counts["StateWorkshop.carIcons"] = carParts.Length;
		SceneFiller.counts["StateWorkshop.boatIcons"] = boatParts.Length;
		SceneFiller.counts["StateWorkshopCustomizeCar.optionsCars"] = customizeParts.Length;
		SceneFiller.counts["StateWorkshopCustomizeCar.optionsBoat"] = customizeParts.Length;
		SceneFiller.counts["StateWorkshopCarSelect.options"] = 1;
		SceneFiller.counts["StateGacha.options"] = 1;
		SceneFiller.counts["StateAssynchMultiplayer.options"] = 3;
		SceneFiller.counts["StateFacebookMultiplayer.options"] = 1;
		SceneFiller.counts["StateWorkshop.options"] = 0;
		SceneFiller.counts["StateWorkshopParts.options"] = 0;
		SceneFiller.counts["StateWorkshopCustomizeCar.options"] = 0;
		SceneFiller.counts["StateOptions.options"] = 0;
		SceneFiller.counts["StateCareer.options"] = 0;
		SceneFiller.counts["StateShareScreenshot.options"] = 0;
		// One tier node per tier of the career definition.
		SceneFiller.counts["CareerMap.tierNodes"] = Blackboard.Instance.careerDef.tier.Length;
		SceneFiller.kinds["StateAssynchMultiplayer.node"] = new[] { typeof(HUDGuide) };
		SceneFiller.kinds["StateFacebookMultiplayer.node"] = new[] { typeof(HUDGuide) };
		SceneFiller.kinds["TopBar.moneyButton"] = new[] { typeof(BoundingBoxButton), typeof(MoneyButton) };
		SceneFiller.kinds["TopBar.money2Button"] = new[] { typeof(BoundingBoxButton), typeof(MoneyButton) };
		SceneFiller.kinds["TopBar.gasButton"] = new[] { typeof(BoundingBoxButton), typeof(exSpriteBorder), typeof(GasCounterController) };
		SceneFiller.kinds["TopBar.multiplayerGasButton"] = new[] { typeof(BoundingBoxButton), typeof(exSpriteBorder), typeof(GasCounterController) };
		// The top bar's workshop button is passed on as a value, so NewPartsChecker, when filled,
		// shares it instead of getting its own placeholder.
		SceneFiller.then["TopBar.workshopButton"] = (object _button) => SceneFiller.values["NewPartsChecker.workshopButton"] = _button;
		SceneFiller.kinds["MenuBottomBar.selectorPrefab"] = new[] { typeof(exSpriteBorder) };
		SceneFiller.kinds["StateWorkshopParts.decalColorButtonPrefab"] = new[] { typeof(exSprite), typeof(BoundingBoxButton) };
		SceneFiller.kinds["StateWorkshopParts.defaultBorder"] = new[] { typeof(exSpriteBorder) };
		SceneFiller.kinds["StateWorkshopParts.purchasablePrefab"] = new[] { typeof(BravoText) };
		SceneFiller.kinds["StateWorkshop.notificationPrefab"] = new[] { typeof(BravoText) };
		SceneFiller.kinds["StateWorkshop.levelPrefab"] = new[] { typeof(BravoText) };
		SceneFiller.kinds["StateWorkshopParts.boughtParticles"] = new[] { typeof(ParticleSystem) };
		SceneFiller.kinds["StateWorkshopParts.sparkParticles"] = new[] { typeof(ParticleSystem) };
		SceneFiller.kinds["StateWorkshopParts.skidMarks"] = new[] { typeof(MeshRenderer) };
		SceneFiller.kinds["StateWorkshopParts.shadows"] = new[] { typeof(MeshRenderer) };
		SceneFiller.kinds["StateWorkshopParts.boatSupportShadow"] = new[] { typeof(MeshRenderer) };
		SceneFiller.kinds["StateCareer.wavesEffect"] = new[] { typeof(ParticleSystem) };
		SceneFiller.kinds["StateBallFalling.rewardPrefab"] = new[] { typeof(Rigidbody) };
		SceneFiller.kinds["GachaMachineController.carPreviewPrefab"] = new[] { typeof(CarPreview) };
		// All three components are added and filled in one call, and the tables above apply to
		// every object built inside it.
		SceneFiller.Add(go, typeof(MenuState2), typeof(NewPartsChecker), typeof(DeliveryManager));
		// Left in the tables, these keys would hand later scenes this scene's objects.
		foreach (string key in scene.Keys)
			SceneFiller.values.Remove(key);
		SceneFiller.values.Remove("NewPartsChecker.workshopButton");
		SceneFiller.then.Remove("TopBar.workshopButton");
		// One back button: the menu's, which the top bar names too.
		UnityEngine.Object.Destroy(menu.barTop.backButton.gameObject);
		menu.barTop.backButton = menu.backButton;

		// What a state shows (its options, buttons, texts) lies under its node; the bottom bar takes the options while it runs.
		foreach (FieldInfo field in typeof(MenuState2).GetFields())
		{
			// Only the menu's MainMenuState fields are used. Other fields give null and are
			// skipped.
			MainMenuState state = field.GetValue(menu) as MainMenuState;
			if (state != null)
				UnderNode(state, go.transform);
		}
		// The options node goes under the menu so it takes the menu's scale.
		menu.stateOptions.node.transform.parent = go.transform;
		// Each option shows its name.
		foreach (Transform[] list in new[] { menu.stateMainMenu.options, menu.stateWorkshop.carIcons, menu.stateWorkshop.boatIcons, menu.stateWorkshopCustomizeCar.optionsCars,
			menu.stateWorkshopCustomizeCar.optionsBoat, menu.stateWorkshopCarSelect.options, menu.stateGacha.options, menu.stateAssynchMultiplayer.options, menu.stateFacebookMultiplayer.options })
			foreach (Transform option in list)
				option.gameObject.AddComponent<BravoText>().text = option.name;

		// A pack of an item is as many of its placeholders as the code fetches: notifications and levels show a number child
		foreach (GameObject prefab in new[] { menu.stateWorkshop.notificationPrefab, menu.stateWorkshop.levelPrefab, menu.stateWorkshopParts.purchasablePrefab })
			Child(prefab, prefab == menu.stateWorkshop.levelPrefab ? "LvlText" : "Text").gameObject.AddComponent<BravoText>();
		menu.barTop.money2Button.moneyType = 1;
		// The fuel counters' background is their button, whose collider they size to their cells.
		foreach (BoundingBoxButton gas in new[] { menu.barTop.gasButton, menu.barTop.multiplayerGasButton })
		{
			GasCounterController counter = gas.GetComponent<GasCounterController>();
			// The placeholder background is dropped, and the counter's bg becomes the button's own
			// border sprite.
			UnityEngine.Object.Destroy(counter.bg.gameObject);
			counter.bg = gas.GetComponent<exSpriteBorder>();
			counter.bg.width = 0.7f;
			counter.bg.height = 0.8f;
		}
		menu.barTop.multiplayerGasButton.GetComponent<GasCounterController>().gasMeterType = GasCounterController.GasMeterType.Multiplayer;
		// The multiplayer button goes under multiplayerGas, so it shows only along with it.
		menu.barTop.multiplayerGasButton.transform.parent = menu.barTop.multiplayerGas.transform;

		// The bottom bar: inside BottomBar, along the foot of the screen, in front of the grid.
		MenuBottomBar bar = menu.bottomBar;
		bar.transform.parent = menu.barBottom.transform;
		// The bar's origin is its top-left. It runs 16 wide, from x = -8 to 8, and 1.65 high, from
		// y = -4.1 to -5.75. The collider's centre, (8, -0.825) from that origin, is the bar's
		// middle at (0, -4.925).
		bar.transform.position = new Vector3(-8f, -4.1f, 9f);
		bar.bottomRight.position = new Vector3(8f, -5.75f, 9f);
		BoxCollider barCollider = bar.GetComponent<BoxCollider>();
		barCollider.center = new Vector3(8f, -0.825f, 0f);
		barCollider.size = new Vector3(16f, 1.65f, 0.2f);

		// To pixels: a grid unit is what the screen's height holds 11.5 of (as seen at z=10 by a 60-degree camera).
		float pixels = Screen.height / (20f * Mathf.Tan(30f * Mathf.Deg2Rad));
		// The decal colours in a row along the top of the screen, in front of the grid. The list measures itself and its colours
		// in its own units, unscaled pixels, and takes a touch before the colour under it.
		ScrollList2 colours = menu.stateWorkshopParts.decalColorsScrollList;
		// 11.547 = 2 * 10 * tan(30°), so 720 pixels high gives about 62.4 pixels per unit.
		// Positions in this method are set while the menu is still at scale 1, in grid units, and
		// scaling go below carries what lies under it to pixels. Under that scale, 1 / pixels
		// leaves the list at one pixel per unit, so its sizes below are multiplied by pixels.
		colours.transform.localScale = new Vector3(1f / pixels, 1f / pixels, 1f);
		colours.topLeft.position = colours.transform.position = new Vector3(-7.5f, 5.07f, 9.5f);
		colours.bottomRight.position = new Vector3(7.5f, 5.07f, 9.5f);
		colours.padding = 0.1f * pixels;
		// The list's origin is its left end, so centre x = 7.5 grid units spreads the collider
		// over the whole 15-unit row. z = -0.2 puts it nearer the camera than the colours.
		colours.GetComponent<BoxCollider>().center = new Vector3(7.5f * pixels, 0f, -0.2f);
		colours.GetComponent<BoxCollider>().size = new Vector3(15f * pixels, 0.8f * pixels, 0.2f);
		// Each colour button gets a grid cell's 1.4 x 0.8, in the list's pixel units.
		menu.stateWorkshopParts.decalColorButtonPrefab.GetComponent<BoxCollider>().size = new Vector3(1.4f * pixels, 0.8f * pixels, 0.2f);

		// The cars along the top of the screen, behind the controller that takes touches on the 3D view.
		MenuCameraController controller = menu.stateMainMenu.menuCameraController;
		// At z = 15 the controller is behind the grid (10) and the bottom bar (9), so controls
		// take touches first. The pivots at z = 20 lie behind it.
		controller.transform.position = new Vector3(0f, 0f, 15f);
		for (int i = 0; i < menu.carPivots.Length; i++)
		{
			Transform pivot = menu.carPivots[i];
			// The pivots stand at x = -8, 0 and 8, along y = 5.3.
			pivot.position = new Vector3(-8f + 8f * i, 5.3f, 20f);
			// On the HUD layer, which CameraFor needs in a camera's culling mask before it gives
			// the cars a screen position.
			pivot.gameObject.layer = LayerMask.NameToLayer("HUD");
			pivot.gameObject.AddComponent<BoxCollider>().size = new Vector3(2f, 0.8f, 2f);
		}

		// The menu to pixels. The options' camera, in the menu, sees pixels too; the controller of the 3D view measures its drags in them.
		go.transform.localScale = new Vector3(pixels, pixels, 1f);
		// Orthographic with the HUD camera's size, so the options camera sees the same pixels.
		options.camera.orthographic = true;
		options.camera.orthographicSize = hud.orthographicSize;
		controller.transform.localScale = new Vector3(1f / pixels, 1f / pixels, 1f);
		// 40 x 20 grid units, far past the 11.5-unit-high screen, so a drag anywhere on the 3D
		// view lands on the controller.
		controller.GetComponent<BoxCollider>().size = new Vector3(40f * pixels, 20f * pixels, 0.2f);
		// Activated last, once every field and position is set, and the options after it.
		go.SetActive(true);
		options.gameObject.SetActive(true);
	}

	static void UnderNode(MainMenuState _state, Transform _holder)
	{
		foreach (FieldInfo field in _state.GetType().GetFields())
		{
			object value = field.GetValue(_state);
			// A single value is walked as a one-item array. Nulls, and items that are neither a
			// GameObject nor a Component, give no transform and are skipped.
			foreach (object item in value is Array ? (Array)value : new[] { value })
			{
				Transform t = item is GameObject ? ((GameObject)item).transform : item is Component ? ((Component)item).transform : null;
				// Only what the filler put straight under the menu is moved. The node itself
				// stays, and objects placed elsewhere are left alone.
				if (t != null && t.parent == _holder && t.gameObject != _state.node)
					t.parent = _state.node.transform;
			}
		}
	}

	static Transform Child(GameObject _parent, string _name)
	{
		Transform child = new GameObject(_name).transform;
		child.parent = _parent.transform;
		return child;
	}

	// The pop-ups that the main menu's states open (the character pop-up is Scenes.CharacterPopUpPrefab).
	static void MainMenuPrefabs()
	{
		SceneFiller.prefabs["gachaPopUp"] = () => {
			// Set inside the builder, so these entries apply when the pop-up is built, not when it
			// is registered.
			SceneFiller.counts["GachaPopUp.buttons"] = 2;
			SceneFiller.names["GachaPopUp.buttons"] = new[] { "SeePrize", "SeeLater" };
			GameObject popUp = PopUp("GachaPopUp", typeof(GachaPopUp));
			// Each button shows its label.
			foreach (BoundingBoxButton button in popUp.GetComponent<GachaPopUp>().buttons)
				SceneFiller.Add(Child(button.gameObject, "label").gameObject, typeof(BravoText));
			return popUp;
		};
		Resources.Register("popups/CoinsPopUpCoins", CoinsPopUpPrefab("CoinsPopUpCoins", "coinspack", CoinButton.CoinType.Coins));
		Resources.Register("popups/CoinsPopUpDiamonds", CoinsPopUpPrefab("CoinsPopUpDiamonds", "coins2pack", CoinButton.CoinType.Diamonds));
	}

	// A coins pop-up: its scroll list holds the five packs, each a CoinButton with the pack's store id.
	static GameObject CoinsPopUpPrefab(string _name, string _packId, CoinButton.CoinType _type)
	{
		// Pack ids are _packId plus 0 to 4, for example "coinspack0" to "coinspack4". They name
		// the buttons and become each CoinButton's id.
		string[] ids = new string[5];
		for (int i = 0; i < ids.Length; i++)
			ids[i] = _packId + i;
		SceneFiller.counts["ScrollList2.buttons"] = ids.Length;
		SceneFiller.names["ScrollList2.buttons"] = ids;
		SceneFiller.kinds["ScrollList2.buttons"] = new[] { typeof(BoundingBoxButton) };
		GameObject popUp = PopUp(_name, typeof(CoinsPopUp3));
		// Removed once the pop-up is built, so no other ScrollList2 gets five buttons.
		SceneFiller.counts.Remove("ScrollList2.buttons");
		SceneFiller.names.Remove("ScrollList2.buttons");
		SceneFiller.kinds.Remove("ScrollList2.buttons");
		// The list runs across the middle of the screen, its packs in front of it, each with its debug button just below.
		ScrollList2 list = popUp.GetComponent<CoinsPopUp3>().scrollList2;
		list.transform.position = new Vector3(-7f, 0f, 10f);
		list.topLeft.position = new Vector3(-7f, 0.5f, 10f);
		list.bottomRight.position = new Vector3(7f, -0.5f, 10f);
		list.padding = 0.2f;
		BoxCollider area = list.GetComponent<BoxCollider>();
		// The list's origin is its left end at x = -7, so centre x = 7 covers the 14-unit row. z =
		// +0.2 puts the collider behind the packs.
		area.center = new Vector3(7f, 0f, 0.2f);
		area.size = new Vector3(14f, 1f, 0.2f);
		foreach (UIControl item in list.buttons)
		{
			// The button placeholder gains a CoinButton, which the filler then fills.
			SceneFiller.Add(item.gameObject, typeof(CoinButton));
			CoinButton button = item.GetComponent<CoinButton>();
			button.id = item.name;
			button.key = _type.ToString();
			button.type = _type;
			// 0.9 below the pack, which is one grid row's height.
			button.freeButton.transform.localPosition = new Vector3(0f, -0.9f, 0f);
		}
		return popUp;
	}
}
