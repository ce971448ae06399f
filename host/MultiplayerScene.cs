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
		SceneFiller.prefabs["multiplayerItemPrefab"] = MultiplayerItemPrefab;
		SceneFiller.prefabs["multiplayerAddItemPrefab"] = MultiplayerAddItemPrefab;
		SceneFiller.values["ScrollList.padding"] = 0.1f;
		SceneFiller.names["StateAssynchMultiplayer.scrollList"] = new[] { "MatchList" };
		SceneFiller.names["StateFacebookMultiplayer.scrollList"] = new[] { "FriendList" };
		SceneFiller.then["StateAssynchMultiplayer.scrollList"] = (object _list) => ((ScrollList)_list).transform.position = new Vector3(-7.2f, 3.6f, 9.5f);
		SceneFiller.then["StateFacebookMultiplayer.scrollList"] = (object _list) => ((ScrollList)_list).transform.position = new Vector3(-7.2f, 2.7f, 9.5f);
		SceneFiller.kinds["MultiplayerMenu.picture"] = new[] { typeof(MeshRenderer) };
		SceneFiller.prefabs["matchInfoPopUp"] = () => PopUp("MatchInfoPopUp", typeof(MatchInfoPopUp));
		SceneFiller.counts["MatchInfoPopUp.buttons"] = 2;
		SceneFiller.names["MatchInfoPopUp.buttons"] = new[] { "Race", "Cancel" };
		SceneFiller.kinds["MatchInfoPopUp.carPreviewPrefab"] = new[] { typeof(CarPreview) };
		SceneFiller.kinds["ScreenShotManager.photoFlash"] = new[] { typeof(MeshRenderer) };
		SceneFiller.then["StateShareScreenshot.node"] = (object _node) => ScreenShotButton((GameObject)_node);
	}

	// The share screen's camera button: ScreenShotManager saves the screen to the gallery, with a flash.
	static void ScreenShotButton(GameObject _node)
	{
		GameObject go = new GameObject("ScreenShot");
		go.transform.parent = _node.transform;
		go.AddComponent<ScreenShotManager>().button = go.AddComponent<BoundingBoxButton>();
		SceneFiller.Add(go, typeof(BoundingBoxButton));
	}

	// A row of the multiplayer lists, right of the list's handle and in front of the grid: the whole row plays, the delete button
	// sits three levels down (the states reach the row through parent.parent.parent).
	static GameObject MultiplayerItemPrefab()
	{
		GameObject go = new GameObject("MultiplayerItem");
		go.SetActive(false);
		MultiplayerMenu item = go.AddComponent<MultiplayerMenu>();
		item.playButton = RowButton("playButton", go.transform, new Vector3(2.4f, 0f, -0.5f), 3f);
		Transform frame = new GameObject("DeleteFrame").transform;
		frame.parent = new GameObject("DeletePivot").transform;
		frame.parent.parent = go.transform;
		item.deleteMatchButton = RowButton("deleteMatchButton", frame, new Vector3(4.6f, 0f, -0.5f), 0.8f);
		SceneFiller.Add(go);
		Engine.MakePrefab(go);
		go.SetActive(true);
		return go;
	}

	// The last row of the friends list: invite friends.
	static GameObject MultiplayerAddItemPrefab()
	{
		GameObject go = new GameObject("MultiplayerAddItem");
		go.SetActive(false);
		RowButton("Invite", go.transform, new Vector3(2.4f, 0f, -0.5f), 3f);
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
