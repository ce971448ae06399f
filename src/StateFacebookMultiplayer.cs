/*
 * Shows the asynchronous multiplayer screen as a scrolling list built from the player's Facebook
 * friends and the owner's matches. Enter listens for the owner's match-refresh events and either
 * uses the cached matches or asks for a refresh; then RefreshFriendsList fetches the friends and
 * starts a coroutine that adds one list item per frame. Clicking an item loads an existing match,
 * creates a new match with a found or newly created opponent user, or opens a Facebook invite.
 * Leaving goes through ChangeToState, which unsubscribes and plays the out animation; then
 * OnAnimOutEnd stops the build coroutine, changes state and clears the list.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

[Serializable]
public class StateFacebookMultiplayer : MainMenuState
{
    public GameObject multiplayerItemPrefab;
    public GameObject multiplayerAddItemPrefab;
    public ScrollList scrollList;

    FSM.State nextState = null;
    /// <summary>
    /// Both animations are created once in Init, and their completion handlers are attached there.
    /// </summary>
    GoTweenFlow animIn, animOut;

    public override void Init(MenuState2 _owner)
    {
        base.Init(_owner);
        TRN2Utils.CreateHUDGuideAnims(node.GetComponent<HUDGuide>(), out animIn, out animOut);
        animIn.setOnCompleteHandler((AbstractGoTween c) => { OnAnimInEnd(); });
        animOut.setOnCompleteHandler((AbstractGoTween c) => { OnAnimOutEnd(); });
    }

    /// <summary>
    /// Every failed request ends here: the message is shown, and closing it leaves for the career
    /// state through ChangeToState.
    /// </summary>
    void OnRequestFailed(string _msg)
    {
        TRN2Utils.ShowInfoPopUp(_msg,
            () =>
            {
                ChangeToState(owner.stateCareer);
            }
           );
    }

    public override void Enter()
    {
        base.Enter();

        animIn.restart(true);

        nextState = null;

        // These handlers are removed in ChangeToState, not in Exit, so an exit path that should
        // stop listening must go through ChangeToState.
        owner.onMatchesRefreshed += OnMatchesRefreshed;
        owner.onMatchesRefreshFailed += OnRequestFailed;

        // A null Matches means no matches have been fetched yet. RefreshMatches is requested, and
        // OnMatchesRefreshed builds the list when the result arrives.
        if (owner.Matches != null)
        {
            RefreshFriendsList();
        }
        else
        {
            owner.RefreshMatches();
        }

        owner.barBottom.Hide();
    }

    public override void Exit()
    {
        base.Exit();
        owner.barBottom.Show();
    }

    public void OnMatchesRefreshed()
    {
        RefreshFriendsList();
    }

    Match GetMatchWithOpponent(IFacebook.FriendData _friend)
    {
        // A linear search that returns the first match where the friend is either player, or null
        // if there is none.
        foreach (Match match in owner.Matches)
        {
            if (match.player0.user.facebookId == _friend.id || match.player1.user.facebookId == _friend.id)
                return match;
        }

        return null;
    }

    public void RefreshFriendsList()
    {
        // The loading popup is closed before the list is built or the failure is handled.
        LoadingPopUp loadingPopUp = TRN2Utils.ShowLoadingPopUp("REFRESHING_FRIENDS");

        BravoFacebookManager.RetrieveFriends(
            delegate(List<IFacebook.FriendData> _friends)
            {
                loadingPopUp.Dismiss(
                    () =>
                    {
                        // The coroutine runs on scrollList so that OnAnimOutEnd can cancel it with
                        // StopAllCoroutines.
                        scrollList.StartCoroutine(CreateScrollList(_friends));
                    });
            },
            delegate(string _msg)
            {
                loadingPopUp.Dismiss(
                    () =>
                    {
                        OnRequestFailed(_msg);
                    });
            });
    }

    IEnumerator CreateScrollList(List<IFacebook.FriendData> _friends)
    {
        // UnsubscribeFromMenuItems finds the items through scrollList's children, so it must run
        // before Clear removes them.
        UnsubscribeFromMenuItems();
        scrollList.Clear();

        List<IFacebook.FriendData> challenge = new List<IFacebook.FriendData>();
        List<IFacebook.FriendData> invite = new List<IFacebook.FriendData>();
        List<Match> playing = new List<Match>();
        List<Match> awaiting = new List<Match>();

        // A friend with a match goes to awaiting if the match is AwaitingTurn, and to playing
        // otherwise. A friend without a match goes to challenge if the game is installed, and to
        // invite if not. For example, an installed friend with no match is added to challenge.
        foreach (IFacebook.FriendData friend in _friends)
        {
            Match m = GetMatchWithOpponent(friend);

            if (m != null)
            {
                if (m.RaceState == Match.MatchState.AwaitingTurn)
                {
                    awaiting.Add(m);
                }
                else
                {
                    playing.Add(m);
                }
            }
            else
            {
                if (friend.installed)
                {
                    challenge.Add(friend);
                }
                else
                {
                    invite.Add(friend);
                }
            }
        }

        // The list order is challenge, invite, playing, awaiting, with the add item last. Each
        // item waits for the end of the frame, so a long friend list is built over several frames.
        foreach (IFacebook.FriendData f in challenge)
        {
            GameObject go = Instantiate(multiplayerItemPrefab) as GameObject;
            MultiplayerMenu item = go.GetComponent<MultiplayerMenu>();
            item.Set(f);
            item.playButton.onTouch += OnScrollListButtonTouch;
            item.deleteMatchButton.onTouch += OnDeleteMatchClicked;
            scrollList.AddItem(item.transform);

            yield return new WaitForEndOfFrame();
        }

        foreach (IFacebook.FriendData f in invite)
        {
            GameObject go = Instantiate(multiplayerItemPrefab) as GameObject;
            MultiplayerMenu item = go.GetComponent<MultiplayerMenu>();
            item.Set(f);
            item.playButton.onTouch += OnScrollListButtonTouch;
            item.deleteMatchButton.onTouch += OnDeleteMatchClicked;
            scrollList.AddItem(item.transform);

            yield return new WaitForEndOfFrame();
        }

        foreach (Match m in playing)
        {
            GameObject go = Instantiate(multiplayerItemPrefab) as GameObject;
            MultiplayerMenu item = go.GetComponent<MultiplayerMenu>();
            item.Set(m);
            item.playButton.onTouch += OnScrollListButtonTouch;
            item.deleteMatchButton.onTouch += OnDeleteMatchClicked;
            scrollList.AddItem(item.transform);

            yield return new WaitForEndOfFrame();
        }

        foreach (Match m in awaiting)
        {
            GameObject go = Instantiate(multiplayerItemPrefab) as GameObject;
            MultiplayerMenu item = go.GetComponent<MultiplayerMenu>();
            item.Set(m);
            item.playButton.onTouch += OnScrollListButtonTouch;
            item.deleteMatchButton.onTouch += OnDeleteMatchClicked;
            scrollList.AddItem(item.transform);
            yield return new WaitForEndOfFrame();
        }

        // The add item is placed last with no frame wait after it.
        GameObject addObject = Instantiate(multiplayerAddItemPrefab) as GameObject;
        addObject.GetComponentInChildren<BoundingBoxButton>().onTouch += OnInviteClicked;
        scrollList.AddItem(addObject.transform);
    }

    void UnsubscribeFromMenuItems()
    {
        // Only items that carry a MultiplayerMenu component are unsubscribed here.
        MultiplayerMenu[] items = scrollList.GetComponentsInChildren<MultiplayerMenu>();
        foreach (MultiplayerMenu item in items)
        {
            item.playButton.onTouch -= OnScrollListButtonTouch;
            item.deleteMatchButton.onTouch -= OnDeleteMatchClicked;
        }
    }

    public void OnAnimInEnd()
    {
    }

    public override void OnBackClicked(BoundingBoxButton _button)
    {
        // Sends owner.backButton's transform through OnOptionClicked, which only matches it if
        // that object is named "Back".
        OnOptionClicked(0, owner.backButton.transform);
    }

    public void OnScrollListButtonTouch(BoundingBoxButton _button)
    {
        // The button's parent must carry a MultiplayerMenu, because OnOptionClicked reads the item
        // from there.
        OnOptionClicked(0, _button.transform);
    }

    public void OnInviteClicked(BoundingBoxButton _button)
    {
        // This request has no "to" entry, so it names no recipient. Each "%" in the localized text
        // is replaced with the player's user name.
        Blackboard.Instance.assynchMatchInfo.user.GetUserName(delegate(string userName)
                {
                    string message = LocalizationManager.getInstance().GetText("FACEBOOK_INVITE_FRIEND");
                    message = message.Replace("%", userName);

                    Dictionary<string, string> data = new Dictionary<string, string>() {
                        { "message", message },
                        { "title", "Touch Racing 2" }
                    };

                    BravoFacebookManager.ShowDialog("apprequests", data);
                });
    }

    void RetrieveParseUser(string _facebookId, Action<User> _onSuccess, Action<string> _onFail)
    {
        // Looks up the user by Facebook id. If none is found, a new User with a null first
        // argument and this id is created, so both success paths end with a User. Failures pass on
        // only the message and drop the status and error codes.
        ParseCalls.GetUserWithFacebookId(_facebookId,
                delegate(User _user)
                {
                    if (_user != null)
                    {
                        _onSuccess(_user);
                    }
                    else
                    {
                        User u = new User(null, _facebookId);
                        ParseCalls.CreateUser(
                                u.Encode(),
                                (User _newUser) =>
                                {
                                    _onSuccess(_newUser);
                                },
                                (int _s, int _c, string _msg) =>
                                {
                                    _onFail(_msg);
                                });
                    }
                },
                (int _s, int _c, string _msg) =>
                {
                    _onFail(_msg);
                });
    }

    public void OnDeleteMatchClicked(BoundingBoxButton _button)
    {
        // The MultiplayerMenu is expected exactly three parents above the delete button, so
        // changing the item prefab's hierarchy breaks this lookup.
        Match match = _button.transform.parent.parent.parent.GetComponent<MultiplayerMenu>().match;
        owner.DeleteMatch(match);
    }

    public override void OnOptionClicked(int _idx, Transform _option)
    {
        // Only Back sets nextState. The other branches load a scene or open a dialog and leave
        // nextState as Enter left it.
        if (_option.name == "Back")
        {
            nextState = owner.stateAssynchMultiplayer;
        }
        else
        {
            MultiplayerMenu multiplayerMenuItem = _option.transform.parent.GetComponent<MultiplayerMenu>();

            if (multiplayerMenuItem.match != null)
            {
                // An existing match becomes the current asynchronous match, and its scene loads at
                // once.
                Blackboard.Instance.assynchMatchInfo.match = multiplayerMenuItem.match;
                Blackboard.Instance.raceConfig.gameMode = Blackboard.GameMode.VsAsynch;
                TRN2Utils.LoadNextAssynchMultiplayerScene();
            }
            else
            {
                if (multiplayerMenuItem.facebookData.installed)
                {
                    // For an installed friend without a match, the opponent user is found or
                    // created, then a match is created and its scene loaded. A failure at either
                    // step goes to OnRequestFailed.
                    LoadingPopUp loadingPopUp = TRN2Utils.ShowLoadingPopUp("CREATING_MATCH");
                    RetrieveParseUser(multiplayerMenuItem.facebookData.id,
                        delegate(User _user)
                        {
                            ParseCalls.CreateMatch(_user,
                                delegate(Match match)
                                {
                                    // The popup is dismissed without waiting for its callback
                                    // before the scene load starts.
                                    loadingPopUp.Dismiss(delegate { });

                                    Blackboard.Instance.assynchMatchInfo.match = match;
                                    Blackboard.Instance.raceConfig.gameMode = Blackboard.GameMode.VsAsynch;

                                    TRN2Utils.LoadNextAssynchMultiplayerScene();
                                },
                                delegate(int statusCode, int errorCode, string _msg)
                                {
                                    loadingPopUp.Dismiss(delegate
                                    {
                                        OnRequestFailed(_msg);
                                    });
                                }
                            );
                        },
                        delegate(string _error)
                        {
                            loadingPopUp.Dismiss(delegate
                                {
                                    OnRequestFailed(_error);
                                });
                        }
                    );
                }
                else
                {
                    // For a friend without the game, the request dialog is aimed at that friend
                    // through the "to" entry.
                    Blackboard.Instance.assynchMatchInfo.user.GetUserName(delegate(string userName)
                    {
                        string message = LocalizationManager.getInstance().GetText("FACEBOOK_INVITE_FRIEND");
                        message = message.Replace("%", userName);

                        Dictionary<string, string> data = new Dictionary<string, string>() {
                        { "message", message },
                        { "to", multiplayerMenuItem.facebookData.id },
                        { "title", "Touch Racing 2" }
                        };

                        BravoFacebookManager.ShowDialog("apprequests", data);
                    });
                }
            }
        }

        if (nextState != null)
        {
            ChangeToState(nextState);
        }
    }

    /// <summary>
    /// Stores the destination, drops the refresh and item handlers, then plays the out animation;
    /// the state only changes when the animation finishes.
    /// </summary>
    void ChangeToState(FSM.State _nextState)
    {
        nextState = _nextState;
        owner.onMatchesRefreshed -= OnMatchesRefreshed;
        owner.onMatchesRefreshFailed -= OnRequestFailed;
        UnsubscribeFromMenuItems();
        animOut.restart(true);
    }

    public void OnAnimOutEnd()
    {
        // Stops the build coroutine first, so no item is added after the state changes and the
        // list is cleared.
        scrollList.StopAllCoroutines();
        ChangeState(nextState);
        scrollList.Clear();
    }

}
