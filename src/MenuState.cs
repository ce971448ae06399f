/*
 * Runs the front-end menu as a finite state machine. Start loads the save, adds an FSM component,
 * calls Init on each nested state with this object as owner, and then enters either the main menu
 * or the asynchronous multiplayer list. Every state follows the same cycle. Init hides its node
 * and builds in/out tween flows. Enter plays the in-animation, and buttons are hooked only when
 * that animation ends. A touch picks nextState, unhooks the handlers and plays the out-animation.
 * Its completion hides the node and calls ChangeState. The states share the owner's camera,
 * kidIdx, cached match list and refresh events, and pass race settings onward through
 * Blackboard.Instance.
 */
using UnityEngine;
using System.Collections.Generic;


public class MenuState : MonoBehaviour {
	
	/// <summary>
	/// Scene camera that every state moves: the main menu and team screens frame the selected kid,
	/// while track select and multiplayer ease it back to a stored position.
	/// </summary>
	public Camera cam;
	
	/// <summary>
	/// Any value set in the inspector is replaced, because Start assigns the result of AddComponent
	/// here.
	/// </summary>
	public FSM fsm;
	
	[System.Serializable]
	public class StateMainMenu : FSM.State{
		public GameObject mainMenu;
		public BoundingBoxButton buttonChampionship;
		public BoundingBoxButton buttonTimeAttack;
		public BoundingBoxButton buttonTeam;
		public BoundingBoxButton buttonMultiplayer;
		public BoundingBoxButton buttonOptions;
		
		/// <summary>
		/// Null while the player is choosing; once set, it both freezes the camera easing in
		/// Execute and names the state that OnAnimOutEnd switches to.
		/// </summary>
		private FSM.State nextState;
		private MenuState owner;
		
		private GoTweenFlow animIn;
		private GoTweenFlow animOut;
		
		/// <summary>
		/// Counts down from 0.5 seconds after Enter; the camera only starts easing once it drops
		/// below zero.
		/// </summary>
		private float waitCameratime;
		
		public Transform[] kidsPos;
		public Transform characterPivot;
		public Camera camera2D;
		
		/// <summary>
		/// Must run after owner.kidIdx is read from the save, which Start does before calling any
		/// Init.
		/// </summary>
		public void Init(MenuState _owner)
		{
			owner = _owner;
			mainMenu.SetActive(false);
			
			// Snaps the camera straight to the same target that Execute later eases toward, so the
			// first display starts already framed on the selected kid.
			owner.cam.transform.position = TRN2Utils.GetCameraPosToFitObj(owner.cam, camera2D.WorldToViewportPoint(characterPivot.position), kidsPos[owner.kidIdx].position, 15.0f);
			
			TRN2Utils.CreateHUDGuideAnims(mainMenu.GetComponent<HUDGuide>() ,out animIn, out animOut);
			// Completion handlers are attached once here; Enter only restarts these same flows, so
			// the handlers are not added again on later visits.
			animIn.setOnCompleteHandler((c) =>{ OnAnimInEnd();});
			animOut.setOnCompleteHandler((c) =>{ OnAnimOutEnd();});
		}
		
		public override void Enter()
		{
			animIn.restart(true);
			mainMenu.SetActive(true);
			// Clears any choice left from an earlier visit, so Execute resumes moving the camera
			// and OnButtonTouch starts fresh.
			nextState = null;
			waitCameratime = 0.5f;
		}
		
		
		/// <summary>
		/// Buttons are hooked only after the intro finishes, so touches during the slide-in are
		/// ignored. Every += here is matched by a -= in OnButtonTouch, which keeps handlers from
		/// stacking on repeated visits.
		/// </summary>
		public void OnAnimInEnd()
		{
			buttonChampionship.onTouch += OnButtonTouch;
			buttonTimeAttack.onTouch += OnButtonTouch;
			buttonMultiplayer.onTouch += OnButtonTouch;
			buttonTeam.onTouch += OnButtonTouch;
			buttonOptions.onTouch += OnButtonTouch;
		}
		
		public override void Execute()
		{
			waitCameratime -= Time.deltaTime;
			if ( nextState == null && waitCameratime < 0.0f)
			{
				// The target is recomputed every frame because characterPivot or kidIdx may have
				// changed.
				Vector3 destPos = TRN2Utils.GetCameraPosToFitObj(owner.cam, camera2D.WorldToViewportPoint(characterPivot.position), kidsPos[owner.kidIdx].position, 15.0f);
				// Moves a fraction deltaTime*5 of the remaining gap each frame. At 60 fps that is
				// about 8% per frame, leaving under 1% of the original gap after one second.
				owner.cam.transform.position += (destPos - owner.cam.transform.position) * Time.deltaTime * 5.0f;
			}
		}
		
