using System;
using UnityEngine;

public static partial class Scenes
{
	// The career map's part of the main menu scene (StateCareer, CareerMap, TierNode, TrackSelector): the tier each node
	// shows, the children the code looks up by name, and the parents that hide the map with its state and the race's
	// details until an item is chosen.
	static void CareerPrefabs()
	{
		SceneFiller.names["StateCareer.gobutton"] = new[] { "Go" };
		SceneFiller.names["StateCareer.simulateButton"] = new[] { "Simulate" };
		SceneFiller.names["TrackSelector.leftButton"] = new[] { "StageLeft" };
		SceneFiller.names["TrackSelector.rightButton"] = new[] { "StageRight" };
		SceneFiller.kinds["TrackSelector.cam"] = new[] { typeof(Camera), typeof(InputManager) };
		SceneFiller.then["CareerMap.tierNodes"] = (object _nodes) => TierNodes((TierNode[])_nodes);
		SceneFiller.then["TrackSelector.middleButton"] = (object _button) => NamedChildren(((Transform)_button).gameObject, "text", "lock", "warning")[0].AddComponent<BravoText>();
		SceneFiller.then["MenuState2.stateCareer"] = (object _state) => CareerLayout((StateCareer)_state);
	}

	static void TierNodes(TierNode[] _nodes)
	{
		for (int i = 0; i < _nodes.Length; i++)
		{
			TierNode node = _nodes[i];
			node.tier = i;
			NamedChildren(node.DailyRace.gameObject, "Daily_Stars");
			foreach (BoundingBoxButton boss in new[] { node.F1Boss, node.OffroadBoss, node.BoatBoss })
				NamedChildren(boss.gameObject, "warning");
			foreach (BravoText text in new[] { node.F1Progression, node.OffroadProgression, node.BoatProgression, node.F1BossProgression, node.OffroadBossProgression, node.BoatBossProgression })
				text.gameObject.AddComponent<EasyFontTextMesh>();
		}
	}

	// The map under the state's node; the race's details under the right bar, which shows once an item is chosen.
	static void CareerLayout(StateCareer _s)
	{
		Reparent(_s.node, _s.camera, _s.careerMap, _s.tierText, _s.lockedText, _s.rightBarContent, _s.wavesEffect);
		Reparent(_s.node, _s.scrollDots);
		Reparent(_s.camera.gameObject, _s.iconsCamera);
		Reparent(_s.rightBarContent, _s.gobutton, _s.simulateButton, _s.stageSpriteBG, _s.stageSprite, _s.bossNode, _s.raceTitleTxt, _s.raceDescriptionTxt,
			_s.rewardTxt, _s.reward2Txt, _s.trackSelector, _s.warningsNode, _s.difficultyNode);
		Reparent(_s.warningsNode, _s.warningSpeed, _s.warningAcceleration, _s.warningHandling, _s.speedButton, _s.accelerationButton, _s.handlingButton);
		Reparent(_s.difficultyNode, _s.difficultyDots);
		Reparent(_s.bossNode, _s.bossPivot);
		foreach (exSprite dot in _s.scrollDots)
			dot.atlas.elementNames.AddRange(new[] { "tier_unselected", "tier_selected" });
		// The map lies flat: its camera looks down on the tier nodes; the menu camera's pivot stands in front of it.
		_s.careerMap.cam.transform.localPosition = Vector3.up * 5f;
		_s.careerMap.cam.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
		_s.careerMap.menuTierPivot.localPosition = Vector3.forward;
		// The track selector spaces its stages 26 pixels apart: it stands aside with its own camera, which sees pixels as the HUD's
		// does and takes the touches on its arrows.
		TrackSelector selector = _s.trackSelector;
		selector.transform.position = new Vector3(1000f, 0f, 0f);
		selector.leftButton.transform.localPosition = Vector3.left * 4f;
		selector.rightButton.transform.localPosition = Vector3.right * 4f;
		selector.cam.transform.localPosition = Vector3.back * 40f;
		selector.cam.orthographic = true;
		selector.cam.orthographicSize = Screen.height / 2f;
		selector.cam.depth = 1;
	}

	static void Reparent(GameObject _parent, params object[] _children)
	{
		foreach (object child in _children)
			(child is GameObject ? ((GameObject)child).transform : ((Component)child).transform).parent = _parent.transform;
	}

	static GameObject[] NamedChildren(GameObject _parent, params string[] _names)
	{
		GameObject[] children = new GameObject[_names.Length];
		for (int i = 0; i < _names.Length; i++)
		{
			children[i] = new GameObject(_names[i]);
			children[i].transform.parent = _parent.transform;
			children[i].transform.localPosition = Vector3.zero;
		}
		return children;
	}
}
