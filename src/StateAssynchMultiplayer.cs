/*
 * Menu state that lists the player's asynchronous multiplayer matches and starts new ones. Enter
 * first makes sure a Parse user is linked to the Facebook login: it reuses the stored id, finds a
 * user by Facebook id, or creates one, and then re-enters this state so the match list gets
 * refreshed. Each match becomes a scroll-list item, and its play and delete buttons route back
 * into OnOptionClicked and OnDeleteMatchClicked. Leaving always goes through ChangeToState, which
 * drops every subscription and plays the out animation; OnAnimOutEnd then performs the real switch
 * to the state stored in nextState.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable()]
public class StateAssynchMultiplayer : MainMenuState
{
	/// <summary>
	/// Instantiated once per match, and must carry a MultiplayerMenu component, because
	/// GetComponent on it is used without a null check.
	/// </summary>
	public GameObject multiplayerItemPrefab = null;
	public ScrollList scrollList = null;
	
	public BoundingBoxButton	facebookButton = null;
	public BoundingBoxButton	randomOpponentButton = null;
	
	/// <summary>
	/// Target state held while the out animation plays; OnAnimOutEnd passes it to ChangeState.
	/// </summary>
	FSM.State nextState = null;

	GoTweenFlow animIn = null;
	GoTweenFlow animOut = null;
	
	public override void Init( MenuState2 _owner )
	{
		base.Init( _owner );
		// Init must run before Enter, which restarts animIn; the out animation's completion is
		// what actually changes state.
		TRN2Utils.CreateHUDGuideAnims( node.GetComponent< HUDGuide >(), out animIn, out animOut );
		animIn.setOnCompleteHandler( c => OnAnimInEnd() );
		animOut.setOnCompleteHandler( c => OnAnimOutEnd() );
	}

	delegate void OnParseUserSet();

	private void OnRequestFailed( string _msg, LoadingPopUp _loadingPopUp )
	{
		// Closes the loading popup first and shows the message only once it is dismissed.
		_loadingPopUp.Dismiss( ()=> OnRequestFailed( _msg ) );
	}
	private void OnRequestFailed( string _msg )
	{
		// Confirming the message runs the back handler, so any failed request returns the player
		// to the career state.
		TRN2Utils.ShowInfoPopUp( _msg, delegate(){ OnBackClicked( owner.backButton ); } );
	}

	public override void Enter()
	{
		base.Enter();

		owner.menuCamera.Set( owner.centerPivot, 4f, new Vector2( 175f, 0f), new Vector2( .25f, .5f ) );

		// Hidden here and shown again in Exit.
		owner.barBottom.Hide();
		animIn.restart();

		// Cleared so a target left over from an earlier visit cannot be applied.
		nextState = null;
		// These subscriptions are removed only in ChangeToState, not in Exit.
		owner.onMatchesRefreshed += OnMatchesRefreshed;
		owner.onMatchesRefreshFailed += OnRequestFailed;

		facebookButton.onTouch += OnButtonClicked;
		randomOpponentButton.onTouch += OnButtonClicked;

		if( Blackboard.Instance.assynchMatchInfo.user == null )
		{
			LoadingPopUp loadingPopUp = TRN2Utils.ShowLoadingPopUp("FACEBOOK_LOGGING_IN");

			BravoFacebookManager.Login( delegate( IFacebook.FriendData loggedInUser )
			{
				TRN2Analytics.LogFacebookLoginEvent();

				if( Blackboard.Instance.saveGame.parseUser != null )
				{
					// Parse knows the user already
					// check he's still the same fb user
					ParseCalls.GetUser( Blackboard.Instance.saveGame.parseUser, 
						delegate(User user ) { 
							if( user.facebookId == loggedInUser.id )
							{
								Blackboard.Instance.assynchMatchInfo.user = user;
								loadingPopUp.Dismiss(()=>{ owner.RefreshMatches(); } );
							}
							else 
							{
								Blackboard.Instance.saveGame.parseUser = null;
								Blackboard.Instance.Save();
								// Re-entering this state runs Enter again with no stored Parse id,
								// so the Facebook id lookup branch is taken next.
								loadingPopUp.Dismiss(()=>{ ChangeToState( owner.stateAssynchMultiplayer ); } );
							}
						},
						( int s, int c, string _msg ) => { 
							if( c == 101 )
							{
								// this happens if the parse id is wrong. Basically, some bug made the user login with another user
								Blackboard.Instance.saveGame.parseUser = null;
							}
							OnRequestFailed( _msg, loadingPopUp );
						} 
					);
				}
				else 
				{
					// parse has no registered user yet
					ParseCalls.GetUserWithFacebookId(
						loggedInUser.id,
						delegate( User facebookUser ){ 
							if( facebookUser != null )
							{
								// we have a parse user that has same facebook id, set it
								SetParseUser( 
									facebookUser, 
									()=>{ loadingPopUp.Dismiss(()=>{ ChangeToState( owner.stateAssynchMultiplayer ); });},
									( int s, int c, string _msg ) => OnRequestFailed( _msg, loadingPopUp ) );
							}
							else
							{
								// We have no facebook association, so create a new user
								User u = new User( null, loggedInUser.id );
								
								ParseCalls.CreateUser(
									u.Encode(),
									delegate( User newUser ) {
										SetParseUser(
											newUser,
											()=>{ loadingPopUp.Dismiss(()=>{ ChangeToState( owner.stateAssynchMultiplayer );} ); },
											( int _s, int _c, string _msg ) => OnRequestFailed( _msg, loadingPopUp ) );
									},
									( int _s, int _c, string _msg ) => OnRequestFailed( _msg, loadingPopUp ) );
							}
						},
						( int s, int c, string _msg ) => OnRequestFailed( _msg, loadingPopUp ) );
				}
			},
			( string _msg ) => OnRequestFailed( _msg, loadingPopUp ) );
		}
		else if( owner.Matches == null )
		{
			// somehow, we left the matches page yet there are no matches??
			owner.RefreshMatches();
		}
		else 
		{
			OnMatchesRefreshed();
		}
	}

	public override void Exit()
	{
		base.Exit();
		owner.barBottom.Show();
	}
	
	// Method called via event from Parse when the matches list is refreshed
	public void OnMatchesRefreshed()
	{
		UpdateMatchesScrollList();
	}
	
	private void UpdateMatchesScrollList()
	{
		// Handlers on the old items are removed before the list is cleared, so discarded buttons
		// no longer call into this state.
		UnsubscribeFromMenuItems();
		scrollList.Clear();
		
		List< Transform > yourTurnItems = new List< Transform >();
		List< Transform > waitingItems = new List< Transform >();
		
		foreach( Match m in owner.Matches )
		{
			MultiplayerMenu mm = ( GameObject.Instantiate( multiplayerItemPrefab ) as GameObject ).GetComponent< MultiplayerMenu >();
			mm.Set( m );
			
			// Only AwaitingTurn matches count as waiting; every other state is shown in the first
			// group.
			if( m.RaceState == Match.MatchState.AwaitingTurn )
			{
				waitingItems.Add( mm.transform );
			}
			else 
			{
				yourTurnItems.Add( mm.transform );
			}
			
			mm.playButton.onTouch += OnScrollListButtonTouch;
			mm.deleteMatchButton.onTouch += OnDeleteMatchClicked;
		}

		// Matches needing the player's action are added first, then the waiting ones; each group
		// keeps the order of owner.Matches.
		foreach( Transform t in yourTurnItems )
		{
			scrollList.AddItem( t );
		}
		
		foreach( Transform t in waitingItems )
		{
			scrollList.AddItem( t );
		}
	}
	
	private void UnsubscribeFromMenuItems()
	{
		MultiplayerMenu[] multiplayerMenus = scrollList.GetComponentsInChildren< MultiplayerMenu >();
		
		foreach( MultiplayerMenu m in multiplayerMenus )
		{
			m.playButton.onTouch -= OnScrollListButtonTouch;
			m.deleteMatchButton.onTouch -= OnDeleteMatchClicked;
		}
	}

	public void OnAnimInEnd()
	{
	}
	
	public override void OnBackClicked( BoundingBoxButton _button )
	{
		// Routing is by GameObject name, so the back button object must be named "Back" to reach
		// the career state.
		OnOptionClicked(0, owner.backButton.transform );
	}
	
	public void OnButtonClicked( BoundingBoxButton _button )
	{
		OnOptionClicked( 0, _button.transform );
	}
	
	public void OnScrollListButtonTouch( BoundingBoxButton _button )
	{
		OnOptionClicked( 0, _button.transform );
	}
	
	public void OnDeleteMatchClicked( BoundingBoxButton _button )
	{
		// The delete button sits three levels below the item's MultiplayerMenu, so changing the
		// prefab hierarchy breaks this lookup.
		Match m = _button.transform.parent.parent.parent.GetComponent< MultiplayerMenu >().match;
		owner.DeleteMatch( m );
	}
	
	public void CreateRaceAgainstRandomOpponent()
	{
		LoadingPopUp loadingPopUp = TRN2Utils.ShowLoadingPopUp( "SEARCHING_OPPONENT" );

		// search user not in the races you already have
		ParseCalls.GetRandomOpponent( 
			Blackboard.Instance.assynchMatchInfo.user, 
			owner.Matches, 
			delegate( User _user ) { 
				loadingPopUp.SetText( "CREATING_MATCH" );
				ParseCalls.CreateMatch( 
					_user, 
					delegate( Match m ){ 
						Blackboard.Instance.assynchMatchInfo.match = m;
						Blackboard.Instance.raceConfig.gameMode = Blackboard.GameMode.VsAsynch;
						loadingPopUp.Dismiss(()=> TRN2Utils.LoadNextAssynchMultiplayerScene() );
					},
					delegate( int s, int c, string _msg ) { loadingPopUp.Dismiss(()=> TRN2Utils.ShowInfoPopUp( _msg, ()=>{} ) ); } );
			},
			delegate( int s, int c, string _msg ) { loadingPopUp.Dismiss(()=> TRN2Utils.ShowInfoPopUp( _msg, ()=>{} ) ); }
		);
	}
	
	public void CreateRaceAgainstRandomMatch()
	{
		LoadingPopUp loadingPopUp = TRN2Utils.ShowLoadingPopUp( "SEARCHING_OPPONENT" );
		
		// search user not in the races you already have
		ParseCalls.GetRandomMatch( 
			Blackboard.Instance.assynchMatchInfo.user, 
			owner.Matches, 
			delegate( Match _match ) { 
				loadingPopUp.SetText( "CREATING_MATCH" );
				if( _match != null )
				{
					Blackboard.Instance.assynchMatchInfo.match = _match;
					Blackboard.Instance.raceConfig.gameMode = Blackboard.GameMode.VsAsynch;
					loadingPopUp.Dismiss(()=> TRN2Utils.LoadNextAssynchMultiplayerScene() );
				}
				else 
				{
					// no matches, player will have to wait for an opponent. 
					// Create party
					Match m = new Match();
					// With no open match to join, a match is built locally: turn 0, the player in
					// slot 0, an empty User in slot 1 and empty race data. No server call is made
					// before the scene loads.
					m.turn = 0;
					m.player0 = new Match.PlayerData( Blackboard.Instance.assynchMatchInfo.user, 0 );
					m.player1 = new Match.PlayerData( new User(), 0 );
					m.solvedRace = new Match.RaceData( string.Empty, 0, null, null );
					m.onGoingRace = new Match.RaceData( string.Empty, 0, null, null );
					
					Blackboard.Instance.assynchMatchInfo.match = m;
					Blackboard.Instance.raceConfig.gameMode = Blackboard.GameMode.VsAsynch;
					TRN2Utils.LoadNextAssynchMultiplayerScene();
				}
			},
			delegate( int s, int c, string _msg ) { loadingPopUp.Dismiss(()=> TRN2Utils.ShowInfoPopUp( _msg, ()=>{} ) ); }
		 );
	}
	

	public override void OnOptionClicked( int _idx, Transform _option )
	{
		// Options are told apart by GameObject name; any other name is treated as a match item's
		// play button.
		if( _option.name == "Back" )
		{
			nextState = owner.stateCareer;
		}
		else if( _option.name == "RandomOpponent" )
		{
			// With no fuel units left, the fuel popup is shown and no opponent search is started.
			if (Blackboard.Instance.multiplayerGasMeter.GetNumUnits() <= 0)
			{
				CharacterPopUp.ShowFuelPopUp(Blackboard.Instance.multiplayerGasMeter, (() =>{}), 0);
			}
			else
			{			
				// The gameParams flag decides whether an existing open match is joined or a new
				// match is created against a random user.
				if( Blackboard.Instance.gameParams.useNewMatchMakingMode )
				{
					// keep quered user as is. Just query user without game for user with a game ---> find match
					CreateRaceAgainstRandomMatch();
				}
				else 
				{
					CreateRaceAgainstRandomOpponent();
				}
			}
		}
		else if( _option.name == "FacebookFriend" )
		{
			ChangeToState( owner.stateFacebookMultiplayer );
		}
		else if ( _option != null ) // user selected a match
		{
			// The play button's direct parent holds the MultiplayerMenu with the match it shows.
			Match m = _option.transform.parent.GetComponent< MultiplayerMenu >().match;
			Blackboard.Instance.assynchMatchInfo.match = m;
			Blackboard.Instance.raceConfig.gameMode = Blackboard.GameMode.VsAsynch;

			if( m.RaceState == Match.MatchState.RaceAgainstOpponent || m.RaceState == Match.MatchState.WatchingResults )
			{
				Blackboard.RaceConfig.CPUSettings playerSpecs = new Blackboard.RaceConfig.CPUSettings();
				Blackboard.RaceConfig.CPUSettings opponentSpecs = new Blackboard.RaceConfig.CPUSettings();
				Blackboard.ScenarioType category = Blackboard.ScenarioType.F1;

				MatchInfoPopUp.ShowMatchInfoPopUp( m, 
					delegate() { 
						// The delegate runs after ShowMatchInfoPopUp has written the out values.
						// For example, opponent 1.0+0.8+0.6=2.4 against player 2.2 gives 0.2,
						// which is below .3, so the race loads at once. A larger gap asks the
						// mechanic popup whether to upgrade first.
						if( opponentSpecs.speed + opponentSpecs.accel + opponentSpecs.stiffness - ( playerSpecs.speed + playerSpecs.accel + playerSpecs.stiffness ) < .3f )
						{
							TRN2Utils.LoadNextAssynchMultiplayerScene();
						}
						else 
						{
							CharacterPopUp.ShowCharacterPopUp3Buttons(
						    CharacterPopUp.Character.Mechanic, "MESSAGE_HARD_RACE", "OPTION_IMPROVE", "OPTION_RACE", "OPTION_CANCEL", 
						    delegate(){
									string pieceName;
									int pieceIdx;
									TRN2Utils.GetBestNextPiece( category, out pieceName, out pieceIdx );
									// An index of -1 means no next piece was found, so the player
									// goes to the career state instead of the shop.
									if( pieceIdx != -1 )
									{
										owner.GoToShop( category, pieceName, pieceIdx );
									}
									else 
									{
										ChangeToState( owner.stateCareer );
									}
						 	}, 
						    delegate(){ TRN2Utils.LoadNextAssynchMultiplayerScene(); }, 
						    delegate(){},
						    0
						  );
						}
					},
					delegate(){} 
					,out category
					, out playerSpecs
					, out opponentSpecs
				);
			}
			else 
			{
				TRN2Utils.LoadNextAssynchMultiplayerScene();
			}
		}
		
		// The Back branch only records its target; handing it to ChangeToState makes it leave
		// through the same unsubscribe and animation path.
		if( nextState != null )
		{
			ChangeToState( nextState );
		}
	}
	
	void SetParseUser( User _user, OnParseUserSet _onParseUserSet, HTTPRequest.OnRequestFailed _onRequestFailed )
	{
		Debug.Log( "Registering to channel " + _user.objectId );
		// this registers this user id in parse server so he/she can be notified when the other opponent sends a resolution
		ParseCalls.SubscribeToChannel( string.Concat( "User_", _user.objectId ),
			delegate() {
				// Setting Matches to null forces the next Enter to refresh matches for the new
				// user.
				owner.Matches = null; 
				Blackboard.Instance.saveGame.parseUser = _user.objectId;
				Blackboard.Instance.Save();
				Blackboard.Instance.assynchMatchInfo.user = _user;
				_onParseUserSet();
			},
			_onRequestFailed
		);
	}
	
	private void ChangeToState( FSM.State _state )
	{
		// Only stores the target; the switch waits until animOut ends and OnAnimOutEnd runs.
		nextState = _state;
		owner.onMatchesRefreshed -= OnMatchesRefreshed;
		owner.onMatchesRefreshFailed -= OnRequestFailed;
		facebookButton.onTouch -= OnButtonClicked;
		randomOpponentButton.onTouch -= OnButtonClicked;
		UnsubscribeFromMenuItems();
		scrollList.Clear();
		animOut.restart();
	}
	
	public void OnAnimOutEnd()
	{
		ChangeState( nextState );
		// The list is cleared again after the switch so no match items stay behind.
		scrollList.Clear();
	}
}