		/// <summary>
		/// Championship and time attack write gameMode and nCars (8 and 1) before switching,
		/// because StateTrackSelect reads gameMode to build its pages. A touch from any other
		/// button leaves nextState null and does nothing.
		/// </summary>
		public void OnButtonTouch(BoundingBoxButton _button)
		{
			if ( _button == buttonChampionship)
			{
				nextState = owner.stateTrackSelect;
				Blackboard.Instance.raceConfig.gameMode = Blackboard.GameMode.Championship;
				Blackboard.Instance.raceConfig.nCars = 8;
			}
			else if ( _button == buttonTimeAttack )
			{
				nextState = owner.stateTrackSelect;
				Blackboard.Instance.raceConfig.gameMode = Blackboard.GameMode.TimeTrial;
				Blackboard.Instance.raceConfig.nCars = 1;
			}
			else if ( _button == buttonTeam )
			{
				nextState = owner.stateTeamConfig;
			}
			else if ( _button == buttonMultiplayer )
			{
				nextState = owner.stateAssynchMultiplayer;
			}
			else if ( _button == buttonOptions )
			{
				nextState = owner.stateOptions;
			}	
			
			// Unhooks all five buttons before the out-animation so that a second touch cannot
			// replace the chosen target mid-transition.
			if ( nextState != null)
			{
				buttonChampionship.onTouch -= OnButtonTouch;
				buttonTimeAttack.onTouch -= OnButtonTouch;
				buttonMultiplayer.onTouch -= OnButtonTouch;
				buttonTeam.onTouch -= OnButtonTouch;
				buttonOptions.onTouch -= OnButtonTouch;
				animOut.restart(true);
			}
		}
		
		public void OnAnimOutEnd()
		{
			// The node is hidden before ChangeState so the next state's Enter starts with this
			// menu already gone.
			mainMenu.SetActive(false);
			ChangeState(nextState);
		}
	};
	
	
	// ---------------------------------------------------------------------
	[System.Serializable]
	public class StateTrackSelect : FSM.State{
		/// <summary>
		/// SetPage always addresses slots 0 to 5, so at least six entries are expected here.
		/// </summary>
		public GameObject trackSelectNode;
		public BoundingBoxButton[] tracks;
		public BoundingBoxButton previousTrack;
		public BoundingBoxButton nextTrack;
		public BoundingBoxButton backButton;
		
		public BravoTextEx2D pageIndexTxt;
		
		private FSM.State nextState;
		/// <summary>
		/// Zero-based page number. In championship it selects a block of six stages; in time trial
		/// it is compared against each stage's scene value.
		/// </summary>
		private int trackPage;
		
		private GoTweenFlow animIn;
		private GoTweenFlow animOut;
		
		private Camera hudCamera;
		
		private MenuState owner;
		/// <summary>
		/// Captured in Init. Start runs this Init before stateMainMenu.Init moves the camera, so
		/// this holds the scene's starting camera position.
		/// </summary>
		private Vector3 camPos;
		public void Init(MenuState _owner)
		{
			owner = _owner;
			trackSelectNode.SetActive(false);
			
			camPos = owner.cam.transform.position;
			
			
			TRN2Utils.CreateHUDGuideAnims(trackSelectNode.GetComponent<HUDGuide>() ,out animIn, out animOut);
			animIn.setOnCompleteHandler((c) =>{ OnAnimInEnd();});
			animOut.setOnCompleteHandler((c) =>{ OnAnimOutEnd();});
		}
		
		/// <summary>
		/// Every visit begins on the first page; SetPage(0) also sets the arrow visibility and
		/// fills the slots.
		/// </summary>
		public override void Enter()
		{
			animIn.restart(true);
			nextState = null;
			trackSelectNode.SetActive(true);
			SetPage(0);
		}
		
		public void OnAnimInEnd()
		{
			foreach (BoundingBoxButton t in tracks)
			{
				t.onTouch += OnButtonTouch;
			}
			previousTrack.onTouch += OnButtonTouch;
			nextTrack.onTouch += OnButtonTouch;
			backButton.onTouch += OnButtonTouch;
		}
		
		public override void Execute()
		{
			// Eases back to camPos with the same per-frame fraction the main menu uses; it stops
			// once a target state is chosen.
			if ( nextState == null)
			owner.cam.transform.position += (camPos - owner.cam.transform.position) * Time.deltaTime * 5.0f ;
		}
		
		
		public void OnButtonTouch(BoundingBoxButton _button)
		{
			// SetPage hides the previous arrow on page 0 and the next arrow on the last page, so
			// the BravoMaths.Mod wrap is not reached through the visible arrows.
			if ( _button == previousTrack )
			{
				SetPage( BravoMaths.Mod(trackPage - 1, NumPages()));
			}
			else if ( _button == nextTrack )
			{
				SetPage( BravoMaths.Mod(trackPage + 1, NumPages()));
			}
			else if ( _button == backButton )
			{
				nextState = owner.stateMainMenu;
			}
			else
			{
				// Finds the slot index of the touched button. A track touch loads the circuit
				// directly and leaves nextState null, so the handlers stay hooked.
				int i = 0;
				for (;i<tracks.Length; ++i)
				{
					if ( tracks[i] == _button)
						break;
				}
				
				StageSelector stageSelector = tracks[i].GetComponent<StageSelector>();
				
				TRN2Utils.LoadCircuit(stageSelector.stageIdx);
			}
			
			// Only the back button reaches this, returning to the main menu through the
			// out-animation.
			if ( nextState != null)
			{
				foreach (BoundingBoxButton t in tracks)
				{
					t.onTouch -= OnButtonTouch;
				}
				previousTrack.onTouch -= OnButtonTouch;
				nextTrack.onTouch -= OnButtonTouch;
				backButton.onTouch -= OnButtonTouch;
				animOut.restart(true);
			}
		}
		
		public void OnAnimOutEnd()
		{
			trackSelectNode.SetActive(false);
			ChangeState(nextState);
		}
		
