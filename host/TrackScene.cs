using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
	// The circuits lie on a wide static ground box (top at y=0) around this point, far from the UI grid at z=10.
	static readonly Vector3 trackCenter = new Vector3(0f, 0f, 400f);
	static readonly string[] cpuDrivers = { "Rocco", "Yuki", "Marta", "Ivan", "Lena", "Otto", "Paz", "Kenji", "Nora" };
	// The debug menu's sliders that do not run from 0 to 1: "setter" -> min, max
	static readonly Dictionary<string, Vector2> debugRanges = new Dictionary<string, Vector2>() {
		{ "offset", new Vector2(-20f, 20f) }, { "hardPathOffset", new Vector2(-20f, 20f) },
		{ "minHandicap", new Vector2(-1f, 1f) }, { "maxHandicap", new Vector2(-1f, 1f) },
		{ "minDist", new Vector2(0f, 50f) }, { "maxDist", new Vector2(0f, 50f) },
	};

	// A track scene ("track_" + the stage's scene): RaceState with its category, one closed circuit per circuit index that
	// the stage definitions name for this scene (an oval with the AI's racing line inside it), the ground and the CPU drivers' names.
	static void Track(string _name)
	{
		EnsureBlackboard();
		Blackboard.ScenarioType type = _name.Contains("DIRT") ? Blackboard.ScenarioType.DIRT : _name.Contains("WATER") ? Blackboard.ScenarioType.WATER : Blackboard.ScenarioType.F1;
		StagesDef2 stages = Blackboard.Instance.stagesDef2;
		int count = 1;
		foreach (StagesDef2.StageDef[] list in new[] { stages.f1, stages.offroad, stages.boat })
			foreach (StagesDef2.StageDef stage in list)
				if (stage.scene == _name)
					count = Math.Max(count, stage.circuitIndex + 1);

		GameObject ground = new GameObject("Ground");
		ground.layer = LayerMask.NameToLayer(type == Blackboard.ScenarioType.WATER ? "Water" : "Default");
		ground.transform.position = trackCenter + Vector3.down * 0.5f;
		ground.AddComponent<BoxCollider>().size = new Vector3(300f, 1f, 300f);

		CircuitConf[] circuits = new CircuitConf[count];
		SceneFiller.values["TurboTrigger.force"] = 35f * 1000f / Time.fixedDeltaTime;
		SceneFiller.values["TurboTrigger.time"] = 1f;
		for (int i = 0; i < count; i++)
		{
			circuits[i] = new GameObject("Circuit" + i).AddComponent<CircuitConf>();
			circuits[i].transform.position = trackCenter;
			float half = 50f + 5f * i;
			circuits[i].circuit = TrackLoop(circuits[i].transform, "circuit", half, 45f);
			circuits[i].iaPaths = new[] { TrackLoop(circuits[i].transform, "iaPath", half, 46.5f) };
			// A nitro trigger across the track at the start of each straight, pushing the way the cars run (35 m/s for a second).
			for (int k = 0; k < 2; k++)
			{
				float side = k == 0 ? 1f : -1f;
				GameObject trigger = SceneFiller.Create("Nitro" + k, typeof(BoxCollider), typeof(TurboTrigger));
				trigger.transform.parent = circuits[i].transform;
				trigger.transform.localPosition = new Vector3(side * (half - 10f), 0.5f, side * 45f);
				trigger.transform.rotation = Quaternion.LookRotation(Vector3.left * side);
				BoxCollider box = trigger.GetComponent<BoxCollider>();
				box.isTrigger = true;
				box.size = new Vector3(10f, 1f, 2f);
			}
		}
		SceneFiller.values.Remove("TurboTrigger.force");
		SceneFiller.values.Remove("TurboTrigger.time");

		SceneFiller.values["RaceState.circuits"] = circuits;
		SceneFiller.values["RaceState.scenarioType"] = type;
		SceneFiller.values["RaceState.cpuNames"] = new List<string>(cpuDrivers);
		SceneFiller.Create("RaceState", typeof(RaceState));
		SceneFiller.values.Remove("RaceState.circuits");
		SceneFiller.values.Remove("RaceState.scenarioType");
		SceneFiller.values.Remove("RaceState.cpuNames");
	}

	// A stadium run anticlockwise seen from above, 0.5 m over the ground: two straights of twice _half along x, joined by
	// half circles of radius _radius; it starts (the goal) in the middle of the near straight.
	static UniSplineComponent TrackLoop(Transform _parent, string _name, float _half, float _radius)
	{
		UniSplineComponent spline = new GameObject(_name).AddComponent<UniSplineComponent>();
		spline.transform.parent = _parent;
		spline.transform.localPosition = Vector3.zero;
		List<Vector3> points = spline.Spline.points;
		for (int end = 0; end < 2; end++)
		{
			float side = end == 0 ? 1f : -1f;
			points.Add(new Vector3(0f, 0.5f, -side * _radius));
			for (int i = 0; i <= 4; i++)
			{
				float a = Mathf.PI * (i / 4f - 0.5f);
				points.Add(new Vector3(side * (_half + Mathf.Cos(a) * _radius), 0.5f, side * Mathf.Sin(a) * _radius));
			}
		}
		return spline;
	}

	static void TrackPrefabs()
	{
		SceneFiller.prefabs["DisplayPrefab"] = TrackDisplayPrefab;
		SceneFiller.prefabs["debugMenuPrefab"] = TrackDebugMenuPrefab;
		SceneFiller.prefabs["pauseMenuPrefab"] = () => {
			GameObject go = PauseMenuNode("PauseMenu", true).gameObject;
			Engine.MakePrefab(go);
			go.SetActive(true);
			return go;
		};
		Resources.Register("GhostTrail", SceneFiller.Prefab("GhostTrail"));
	}

	// The race display: its 2D camera (with the InputManager that takes the HUD's touches), the HUD, the results
	// (rankings, scores, the rows of the positions), the countdown, and the prefabs of the 3D camera, the car markers and the top bar.
	static GameObject TrackDisplayPrefab()
	{
		GameObject go = new GameObject("Display");
		go.SetActive(false);
		GameObject camera2D = new GameObject("Camera2D");
		camera2D.transform.parent = go.transform;
		Camera cam = camera2D.AddComponent<Camera>();
		camera2D.AddComponent<InputManager>();
		FovFixer fovFixer = camera2D.AddComponent<FovFixer>();
		fovFixer.cam = cam;

		Dictionary<string, object> values = new Dictionary<string, object>() {
			{ "Display.camera2D", cam },
			{ "Display.topBar", null },
			{ "HUDGuide.fovFixer", fovFixer },
			{ "RaceCamera.target", null },
			{ "RaceCamera.lapCounter", null },
			{ "SpringCamera.target", null },
			{ "CarMarker.camHUD", null },
			{ "CarMarker.cam3d", null },
			{ "CarMarker.target", null },
			{ "GasCounterController.bg", null },
		};
		Dictionary<string, Type[]> kinds = new Dictionary<string, Type[]>() {
			{ "Display.hud", new[] { typeof(HUDGuide), typeof(HUDRace) } },
			{ "Display.hudWatchRaceResults", new[] { typeof(HUDGuide), typeof(HudWatchRaceResults) } },
			{ "Display.finalLapTxt", new[] { typeof(BravoText) } },
			{ "Display.wrongWayTxt", new[] { typeof(BravoText) } },
			{ "Display.countdown", new[] { typeof(exSprite), typeof(Countdown) } },
			{ "HUDRace.countdown", new[] { typeof(exSprite), typeof(Countdown) } },
			{ "Display.cameraPrefab", new[] { typeof(Camera), typeof(SpringCamera), typeof(RaceCamera) } },
			{ "Display.carMarkerPrefab", new[] { typeof(CarMarker) } },
			{ "Display.topBarPrefab", new[] { typeof(TopBar) } },
			{ "CarMarker.text", new[] { typeof(BravoText), typeof(EasyFontTextMesh) } },
			{ "TopBar.moneyButton", new[] { typeof(BoundingBoxButton), typeof(MoneyButton) } },
			{ "TopBar.money2Button", new[] { typeof(BoundingBoxButton), typeof(MoneyButton) } },
			{ "TopBar.pivot", new[] { typeof(HUDGuide) } },
			{ "TopBar.gasButton", new[] { typeof(BoundingBoxButton), typeof(exSpriteBorder), typeof(GasCounterController) } },
			{ "TopBar.multiplayerGasButton", new[] { typeof(BoundingBoxButton), typeof(exSpriteBorder), typeof(GasCounterController) } },
			{ "FeedbackMsgManager.feedbackMsgPrefab", new[] { typeof(FeedbackMsg) } },
			{ "Scores.scorePrefab", new[] { typeof(ScoreLine) } },
		};
		foreach (KeyValuePair<string, object> v in values)
			SceneFiller.values[v.Key] = v.Value;
		foreach (KeyValuePair<string, Type[]> k in kinds)
			SceneFiller.kinds[k.Key] = k.Value;
		SceneFiller.Add(go, typeof(Display));
		foreach (string key in values.Keys)
			SceneFiller.values.Remove(key);
		foreach (string key in kinds.Keys)
			SceneFiller.kinds.Remove(key);

		Display display = go.GetComponent<Display>();
		display.cameraPrefab.GetComponent<SpringCamera>().enabled = false;
		// The top bar: the second money counter counts diamonds; each fuel counter sizes its button (its background) to its cells.
		TopBar topBar = display.topBarPrefab.GetComponent<TopBar>();
		topBar.money2Button.moneyType = 1;
		foreach (BoundingBoxButton gas in new[] { topBar.gasButton, topBar.multiplayerGasButton })
		{
			GasCounterController counter = gas.GetComponent<GasCounterController>();
			counter.bg = gas.GetComponent<exSpriteBorder>();
			counter.bg.width = 0.7f;
			counter.bg.height = 0.8f;
		}
		topBar.multiplayerGasButton.GetComponent<GasCounterController>().gasMeterType = GasCounterController.GasMeterType.Multiplayer;
		topBar.multiplayerGasButton.transform.parent = topBar.multiplayerGas.transform;
		display.finalLapTxt.GetComponent<BravoText>().SetText("FINAL LAP");
		display.finalLapTxt.gameObject.SetActive(false);
		display.wrongWayTxt.GetComponent<BravoText>().SetText("WRONG WAY");
		display.wrongWayTxt.gameObject.SetActive(false);
		display.countdown.gameObject.SetActive(false);

		// Results: the ordinal beside the end position, the buttons under their node, a row of the positions table.
		Rankings rankings = display.rankings;
		TrackText(rankings.endPosition.transform, "suffix");
		foreach (BoundingBoxButton button in new[] { rankings.buttonMainMenu, rankings.buttonRetry, rankings.buttonNext })
			button.transform.parent = rankings.buttons;
		RaceResults results = rankings.raceResults;
		results.rankPrefab = new GameObject("Rank");
		results.rankPrefab.transform.parent = results.transform;
		foreach (string column in new[] { "Position", "Name", "Time" })
			TrackText(results.rankPrefab.transform, column);
		results.gameObject.SetActive(false);

		Engine.MakePrefab(go);
		go.SetActive(true);
		return go;
	}

	static BravoText TrackText(Transform _parent, string _name)
	{
		GameObject go = new GameObject(_name);
		go.transform.parent = _parent;
		go.transform.localPosition = Vector3.zero;
		return go.AddComponent<BravoText>();
	}

	// The debug menu: each setter a node with its slider (whose knob runs 1.2 units across) and its value's text.
	static GameObject TrackDebugMenuPrefab()
	{
		GameObject go = new GameObject("DebugMenu");
		go.SetActive(false);
		DebugMenu menu = go.AddComponent<DebugMenu>();
		foreach (FieldInfo f in typeof(DebugMenu).GetFields())
		{
			if (f.FieldType != typeof(DebugMenu.Setter))
				continue;
			DebugMenu.Setter setter = new DebugMenu.Setter();
			Vector2 range;
			if (debugRanges.TryGetValue(f.Name, out range))
			{
				setter.min = range.x;
				setter.max = range.y;
			}
			setter.node = new GameObject(f.Name);
			setter.node.transform.parent = go.transform;
			GameObject knob = new GameObject(f.Name + "Slider");
			knob.transform.parent = setter.node.transform;
			SceneFiller.Add(knob, typeof(Slider));
			setter.node.transform.position = knob.transform.position;
			knob.transform.localPosition = Vector3.zero;
			knob.GetComponent<Slider>().limits = new Rect(-0.6f, 0f, 1.2f, 0f);
			TrackText(setter.node.transform, "valueTxt");
			f.SetValue(menu, setter);
		}
		SceneFiller.Add(go, typeof(DebugMenu));
		Engine.MakePrefab(go);
		go.SetActive(true);
		return go;
	}
}
