using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// The scenes and prefabs of the game as the host builds them: each a few root objects with their components;
// everything else is filled by SceneFiller. Only the values that a scene alone holds are written here.
public static partial class Scenes
{
	static Dictionary<string, Action> builders = new Dictionary<string, Action>() {
		{ "splash", Splash },
		{ "main_menu", MainMenu },
		{ "classic_menu", ClassicMenu },
	};

	// What another file puts beside a scene's own objects once it is built (the tutorials).
	static Action<string> built;

	public static bool Build(string _name)
	{
		Action build;
		if (builders.TryGetValue(_name, out build))
			build();
		else if (_name.StartsWith("track_"))
		{
			// A track started directly has its own Blackboard, set to ignore the career (the race opens the debug menu).
			bool direct = UnityEngine.Object.FindObjectOfType<Blackboard>() == null;
			Track(_name);
			if (direct)
				Blackboard.Instance.raceConfig.careerSettings.ignoreCareerSettings = true;
		}
		else
			return false;
		if (built != null)
			built(_name);
		return true;
	}

	public static void RegisterPrefabs()
	{
		// No back control is made up: an InputManager's is one the game's code gives it (a character pop-up's menu), a menu's its own button.
		SceneFiller.values["InputManager.backUIControl"] = null;
		SceneFiller.values["CharacterPopUpMenu.backUIControl"] = null;
		SceneFiller.prefabs["characterInfoPopUpPrefab"] = CharacterPopUpPrefab;
		foreach (string character in new[] { "mechanic", "boss0", "boss1", "boss2", "boss3", "boss4", "boss5", "boss6", "boss7", "boss8", "boss9", "boss10", "boss11" })
			Resources.Register("characters/" + character, SceneFiller.Prefab(character, typeof(exSprite)));
		Resources.Register("popups/InfoPopUp", PopUp("InfoPopUp", typeof(InfoPopUp)));
		Resources.Register("popups/LoadingPopUp", PopUp("LoadingPopUp", typeof(LoadingPopUp)));
		Resources.Register("popups/MiniLoadingPopUp", PopUp("MiniLoadingPopUp", typeof(LoadingPopUp)));
		MainMenuPrefabs();
		TrackPrefabs();
		MultiplayerPrefabs();
		CareerPrefabs();
		TutorialPrefabs();
	}

	// The camera that shows the 2D interface and hands its touches to the game.
	static Camera UICamera(string _name)
	{
		GameObject go = SceneFiller.Create(_name, typeof(Camera), typeof(InputManager));
		return go.GetComponent<Camera>();
	}

	// Blackboard lives across scenes; a scene started directly gets it as the splash would have left it.
	static void EnsureBlackboard()
	{
		if (UnityEngine.Object.FindObjectOfType<Blackboard>() == null)
			SceneFiller.Create("Blackboard", typeof(Blackboard));
	}

	static void Splash()
	{
		EnsureBlackboard();
		UICamera("UICamera");
		SceneFiller.values["Splash.length"] = 1f;
		SceneFiller.Create("Splash", typeof(Splash));
	}

	// A pop-up comes with its own camera, whose InputManager takes the touches while it is shown.
	static GameObject PopUp(string _name, params Type[] _components)
	{
		Type[] all = new Type[_components.Length + 2];
		all[0] = typeof(Camera);
		all[1] = typeof(InputManager);
		_components.CopyTo(all, 2);
		GameObject go = SceneFiller.Prefab(_name, all);
		// On the pop-ups' layers, which its camera alone sees: a touch on it does not reach the scene behind.
		TRN2Utils.ChangeLayerRecursively(go, LayerMask.NameToLayer("InfoPopUp"));
		go.GetComponent<Camera>().cullingMask = LayerMask.GetMask("InfoPopUp", "LoadingPopUp");
		go.GetComponent<Camera>().depth = 10;
		return go;
	}

	static GameObject CharacterPopUpPrefab()
	{
		SceneFiller.kinds["CharacterPopUp.nodes"] = new[] { typeof(CharacterPopUpMenuOK), typeof(CharacterPopUpMenuOKCancel), typeof(CharacterPopUpMenu3Options),
			typeof(TutorialPopUp), typeof(FuelPopUp), typeof(CharacterPopUpBossIntro), typeof(PartArrivedPopUp), typeof(CharacterPopUpMenuOKCancel), typeof(CharacterPopUpSpec) };
		SceneFiller.counts["CharacterPopUp.nodes"] = 9;
		SceneFiller.kinds["CharacterPopUpBossIntro.carPreviewPrefab"] = new[] { typeof(CarPreview) };
		SceneFiller.then["FuelPopUp.timeOneText"] = (object _text) => {
			FuelPopUp fuel = ((BravoText)_text).transform.parent.GetComponent<FuelPopUp>();
			foreach (Component debug in new Component[] { fuel.refillButton, fuel.fillOneButton, fuel.timeText, fuel.timeOneText })
				debug.transform.parent = fuel.developNode.transform;
		};
		GameObject go = PopUp("CharacterPopUp", typeof(CharacterPopUp));
		// A menu's back is its Cancel, or its OK where it has no Cancel.
		foreach (CharacterPopUpMenu menu in go.GetComponent<CharacterPopUp>().nodes)
		{
			FieldInfo back = menu.GetType().GetField("cancelButton") ?? menu.GetType().GetField("okButton");
			if (back != null)
				menu.backUIControl = (UIControl)back.GetValue(menu);
		}
		return go;
	}

	// The options (pause) menu of the menus and the tracks, with the names of the options its toggles compare.
	// It comes inactive: its Awake runs when the caller has placed it and activates it.
	static PauseMenu PauseMenuNode(string _name, bool _race)
	{
		GameObject go = new GameObject(_name);
		go.SetActive(false);
		FovFixer fovFixer = go.AddComponent<FovFixer>();
		fovFixer.cam = go.AddComponent<Camera>();
		go.AddComponent<HUDGuide>().fovFixer = fovFixer;
		foreach (string toggle in new[] { "toggleControlButton", "toggleWheelPosition", "toggleWheelSize", "toggleLanguageButton" })
			SceneFiller.kinds["PauseMenu." + toggle] = new[] { typeof(BoundingBoxButton) };
		SceneFiller.Add(go, typeof(PauseMenu));
		PauseMenu menu = go.GetComponent<PauseMenu>();
		Options(menu.toggleControlButton, "touch", "wheel", "gamepad", "ai");
		Options(menu.toggleWheelPosition, "left", "right");
		Options(menu.toggleWheelSize, "big", "small");
		Options(menu.toggleLanguageButton, "english", "spanish", "french", "german", "italian");
		// Resume, Exit and Retry are the race's: only its pause state handles them.
		if (!_race)
			foreach (BoundingBoxButton button in new[] { menu.resumeButton, menu.exitButton, menu.retryButton })
				UnityEngine.Object.DestroyImmediate(button.gameObject);
		// The volume sliders run a little to either side of where they stand.
		foreach (Slider slider in new[] { menu.musicVolumeSlider, menu.fxVolumeSlider })
			slider.limits = new Rect(slider.transform.localPosition.x - 1f, slider.transform.localPosition.y, 2f, 0f);
		return menu;
	}

	static void Options(ToggleBoundingboxButton _toggle, params string[] _names)
	{
		foreach (string name in _names)
		{
			GameObject item = new GameObject(name);
			item.transform.parent = _toggle.transform;
			_toggle.items.Add(item);
		}
	}
}