		/// <summary>
		/// Shows a 1-based label, so page 0 of 3 reads "1/3". The arrows are hidden at either end.
		/// </summary>
		public void SetPage(int _idx)
		{
			trackPage = _idx;
			pageIndexTxt.SetText(string.Empty + (_idx + 1) + "/" + NumPages() );
			previousTrack.gameObject.SetActive(_idx != 0 );
			nextTrack.gameObject.SetActive(_idx != NumPages() - 1 );
			
			if ( Blackboard.Instance.raceConfig.gameMode == Blackboard.GameMode.Championship )
			{
				// Slot i shows stage _idx*6+i. With 14 stages, page 2 covers stages 12 to 17:
				// slots 0 and 1 show stages 12 and 13, and slots 2 to 5 are hidden. Lock state
				// comes from the save.
				for ( int i = 0; i < 6; ++i )
				{
					StageSelector stageSeletor = tracks[i].GetComponent<StageSelector>();
					int stageIdx = _idx * 6 + i;
					if ( stageIdx >= Blackboard.Instance.stagesDef.stages.Count )
					{
						stageSeletor.gameObject.SetActive(false);
					}
					else
					{
						stageSeletor.gameObject.SetActive(true);
						stageSeletor.Set(Blackboard.Instance.stagesDef.stages[stageIdx],Blackboard.Instance.saveGame.Stage(stageIdx).state);
					}
					// stageIdx is written even for hidden slots, so it always matches that slot's
					// position on the page.
					stageSeletor.stageIdx = stageIdx;
				}
			}
			else if ( Blackboard.Instance.raceConfig.gameMode == Blackboard.GameMode.TimeTrial)
			{
				// In time trial a page is a scene. Every stage whose scene value equals trackPage
				// fills the next free slot, shown as Unlocked regardless of save progress.
				int trackIdx = 0;
				for ( int stageIdx = 0; stageIdx < Blackboard.Instance.stagesDef.stages.Count; ++stageIdx )
				{
					if ( (int)Blackboard.Instance.stagesDef.stages[stageIdx].scene == trackPage )
					{
						StageSelector stageSeletor = tracks[trackIdx].GetComponent<StageSelector>();
						stageSeletor.gameObject.SetActive(true);
						stageSeletor.Set(Blackboard.Instance.stagesDef.stages[stageIdx],Blackboard.StageState.Unlocked);
						stageSeletor.stageIdx = stageIdx;
						++trackIdx;
					}
				}
				// Hides the slots left over after the matching stages were placed.
				for ( ; trackIdx<6; ++trackIdx)
				{
					tracks[trackIdx].gameObject.SetActive(false);
				}
			}
		}
		
		/// <summary>
		/// Championship uses ceil(count/6), so 14 stages give 3 pages. Time trial uses one page per
		/// entry in Blackboard.trackPaths. Any other mode gives 0.
		/// </summary>
		private int NumPages()
		{
			if ( Blackboard.Instance.raceConfig.gameMode == Blackboard.GameMode.Championship)
				return Mathf.CeilToInt(Blackboard.Instance.stagesDef.stages.Count / 6.0f);
			else if ( Blackboard.Instance.raceConfig.gameMode == Blackboard.GameMode.TimeTrial)
				return Blackboard.trackPaths.Length;
			return 0;
		}
	};
	
	// ---------------------------------------------------------------------
	[System.Serializable]
	public class StateOptions : FSM.State{
		public PauseMenu pauseMenu;
		public BoundingBoxButton backButton;
		
		private FSM.State nextState;
		private MenuState owner;
		
		public void Init(MenuState _owner)
		{
			owner = _owner;
			pauseMenu.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// The back button is hooked at once rather than after an intro. onPauseAnimFinished is
		/// hooked here and removed in OnAnimOutEnd, so each visit adds exactly one subscription.
		/// </summary>
		public override void Enter()
		{
			pauseMenu.GetComponent<PauseMenu>().PlayPauseAnimIn();
			nextState = null;
			pauseMenu.gameObject.SetActive(true);
			backButton.onTouch += OnButtonTouch;
			pauseMenu.onPauseAnimFinished += OnAnimOutEnd;
		}
		
		public void OnButtonTouch(BoundingBoxButton _button)
		{
			if ( _button == backButton )
			{
				// Settings are saved before leaving the screen.
				Blackboard.Instance.Save();
				nextState = owner.stateMainMenu;
			}	
			
			if ( nextState != null)
			{
				backButton.onTouch -= OnButtonTouch;
				pauseMenu.GetComponent<PauseMenu>().PlayPauseAnimOut();
			}
		}
		
		public void OnAnimOutEnd()
		{
			// Unsubscribes first so a later pause animation elsewhere does not call back into this
			// state.
			pauseMenu.onPauseAnimFinished -= OnAnimOutEnd;
			pauseMenu.gameObject.SetActive(false);
			ChangeState(nextState);
		}
	};
	
	
	// ---------------------------------------------------------------------
	[System.Serializable]
	public class StateTeamConfig : FSM.State{
		private const float animGap 			= 0.05f;
		private const float animLength		= 0.15f;
		
		public GameObject teamSeletionNode;
		
		public Transform characterPivot;
		
		
		public BoundingBoxButton buttonNext;
		public BoundingBoxButton buttonPrev;
		public BoundingBoxButton buttonOk;
		
		public Transform[] kidsPos;
		public Transform[] rows;
		
		public Transform speakingGlobe;
		public BravoTextEx2D speakingGlobeText;
		public string[] textDesc;
		
		public string[] teamSprites;
		public exSprite teamSprite;
		
		
		private GoTweenFlow showCarsAnim;
		private GoTweenFlow hideCarsAnim;
		
