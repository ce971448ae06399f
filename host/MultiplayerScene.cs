using System;
using UnityEngine;

public static partial class Scenes
{
	// The multiplayer states' part of the menu scenes: list items, match info pop-up, and the option names they compare.
	static void MultiplayerPrefabs()
	{
		SceneFiller.names["StateAssynchMultiplayer.randomOpponentButton"] = new[] { "RandomOpponent" };
		SceneFiller.names["StateAssynchMultiplayer.facebookButton"] = new[] { "FacebookFriend" };
		SceneFiller.names["MenuState2.backButton"] = new[] { "Back" };
		SceneFiller.kinds["StateAssynchMultiplayer.node"] = new[] { typeof(HUDGuide) };
		SceneFiller.kinds["StateFacebookMultiplayer.node"] = new[] { typeof(HUDGuide) };
		SceneFiller.prefabs["multiplayerItemPrefab"] = MultiplayerItemPrefab;
		SceneFiller.names["StateFacebookMultiplayer.multiplayerAddItemPrefab"] = new[] { "Invite" };
		SceneFiller.kinds["StateFacebookMultiplayer.multiplayerAddItemPrefab"] = new[] { typeof(BoundingBoxButton) };
		SceneFiller.values["ScrollList.padding"] = 0.1f;
		SceneFiller.kinds["MultiplayerMenu.picture"] = new[] { typeof(MeshRenderer) };
		SceneFiller.prefabs["matchInfoPopUp"] = () => PopUp("MatchInfoPopUp", typeof(MatchInfoPopUp));
		SceneFiller.counts["MatchInfoPopUp.buttons"] = 2;
		SceneFiller.names["MatchInfoPopUp.buttons"] = new[] { "Race", "Cancel" };
		SceneFiller.kinds["ScreenShotManager.photoFlash"] = new[] { typeof(MeshRenderer) };
	}

	// A row of the multiplayer lists: the whole row plays, the delete button sits three levels down (the states reach the row through parent.parent.parent).
	static GameObject MultiplayerItemPrefab()
	{
		GameObject go = new GameObject("MultiplayerItem");
		go.SetActive(false);
		MultiplayerMenu item = go.AddComponent<MultiplayerMenu>();
		item.playButton = RowButton("playButton", go.transform, new Vector3(0f, 0f, 0f), 3f);
		Transform frame = new GameObject("DeleteFrame").transform;
		frame.parent = new GameObject("DeletePivot").transform;
		frame.parent.parent = go.transform;
		item.deleteMatchButton = RowButton("deleteMatchButton", frame, new Vector3(2.2f, 0f, -0.01f), 0.8f);
		SceneFiller.Add(go);
		Engine.MakePrefab(go);
		go.SetActive(true);
		return go;
	}

	static BoundingBoxButton RowButton(string _name, Transform _parent, Vector3 _position, float _width)
	{
		GameObject go = new GameObject(_name);
		go.transform.parent = _parent;
		go.transform.localPosition = _position;
		go.AddComponent<BoxCollider>().size = new Vector3(_width, 0.8f, 0.2f);
		return go.AddComponent<BoundingBoxButton>();
	}
}
