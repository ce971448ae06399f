/*
 * Builds the classic menu scene. It makes a Blackboard if there is none, the HUD camera, and an
 * options menu without the race's buttons. It then creates the MenuState, which SceneFiller fills
 * from the values, kinds and counts set just before Create. After that, each state's controls go
 * under their state node, and the main menu's kid positions are laid out and shared with the team
 * state. The options menu is activated last, once its back button is in place.
 */
using System;
using UnityEngine;

public static partial class Scenes
{
	// "classic_menu": the classic MenuState (championship, time trial, team, options, multiplayer). Its states' nodes
	// are HUD groups in front of the HUD camera; the four kids stand in a row in front of the 3D camera (MenuState.cam).
	static void ClassicMenu()
	{
		EnsureBlackboard();
		Camera hud = UICamera("HUDCamera");
		PauseMenu options = PauseMenuNode("Options", false);

		SceneFiller.values["HUDGuide.fovFixer"] = hud.gameObject.AddComponent<FovFixer>();
		SceneFiller.values["StateMainMenu.camera2D"] = hud;
		SceneFiller.values["StateOptions.pauseMenu"] = options;
		SceneFiller.values["StateTeamConfig.textDesc"] = new[] { "TEAM_RED_DESC", "TEAM_BLUE_DESC", "TEAM_GREEN_DESC", "TEAM_YELLOW_DESC" };
		SceneFiller.values["StateTeamConfig.teamSprites"] = new[] { "team_red", "team_blue", "team_green", "team_yellow" };
		SceneFiller.kinds["StateMainMenu.mainMenu"] = new[] { typeof(HUDGuide) };
		SceneFiller.kinds["StateTrackSelect.trackSelectNode"] = new[] { typeof(HUDGuide) };
		SceneFiller.kinds["StateTrackSelect.tracks"] = new[] { typeof(StageSelector) };
		SceneFiller.kinds["StateTeamConfig.teamSeletionNode"] = new[] { typeof(Camera), typeof(HUDGuide) };
		SceneFiller.kinds["StateAssynchMultiplayer.assynchMultiplayerNode"] = new[] { typeof(HUDGuide) };
		SceneFiller.kinds["StateFacebookMultiplayer.assynchMultiplayerNode"] = new[] { typeof(HUDGuide) };
		// One kid position for each Team value; the team state asks for none because it reuses the
		// main menu's array below.
		SceneFiller.counts["StateMainMenu.kidsPos"] = Enum.GetValues(typeof(Blackboard.Team)).Length;
		SceneFiller.counts["StateTeamConfig.kidsPos"] = 0;
		SceneFiller.counts["StateTrackSelect.tracks"] = 6;
		SceneFiller.counts["StateTeamConfig.rows"] = 3;
		MenuState menu = SceneFiller.Create("MenuState", typeof(MenuState)).GetComponent<MenuState>();
		// Removed right after Create so that later fills do not get the HUD camera's FovFixer.
		SceneFiller.values.Remove("HUDGuide.fovFixer");

		MenuState.StateMainMenu main = menu.stateMainMenu;
		Under(main.mainMenu, main.buttonChampionship, main.buttonTimeAttack, main.buttonTeam, main.buttonMultiplayer, main.buttonOptions);
		for (int i = 0; i < main.kidsPos.Length; i++)
			main.kidsPos[i].position = new Vector3(-4.5f + 3f * i, 0f, 30f);
		main.characterPivot.position = new Vector3(5f, -1.5f, 10f);

		MenuState.StateTrackSelect tracks = menu.stateTrackSelect;
		Under(tracks.trackSelectNode, tracks.tracks);
		Under(tracks.trackSelectNode, tracks.previousTrack, tracks.nextTrack, tracks.backButton, tracks.pageIndexTxt);

		MenuState.StateTeamConfig team = menu.stateTeamConfig;
		// The same array, so both states move the same transforms.
		team.kidsPos = main.kidsPos;
		GameObject character = new GameObject("character");
		// Setting a parent keeps the world position, so the character stays at the main menu's
		// pivot once it is under the team node.
		character.transform.position = main.characterPivot.position;
		Under(team.teamSeletionNode, team.buttonNext, team.buttonPrev, team.buttonOk, team.speakingGlobe, team.teamSprite, character.transform);
		Under(team.teamSeletionNode, team.rows);
		Under(character, team.characterPivot);
		Under(team.speakingGlobe.gameObject, team.speakingGlobeText);
		foreach (Transform row in team.rows)
			for (int j = 0; j < 4; j++)
				Under(row.gameObject, new GameObject("pos" + j).transform);
		team.teamSprite.atlas.elementNames.AddRange(team.teamSprites);

		MenuState.StateAssynchMultiplayer multiplayer = menu.stateAssynchMultiplayer;
		Under(multiplayer.assynchMultiplayerNode, multiplayer.backButton, multiplayer.newRandomMatchButton, multiplayer.newFriendsMatchButton, multiplayer.scrollList);
		MenuState.StateFacebookMultiplayer facebook = menu.stateFacebookMultiplayer;
		Under(facebook.assynchMultiplayerNode, facebook.backButton, facebook.scrollList);

		Under(options.gameObject, menu.stateOptions.backButton);
		options.gameObject.SetActive(true);
	}

	/// <summary>
	/// Takes components only, so a GameObject is passed as its transform.
	/// </summary>
	static void Under(GameObject _node, params Component[] _items)
	{
		foreach (Component item in _items)
			item.transform.parent = _node.transform;
	}
}