		private FSM.State nextState;
		
		private Transform[,] cars;
		
		private float waitCameratime;
		private MenuState owner;
		private GoTweenFlow animIn;
		private GoTweenFlow animOut;
		
		private Camera hudCamera;
		
		public void Init(MenuState _owner)
		{
			owner = _owner;
			// Builds a 3x4 grid from each row's children named "pos0" to "pos3", starting at zero
			// scale; rows therefore needs at least three entries with those children.
			cars = new Transform[3, 4];
			
			for ( int i = 0; i < 3; ++i)
				for ( int j = 0; j < 4; ++j )
				{
					cars[i, j] = rows[i].FindChild("pos" + j);
					cars[i, j].localScale = Vector3.zero;
				}
			
			teamSeletionNode.SetActive(false);
			// This camera projects characterPivot into viewport space in Execute.
			hudCamera = teamSeletionNode.GetComponent<Camera>();
			
			TRN2Utils.CreateHUDGuideAnims(teamSeletionNode.GetComponent<HUDGuide>(), out animIn, out animOut);
			animIn.setOnCompleteHandler((c) =>{ OnAnimInEnd();});
			animOut.setOnCompleteHandler((c) =>{ OnAnimOutEnd();});
			
			
			// From here on, characterPivot refers to the assigned transform's parent, so Execute
			// frames the parent's position.
			characterPivot = characterPivot.parent;
		}
		
		public override void Enter()
		{
			animIn.restart(true);
			teamSeletionNode.SetActive(true);
			
			nextState = null;
			waitCameratime = 0.5f;
			// The globe starts collapsed so that SetUpTeam's chain grows it in with the current
			// kid's text.
			speakingGlobe.localScale = Vector3.zero;
			SetUpTeam();
		}
		
		public void OnAnimInEnd()
		{
			buttonNext.onTouch += OnButtonTouch;
			buttonPrev.onTouch += OnButtonTouch;
			buttonOk.onTouch += OnButtonTouch;
		}
		
		/// <summary>
		/// Same delayed easing as the main menu, but with 10.0f passed to GetCameraPosToFitObj
		/// instead of 15.0f.
		/// </summary>
		public override void Execute()
		{
			waitCameratime -= Time.deltaTime;
			if ( nextState == null && waitCameratime < 0.0f)
			{
				Vector3 destPos = TRN2Utils.GetCameraPosToFitObj(owner.cam, hudCamera.WorldToViewportPoint(characterPivot.position), kidsPos[owner.kidIdx].position, 10.0f);
				owner.cam.transform.position += (destPos - owner.cam.transform.position) * Time.deltaTime * 5.0f;
			}
		}
		
		public void OnButtonTouch(BoundingBoxButton _button)
		{
			if ( _button == buttonNext )
			{
				// Cycles through kidsPos; with four kids, index 3 goes to Mod(4, 4) = 0. Because
				// kidIdx lives on the owner, the main menu also frames the new kid.
				owner.kidIdx = BravoMaths.Mod(owner.kidIdx + 1, kidsPos.Length);
				SetUpTeam();
			}
			else if ( _button == buttonPrev )
			{
				owner.kidIdx = BravoMaths.Mod(owner.kidIdx - 1 , kidsPos.Length);
				SetUpTeam();
			}
			else if ( _button == buttonOk )
			{
				// The index is cast directly to Blackboard.Team and saved. Ok is the only button
				// here that leaves the screen.
				Blackboard.Instance.saveGame.team = (Blackboard.Team)owner.kidIdx;
				Blackboard.Instance.Save();
				nextState = owner.stateMainMenu;
			}
			
			if ( nextState != null)
			{
				buttonNext.onTouch -= OnButtonTouch;
				buttonPrev.onTouch -= OnButtonTouch;
				buttonOk.onTouch -= OnButtonTouch;
				animOut.restart(true);
			}
		}
		
		public void OnAnimOutEnd()
		{
			teamSeletionNode.SetActive(false);
			ChangeState(nextState);
		}
		
		/// <summary>
		/// teamSprites, textDesc and kidsPos are all indexed by kidIdx, so they need matching
		/// lengths.
		/// </summary>
		private void SetUpTeam()
		{
			teamSprite.SetSprite(teamSprite.atlas, teamSprite.atlas.GetIndexByName(teamSprites[owner.kidIdx]), false);
			
			GoTweenChain t = new GoTweenChain();
			
			// Shrinks the globe over 0.3 seconds and swaps the text key only once it is hidden,
			// then grows it back over another 0.3 seconds, so the text change is never seen
			// mid-size.
			t.append(new GoTween(speakingGlobe, 0.3f, new GoTweenConfig().scale(0.0f, false).setEaseType(GoEaseType.QuintOut).onComplete(delegate(AbstractGoTween c) {
	            speakingGlobeText.SetKey(textDesc[owner.kidIdx]);
	        })));
        	
			t.append(new GoTween(speakingGlobe, 0.3f, new GoTweenConfig().scale(1.0f, false).setEaseType(GoEaseType.QuintOut)));
			t.play();
		}
	};
	
	// ---------------------------------------------------------------------
	[System.Serializable]
	public class StateAssynchMultiplayer : FSM.State{
		public GameObject assynchMultiplayerNode;
		public BoundingBoxButton backButton;
		public BoundingBoxButton newRandomMatchButton;
		public BoundingBoxButton newFriendsMatchButton;
		
