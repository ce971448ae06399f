using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
	static readonly Type[] trackTutorials = { typeof(TutorialControls), typeof(TutorialF1Race), typeof(TutorialBossRaceWinning),
		typeof(TutorialBossRaceLosing), typeof(TutorialDailiesAndMultiplayer) };
	static readonly Type[] menuTutorials = { typeof(TutorialRacingSeries), typeof(TutorialShop), typeof(TutorialShop2), typeof(TutorialBosses),
		typeof(TutorialBosses2), typeof(TutorialEarnMoney), typeof(TutorialBoats), typeof(TutorialOffroad), typeof(TutorialDailyRaces),
		typeof(TutorialMultiplayer), typeof(TutorialEnd) };

	// The tutorial components sit beside the scene's own objects: those of the races in every track (each removes itself
	// unless the save's tutorial state is its own), those of the menus in "main_menu", each with the scene's objects its fields name.
	static void TutorialPrefabs()
	{
		GameObject tutorial = TutorialPrefab(false);
		menuTutorialPrefab = TutorialPrefab(true);
		GameObject finger = SceneFiller.Prefab("TutorialFingerGuide", typeof(TutorialFingerGuide));
		SceneFiller.prefabs["tutorialPrefab"] = () => tutorial;
		SceneFiller.prefabs["tutorialFingerPrefab"] = () => finger;
		// Each volume slider runs along a bar in a row of the options, a row that the controls tutorial greys out.
		foreach (string slider in new[] { "PauseMenu.musicVolumeSlider", "PauseMenu.fxVolumeSlider" })
			SceneFiller.then[slider] = (object _slider) => {
				Transform t = ((Slider)_slider).transform;
				GameObject row = NamedChildren(t.parent.gameObject, t.name + "Row")[0];
				row.transform.position = t.position;
				Reparent(NamedChildren(row, t.name + "Bar")[0], t);
			};
		// The race HUD's time, position and laps each stand in an anchor that the controls tutorial hides.
		SceneFiller.then["HUDRace.time"] = (object _time) => {
			HUDRace hud = ((BravoText)_time).transform.parent.GetComponent<HUDRace>();
			GameObject[] anchors = NamedChildren(hud.gameObject, "TimePivot_anchor", "positionPivot_anchor", "lapsPivot_anchor");
			Reparent(anchors[0], hud.time);
			Reparent(anchors[1], hud.position, hud.positionSuffix);
			Reparent(anchors[2], hud.laps, hud.totalLaps);
		};
		built += (string _scene) => {
			if (_scene.StartsWith("track_"))
				Tutorials(trackTutorials, new Dictionary<string, object>() { { "raceState", UnityEngine.Object.FindObjectOfType<RaceState>() } });
			else if (_scene == "main_menu")
				MenuTutorials(UnityEngine.Object.FindObjectOfType<MenuState2>());
		};
	}

	static GameObject menuTutorialPrefab;

	// The guide: its own camera (above the scene's, below the pop-ups') sees only the "Tutorial" layer, where a screen-wide
	// blocker takes every touch but those on the control laid over the target, which hands them on; the pointer and the marker.
	// Its camera looks as the scene's 2D camera does (the target is touched along the same ray): in pixels in the main menu.
	static GameObject TutorialPrefab(bool _pixels)
	{
		SceneFiller.kinds["Tutorial.tutorialCamera"] = new[] { typeof(Camera), typeof(InputManager), typeof(TutorialCamera) };
		SceneFiller.kinds["Tutorial.blocker"] = new[] { typeof(BoxCollider) };
		GameObject go = SceneFiller.Prefab("Tutorial", typeof(Tutorial));
		SceneFiller.kinds.Remove("Tutorial.tutorialCamera");
		SceneFiller.kinds.Remove("Tutorial.blocker");
		TRN2Utils.ChangeLayerRecursively(go, LayerMask.NameToLayer("Tutorial"));
		Tutorial t = go.GetComponent<Tutorial>();
		go.transform.position = Vector3.forward * 9f;
		t.tutorialCamera.transform.localPosition = Vector3.back * 9f;
		t.tutorialCamera.cullingMask = LayerMask.GetMask("Tutorial");
		t.tutorialCamera.depth = 5;
		t.tutorialUIControl.transform.localPosition = Vector3.zero;
		t.blocker.transform.localPosition = Vector3.forward;
		((BoxCollider)t.blocker).size = new Vector3(1000f, 1000f, 0.1f) * (_pixels ? 10f : 1f);
		t.tutorialCamera.orthographic = _pixels;
		t.tutorialCamera.orthographicSize = Screen.height / 2f;
		return go;
	}

	// The menus' options are icons (a renderer with bounds), around which a tutorial lays its touchable frame.
	static void MenuTutorials(MenuState2 _menu)
	{
		foreach (Transform[] list in new[] { _menu.stateMainMenu.options, _menu.stateWorkshop.carIcons, _menu.stateWorkshop.boatIcons,
			_menu.stateWorkshopCustomizeCar.optionsCars, _menu.stateWorkshopCustomizeCar.optionsBoat })
			foreach (Transform option in list)
				option.gameObject.AddComponent<MeshRenderer>();
		Tutorials(menuTutorials, MenuTargets(_menu));
	}

	static Dictionary<string, object> MenuTargets(MenuState2 _menu)
	{
		TierNode tier = _menu.stateCareer.careerMap.tierNodes[0];
		StateWorkshopParts parts = _menu.stateWorkshopParts;
		// The map's items are touched, as the HUD is, through the HUD camera's InputManager, which a tutorial hands their touches to.
		Camera hud = GameObject.Find("HUDCamera").camera;
		return new Dictionary<string, object>() {
			{ "tutorialPrefab", menuTutorialPrefab },
			{ "menuState2", _menu },
			{ "camera2D", hud },
			{ "camera3D", hud },
			{ "menuBottomBar", _menu.bottomBar },
			{ "menuCameraController", _menu.stateMainMenu.menuCameraController },
			{ "workshopButton", _menu.stateMainMenu.options[0] },
			{ "careerButton", _menu.stateMainMenu.options[1] },
			{ "carSelectOk", _menu.stateWorkshopCarSelect.options[0] },
			{ "chassisButton", _menu.stateWorkshop.carIcons[0] },
			{ "customizeButton", _menu.stateWorkshop.carIcons[5] },
			{ "decalButton", _menu.stateWorkshopCustomizeCar.optionsCars[0] },
			{ "buyButton", parts.buyButton.coinsButton },
			{ "buyButton2", parts.buyButton.diamondsButton },
			{ "equipButton", parts.equipButton },
			{ "backButon", _menu.backButton },
			{ "tierNode", tier },
			{ "f1RacesButton", tier.F1Race },
			{ "f1BossButton", tier.F1Boss },
			{ "offroadBossButton", tier.OffroadBoss },
			{ "goButton", _menu.stateCareer.gobutton },
			{ "mapCollider", _menu.stateCareer.careerMap.collider },
			{ "leftButton", _menu.stateCareer.trackSelector.leftButton },
			{ "rightButton", _menu.stateCareer.trackSelector.rightButton },
		};
	}

	// Each tutorial a root object of the scene whose fields name the scene's objects (as a GameObject, a Transform or
	// a component of it, as the field is typed); the prefabs come from SceneFiller.
	static void Tutorials(Type[] _types, Dictionary<string, object> _targets)
	{
		foreach (Type type in _types)
		{
			GameObject go = new GameObject(type.Name);
			go.SetActive(false);
			Component c = go.AddComponent(type);
			for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					object target;
					if (_targets.TryGetValue(f.Name, out target))
						f.SetValue(c, As(target, f.FieldType));
				}
			SceneFiller.Add(go, type);
			go.SetActive(true);
		}
	}

	static object As(object _o, Type _type)
	{
		if (_type.IsInstanceOfType(_o))
			return _o;
		GameObject go = _o is Component ? ((Component)_o).gameObject : (GameObject)_o;
		return _type == typeof(GameObject) ? go : _type == typeof(Transform) ? go.transform : (object)go.GetComponent(_type);
	}
}