		public GameObject multiplayerItemPrefab;
		public ScrollList scrollList;
		
		private FSM.State nextState;
		private GoTweenFlow animIn;
		private GoTweenFlow animOut;
		
		private MenuState owner;
		
		private Vector3 camPos;
		
		public void Init(MenuState _owner)
		{
			owner = _owner;
			
			assynchMultiplayerNode.SetActive(false);
			
			TRN2Utils.CreateHUDGuideAnims(assynchMultiplayerNode.GetComponent<HUDGuide>(), out animIn, out animOut);
			animIn.setOnCompleteHandler((c) =>{ OnAnimInEnd();});
			animOut.setOnCompleteHandler((c) =>{ OnAnimOutEnd();});
			
			// As in track select, this captures the camera before stateMainMenu.Init moves it.
			camPos = owner.cam.transform.position;
		}
		
		/// <summary>
		/// Dismissing the popup acts like touching back, so any request failure returns the player
		/// to the main menu.
		/// </summary>
		void OnRequestFailed(string _msg)
		{
			TRN2Utils.ShowInfoPopUp(_msg, () => {OnButtonTouch(backButton);});
		}
		
		public override void Enter()
		{
			animIn.restart(true);
			nextState = null;
			assynchMultiplayerNode.SetActive(true);
			
			// Owner events are hooked on every Enter and unhooked in ChangeToState, which every
			// exit goes through.
			owner.onMatchesRefreshed += OnMatchesRefreshed;
			owner.onMatchesRefreshFailed += OnRequestFailed;
			
			// Four cases. With no saved user id, a user is created and the list starts empty
			// without a fetch. With an id but no loaded user, the user is fetched and then matches
			// are refreshed. With no cached matches, they are refreshed. Otherwise the cached list
			// is shown.
			if (Blackboard.Instance.saveGame.parseUser == null)
			{
				LoadingPopUp cachedLoading = TRN2Utils.ShowLoadingPopUp("LOGGING_IN");
				
				ParseCalls.CreateUser(null, (user) => {
					// The new id is saved before subscribing to its channel, so a failed
					// subscription still leaves the user recorded.
					Blackboard.Instance.saveGame.parseUser = user.objectId;
					Blackboard.Instance.Save();
					Blackboard.Instance.assynchMatchInfo.user = user;
					
					cachedLoading.SetText("Subscribing to push notifications");
					ParseCalls.SubscribeToChannel("User_" + user.objectId,() => {
						cachedLoading.Dismiss(() => {
							owner.matches = new List<Match>();
							UpdateMatchesScrollList();
						});
					}, (int s, int c, string _msg) => {
						cachedLoading.Dismiss(() => { OnRequestFailed(_msg); });
					});
				}, (int s, int c, string _msg) => {
					cachedLoading.Dismiss(() => { OnRequestFailed(_msg); });
				});
			}
			else if (Blackboard.Instance.assynchMatchInfo.user == null)
			{
				LoadingPopUp cachedLoading = TRN2Utils.ShowLoadingPopUp("LOGGING_IN");
				ParseCalls.GetUser(Blackboard.Instance.saveGame.parseUser, (user) => {
					Blackboard.Instance.assynchMatchInfo.user = user;
					cachedLoading.Dismiss(() => { owner.RefreshMatches(); });
				}, (int s, int c, string _msg) => {
					// On code 101 the saved id is cleared, so the next Enter takes the create-user
					// branch.
					if (c == 101)
					{
						//clear the id for this game
						Blackboard.Instance.saveGame.parseUser = null;
					}
					cachedLoading.Dismiss(() => { OnRequestFailed(_msg); } );
				});
			}
			else if (owner.matches == null)
			{
				owner.RefreshMatches();
			}
			else //matches is set
			{
				OnMatchesRefreshed();
			}
		}
		
		public void OnMatchesRefreshed()
		{
			UpdateMatchesScrollList();
		}
		
		/// <summary>
		/// Rebuilds the list from owner.matches. Old item handlers are removed first so that
		/// rebuilding does not leave stale subscriptions.
		/// </summary>
		void UpdateMatchesScrollList()
		{
			UnsubscribeFromMenuItems();
			scrollList.Clear();
			List<Transform> items = new List<Transform>();
			List<Transform> itemsWithOpenMatch = new List<Transform>();
			foreach (Match m in owner.matches)
			{
                MultiplayerMenu item = (Instantiate(multiplayerItemPrefab) as GameObject).GetComponent<MultiplayerMenu>();
                item.Set(m);
                // Matches awaiting a turn are collected separately and added after all the others,
                // so they appear at the end of the list.
                if (m.RaceState == Match.MatchState.AwaitingTurn) {
                    itemsWithOpenMatch.Add(item.transform);
                } else {
                    items.Add(item.transform);
                }
                // Item play buttons are hooked straight away, not after the intro. A touch reaches
                // the final branch of OnButtonTouch, which reads the match from the button's
                // parent.
                item.playButton.onTouch += OnButtonTouch;
			}
			foreach (Transform t in items)
			{
				scrollList.AddItem(t);
			}
			foreach (Transform t in itemsWithOpenMatch)
			{
				scrollList.AddItem(t);
			}
		}
		
		void UnsubscribeFromMenuItems()
		{
			// Finds items through the components under scrollList, so only items currently
			// parented there are unhooked.
			MultiplayerMenu[] children = scrollList.GetComponentsInChildren<MultiplayerMenu>();
			foreach (MultiplayerMenu child in children)
			{
				child.playButton.onTouch -= OnButtonTouch;
			}
		}
		
		public void OnAnimInEnd()
		{
			backButton.onTouch += OnButtonTouch;
			newRandomMatchButton.onTouch += OnButtonTouch;
			newFriendsMatchButton.onTouch += OnButtonTouch;
		}
		
		public override void Execute()
		{
			if ( nextState == null)
				owner.cam.transform.position += (camPos - owner.cam.transform.position) * Time.deltaTime * 5.0f;
		}
		
		/// <summary>
		/// Switches identity only after the channel subscription succeeds. It then clears
		/// owner.matches so the next visit refetches for the new user, saves the id and sets the
		/// live user. On failure nothing is changed.
		/// </summary>
		void SetParseUser(User _user, OnParseUserSet _onParseUserSet, HTTPRequest.OnRequestFailed _onRequestFailed)
		{
			//Subscribe the new
			ParseCalls.SubscribeToChannel("User_" + _user.objectId, () => { 
				owner.matches = null;
				Blackboard.Instance.saveGame.parseUser = _user.objectId;
				Blackboard.Instance.Save();
				Blackboard.Instance.assynchMatchInfo.user = _user;
				_onParseUserSet();
			}, _onRequestFailed);
		}
		
		
		delegate void OnParseUserSet();
		
		
		public void OnButtonTouch(BoundingBoxButton _button)
		{
			if ( _button == backButton )
			{
				nextState = owner.stateMainMenu;
			}
			else if ( _button == newRandomMatchButton )
			{
				// Search and creation errors show a popup with an empty callback, so the player
				// stays on this screen, unlike OnRequestFailed.
				LoadingPopUp cachedLoading = TRN2Utils.ShowLoadingPopUp("SEARCHING_OPPONENT");
				ParseCalls.GetRandomOpponent(Blackboard.Instance.assynchMatchInfo.user, owner.matches, (_user)=> {
					cachedLoading.SetText("CREATING_MATCH");
					ParseCalls.CreateMatch(_user, (Match m) => {
						Blackboard.Instance.assynchMatchInfo.match = m;
						Blackboard.Instance.raceConfig.gameMode = Blackboard.GameMode.VsAsynch;
	                    cachedLoading.Dismiss(() => { TRN2Utils.LoadNextAssynchMultiplayerScene();});
					}, (int s, int c, string _msg) =>{
						cachedLoading.Dismiss(() => { TRN2Utils.ShowInfoPopUp(_msg,()=>{}); });
					});
				}, (int s, int c, string _msg) => {
					cachedLoading.Dismiss(() => { TRN2Utils.ShowInfoPopUp(_msg,()=>{}); });
				});
			}
			else if ( _button == newFriendsMatchButton )
			{
				LoadingPopUp cachedLoading = TRN2Utils.ShowLoadingPopUp("FACEBOOK_LOGGING_IN");
				BravoFacebookManager.Login((loggedInUser) => {
					// Three cases for the current user's linked id. If it is empty, an existing
					// user with the logged-in id is adopted, or else the id is attached to the
					// current user. If it matches, the state switches at once. If it differs, an
					// existing user is adopted, or else a new user is created and adopted.
					if (string.IsNullOrEmpty(Blackboard.Instance.assynchMatchInfo.user.facebookId))
					{
						ParseCalls.GetUserWithFacebookId(loggedInUser.id, (facebookUser) => {
							if (facebookUser != null)
							{
								SetParseUser(facebookUser, () => {
									cachedLoading.Dismiss(() => { ChangeToState(owner.stateFacebookMultiplayer); });
								}, (int s, int c, string _msg) => {
									cachedLoading.Dismiss(() => { OnRequestFailed(_msg); });
								});
							}
							else
							{
								ParseCalls.SetUserFacebookId(Blackboard.Instance.assynchMatchInfo.user, loggedInUser.id, (userUpdated) => {
									cachedLoading.Dismiss(() => { ChangeToState(owner.stateFacebookMultiplayer); });
								}, (int s, int c, string _msg) => {
									cachedLoading.Dismiss(() => { OnRequestFailed(_msg); });
								});
							}
						}, (int s, int c, string _msg) => {
							cachedLoading.Dismiss(() => { OnRequestFailed(_msg); });
						});
					}
					else if (Blackboard.Instance.assynchMatchInfo.user.facebookId == loggedInUser.id)
					{
						cachedLoading.Dismiss(() => { ChangeToState(owner.stateFacebookMultiplayer); });
					}
					else
					{
						ParseCalls.GetUserWithFacebookId(loggedInUser.id, (facebookUser) => {
							if (facebookUser != null)
							{
								SetParseUser(facebookUser, () => {
									cachedLoading.Dismiss(() => { ChangeToState(owner.stateFacebookMultiplayer); });
								}, (int s, int c, string _msg) => {
									cachedLoading.Dismiss(() => { OnRequestFailed(_msg); });
								});
							}
							else
							{
								User newFacebookUser = new User(null, loggedInUser.id);
								ParseCalls.CreateUser(newFacebookUser.Encode(), (newUser) => {
									SetParseUser(newUser, () => {
										cachedLoading.Dismiss(() => { ChangeToState(owner.stateFacebookMultiplayer); });
									}, (int s, int c, string _msg) => {
										cachedLoading.Dismiss(() => { OnRequestFailed(_msg); });
									});
								}, (int s, int c, string _msg) => {
									cachedLoading.Dismiss(() => { OnRequestFailed(_msg); });
								});
							}
						}, (int s, int c, string _msg) => {
							cachedLoading.Dismiss(() => { OnRequestFailed(_msg); });
						});
					}
				}, (string _error) => {
					cachedLoading.Dismiss(() => { TRN2Utils.ShowInfoPopUp(_error,()=>{}); });
				});
			}
			else if ( _button != null )
			{
				// Play buttons must be direct children of a MultiplayerMenu item, because the
				// match is read from the parent transform.
				Match match = _button.transform.parent.GetComponent<MultiplayerMenu>().match;
				Blackboard.Instance.assynchMatchInfo.match = match;
				Blackboard.Instance.raceConfig.gameMode = Blackboard.GameMode.VsAsynch;
				TRN2Utils.LoadNextAssynchMultiplayerScene();
			}
			
			if ( nextState != null)
			{
				ChangeToState(nextState);
			}
		}
		
		/// <summary>
		/// Single exit path used by both touches and async callbacks. It stores the target, unhooks
		/// the events, fixed buttons and item buttons, empties the list and plays the
		/// out-animation.
		/// </summary>
		void ChangeToState(FSM.State _newState)
		{
			nextState = _newState;
			
			owner.onMatchesRefreshed -= OnMatchesRefreshed;
			owner.onMatchesRefreshFailed -= OnRequestFailed;
			
			backButton.onTouch -= OnButtonTouch;
			newRandomMatchButton.onTouch -= OnButtonTouch;
			newFriendsMatchButton.onTouch -= OnButtonTouch;
			
			UnsubscribeFromMenuItems();
			scrollList.Clear();
			
			animOut.restart(true);
		}
		
		
		public void OnAnimOutEnd()
		{
			assynchMultiplayerNode.SetActive(false);
			ChangeState(nextState);
			// The list is cleared again after ChangeState has already run the next state's Enter.
			scrollList.Clear();
		}
	}
	
	[System.Serializable]
	public class StateFacebookMultiplayer : FSM.State{
		public GameObject assynchMultiplayerNode;
		public BoundingBoxButton backButton;
		
		public GameObject multiplayerItemPrefab;
		public ScrollList scrollList;
		
		private FSM.State nextState;
		private GoTweenFlow animIn;
		private GoTweenFlow animOut;
		
		private MenuState owner;
		
		public void Init(MenuState _owner)
		{
			owner = _owner;
			
			assynchMultiplayerNode.SetActive(false);
			
			TRN2Utils.CreateHUDGuideAnims(assynchMultiplayerNode.GetComponent<HUDGuide>(), out animIn, out animOut);
			animIn.setOnCompleteHandler((c) =>{ OnAnimInEnd();});
			animOut.setOnCompleteHandler((c) =>{ OnAnimOutEnd();});
			
		}
		
		void OnRequestFailed(string _msg)
		{
			TRN2Utils.ShowInfoPopUp(_msg, () => {ChangeToState(owner.stateMainMenu);});
		}
		
		public override void Enter()
		{
			animIn.restart(true);
			nextState = null;
			assynchMultiplayerNode.SetActive(true);
			
			owner.onMatchesRefreshed += OnMatchesRefreshed;
			owner.onMatchesRefreshFailed += OnRequestFailed;
			
			// Reuses the owner's cached matches if present; otherwise the result arrives through
			// onMatchesRefreshed.
			if ( owner.matches != null )
			{
				RefreshFriendsList();
			}
			else
			{
				owner.RefreshMatches();
			}
		}
		
		public void OnMatchesRefreshed()
		{
			RefreshFriendsList();
		}
		
		/// <summary>
		/// Linear scan returning the first match in which either player's facebookId equals the
		/// friend's id, or null if there is none.
		/// </summary>
		Match GetMatchWithOpponent(IFacebook.FriendData _friend)
		{
			foreach (Match m in owner.matches)
			{
                if (m.player0.user.facebookId == _friend.id || m.player1.user.facebookId == _friend.id) {
                    return m;
                }
			}
			return null;
		}
		
		public void RefreshFriendsList() {
            
		}
		
		void UnsubscribeFromMenuItems()
		{
			MultiplayerMenu[] children = scrollList.GetComponentsInChildren<MultiplayerMenu>();
			foreach (MultiplayerMenu child in children)
			{
				child.playButton.onTouch -= OnButtonTouch;
			}
		}
		
		public void OnAnimInEnd()
		{
			backButton.onTouch += OnButtonTouch;
		}
		
		/// <summary>
		/// Any button other than back must belong to a list item. An item with a match loads that
		/// match; a friend without the game installed gets an invite. Installed friends without a
		/// match do nothing.
		/// </summary>
		public void OnButtonTouch(BoundingBoxButton _button)
		{
			if ( _button == backButton )
			{
				nextState = owner.stateAssynchMultiplayer;
			}
			else
			{
				MultiplayerMenu multiplayerMenuItem = _button.transform.parent.GetComponent<MultiplayerMenu>();
				if ( multiplayerMenuItem.match != null )
				{
					Blackboard.Instance.assynchMatchInfo.match = multiplayerMenuItem.match;
					Blackboard.Instance.raceConfig.gameMode = Blackboard.GameMode.VsAsynch;
					TRN2Utils.LoadNextAssynchMultiplayerScene();					
				}
				else if ( ! multiplayerMenuItem.facebookData.installed)
				{
					//invite the friend to install the game
					Blackboard.Instance.assynchMatchInfo.user.GetUserName((userName) => {
						// The user name is fetched asynchronously, and every "%" in the localized
						// text is replaced with it before the dialog arguments are built.
						string message = LocalizationManager.getInstance().GetText("FACEBOOK_INVITE_FRIEND");
						message = message.Replace("%",userName);
						Dictionary<string, string> args = new Dictionary<string, string>();
						args.Add("link", "http://ads.example/v2/trn2/TRN2Redirection.html");
						args.Add("name", "Touch Racing 2");
						args.Add("picture", "http://ads.example/v2/trn2/TRN2Icon.png");
						args.Add("caption", message);
						args.Add("to", multiplayerMenuItem.facebookData.id);
						
						BravoFacebookManager.ShowDialog("stream.publish", args);
					});
					
				}
			}
			
			if ( nextState != null)
			{
				ChangeToState(nextState);
			}
		}
		
		/// <summary>
		/// Unlike the multiplayer list, the scroll list is not cleared here; OnAnimOutEnd clears it
		/// after the switch.
		/// </summary>
		void ChangeToState(FSM.State _nextState)
		{
			nextState = _nextState;
			
			owner.onMatchesRefreshed -= OnMatchesRefreshed;
			owner.onMatchesRefreshFailed -= OnRequestFailed;
			
			backButton.onTouch -= OnButtonTouch;
			
			UnsubscribeFromMenuItems();
			
			animOut.restart(true);
		}
		
		
		public void OnAnimOutEnd()
		{
			assynchMultiplayerNode.SetActive(false);
			ChangeState(nextState);
			scrollList.Clear();
		}
	}
	
	public StateMainMenu stateMainMenu;
	public StateTeamConfig stateTeamConfig;
	public StateTrackSelect stateTrackSelect;
	public StateOptions stateOptions;
	public StateAssynchMultiplayer stateAssynchMultiplayer;
	public StateFacebookMultiplayer stateFacebookMultiplayer;
	
	public AudioClip music;
	
	/// <summary>
	/// Static, so it persists across scene reloads in the same run; the push-launch check therefore
	/// happens only on the first Start.
	/// </summary>
	private static bool firstTime = true;
	
	/// <summary>
	/// Private, but the nested state classes read and write it directly. It holds the team index
	/// loaded from the save.
	/// </summary>
	private int kidIdx;
	
	/// <summary>
	/// Set before this scene loads to open the multiplayer list instead of the main menu; Start
	/// resets it after use.
	/// </summary>
	public static bool jumpToMultiplayer;
	public event OnMatchesRefreshed onMatchesRefreshed;
	public event OnMatchesRefreshedFailed onMatchesRefreshFailed;
	
	public List<Match> Matches{
		get {
			return matches;
		} 
		set {
			matches = value;
		}
	}

	List<Match> matches;
	
	/// <summary>
	/// Guards RefreshMatches so that calls made while a request is in flight are ignored. It is
	/// cleared only inside the popup dismissal callbacks.
	/// </summary>
	bool refresingMatches = false;
	public delegate void OnMatchesRefreshed();
	public delegate void OnMatchesRefreshedFailed(string _error);
	
	private void Start()
	{
		// The save must load before the team index is read and before any state's Init uses
		// kidIdx.
		Blackboard.Instance.Load();
		
		kidIdx = (int)Blackboard.Instance.saveGame.team;
		//Ensure that the music is playing
		MusicManager.Instance.Play(music);

		fsm = gameObject.AddComponent<FSM>();
		// stateMainMenu.Init runs last because it moves the camera. States that capture camPos in
		// their Init therefore record the scene's original position.
		stateTeamConfig.Init(this);
		stateTrackSelect.Init(this);
		stateOptions.Init(this);
		stateAssynchMultiplayer.Init(this);
		stateFacebookMultiplayer.Init(this);
		stateMainMenu.Init(this);
		
		//the user clicked a notification so we need to jump to the matches scene
		if ( firstTime )
		{
			// OR-ed so that a request made elsewhere is kept even when the app was not launched
			// from a push.
			jumpToMultiplayer = jumpToMultiplayer || ParseCalls.AppLaunchedFromPush();
			firstTime = false;
		}

		if (jumpToMultiplayer)
		{
            fsm.ChangeState(stateAssynchMultiplayer);
			jumpToMultiplayer = false;
		}
		else {
			fsm.ChangeState(stateMainMenu);
        }
	}
	
	/// <summary>
	/// Results go out through events instead of a callback, so whichever state is active and
	/// subscribed receives them. matches is assigned before the event fires, so handlers read the
	/// new list.
	/// </summary>
	public void RefreshMatches()
	{
		if (refresingMatches == false)
		{
			refresingMatches = true;
			LoadingPopUp cachedLoading = TRN2Utils.ShowLoadingPopUp("REFRESHING_MATCHES");
			ParseCalls.GetUserMatches(Blackboard.Instance.saveGame.parseUser, (List<Match> _matches)=>{
				cachedLoading.Dismiss(()=>{
					matches = _matches;
					if ( onMatchesRefreshed != null )
						onMatchesRefreshed();
					refresingMatches = false;
				});

			},(int s, int c, string _msg)=>{
				cachedLoading.Dismiss( () => {
					if ( onMatchesRefreshFailed != null )
						onMatchesRefreshFailed(_msg);
					refresingMatches = false;
				});
			});
		}
	}


}
