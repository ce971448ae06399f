/*
 * Four main-menu screens run as states of the owner's state machine: the main hub, options,
 * screenshot sharing and the gacha machine. Each Enter adds event handlers and hides or shows UI,
 * and the matching Exit removes or restores them, so every entry must be paired with an exit. The
 * hub picks the next state from the name of the clicked option or the clicked car pivot. Options
 * waits for its pause animation to finish before it changes state. Screenshot sharing logs in to
 * Facebook when it is entered and returns to backState if login fails.
 */
using UnityEngine;
using System;
using FyberPlugin;

#region main states

[Serializable]
public class StateMainMenu : MainMenuState
{
    /// <summary>
    /// Its click event is handled only between Enter and Exit.
    /// </summary>
    public MenuCameraController menuCameraController;
    /// <summary>
    /// Element i is the marker for the scenario whose ScenarioType value is i, so the array order
    /// must match the enum order.
    /// </summary>
    public CarMarker[] notificationMarkers;

    public override void Enter()
    {
        base.Enter();

        owner.menuCamera.Set(owner.centerPivot, 2.3f, new Vector2(130, 0), Vector2.one * 0.5f);
        owner.backButton.gameObject.SetActive(false);

        // These handlers are removed again in Exit; if Exit were skipped, the next Enter would add
        // a second copy and RefreshMarkers would run twice for each event.
        menuCameraController.onTransformClicked += OnTransformClicked;
        owner.GetComponent<NewPartsChecker>().newPartsAvailable += RefreshMarkers;
        TRN2Utils.DoOnNextFrame(owner, delegate { RefreshMarkers(); });
    }

    public override void Exit()
    {
        base.Exit();

        menuCameraController.onTransformClicked -= OnTransformClicked;
        owner.GetComponent<NewPartsChecker>().newPartsAvailable -= RefreshMarkers;
        owner.backButton.gameObject.SetActive(true);
    }

    public void RefreshMarkers()
    {
        // For each scenario, a part count of 0 hides its marker, and a count of 3 shows the marker
        // with the text "3".
        for (int i = 0; i < notificationMarkers.Length; i++)
        {
            int nParts = owner.barTop.workshopButton.GetNParts((Blackboard.ScenarioType)i);
            notificationMarkers[i].gameObject.SetActive(nParts > 0);
            notificationMarkers[i].text.SetText(string.Empty + nParts);
        }
    }

    public override void OnOptionClicked(int _idx, Transform _option)
    {
        // Options are matched by exact GameObject name, and a name with no match does nothing.
        // Workshop calls the owner's fsm directly, while the other options use the base
        // ChangeState.
        if (_option.name == "Workshop")
        {
            owner.fsm.ChangeState(owner.stateWorkshop);
        }
        else if (_option.name == "Career")
        {
            ChangeState(owner.stateCareer);
        }
        else if (_option.name == "Multiplayer")
        {
            ChangeState(owner.stateAssynchMultiplayer);
        }
        else if (_option.name == "Options")
        {
            ChangeState(owner.stateOptions);
        }
        else if (_option.name == "Gacha")
        {
            ChangeState(owner.stateGacha);
        }
    }

    public override void Execute()
    {
        // The quit dialog only opens when no TRN2PopUp exists, so pressing Escape again while a
        // popup is showing does not stack another dialog. Cancel does nothing and OK quits.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            TRN2PopUp popUp = FindObjectOfType<TRN2PopUp>();

            if (popUp == null)
            {
                CharacterPopUp.ShowCharacterPopUpOKCancel(
                    CharacterPopUp.Character.Mechanic,
                    "MESSAGE_QUIT_GAME", "OPTION_CANCEL", "MNU_BTN_OK",
                            delegate
                            {
                                // DO NOTHING;
                            },
                            delegate
                            {
                                Application.Quit();
                            });
            }
        }
    }

    /// <summary>
    /// Back does nothing on this screen, where Enter also hides the back button.
    /// </summary>
    public override void OnBackClicked(BoundingBoxButton _button)
    {

    }

    public void OnTransformClicked(Transform _t)
    {
        // If no pivot matches, the loop ends with idx at 3 and nothing is selected. Clicking
        // carPivots[1] gives idx 1 and selects carParts[1]. Both arrays need at least three
        // entries.
        int idx = 0;
        for (idx = 0; idx < 3; idx++)
        {
            if (_t == owner.carPivots[idx].transform)
                break;
        }

        if (idx < 3)
        {
            owner.selectedCar = owner.carParts[idx];
            ChangeState(owner.stateWorkshop);
        }
    }
}

[Serializable]
public class StateOptions : MainMenuState
{
    /// <summary>
    /// Holds the destination until the pause animation finishes, and is cleared on every Enter.
    /// </summary>
    FSM.State nextState = null;

    public BoundingBoxButton resetButton;

    public override void Init(MenuState2 _owner)
    {
        base.Init(_owner);
        // This handler is added in Init rather than Enter, so it is added once and stays attached
        // across every entry.
        node.GetComponent<PauseMenu>().onPauseAnimFinished += OnAnimOutEnd;
        // The reset button is shown, and its handler added, only in debug builds.
        resetButton.gameObject.SetActive(Debug.isDebugBuild);

        if (Debug.isDebugBuild)
        {
            resetButton.onTouch += OnResetClicked;
        }
    }

    public override void Enter()
    {
        base.Enter();
        node.GetComponent<PauseMenu>().PlayPauseAnimIn();
        nextState = null;
    }

    public override void OnOptionClicked(int _idx, Transform _option)
    {

    }

    public override void OnBackClicked(BoundingBoxButton _button)
    {
        // Saves first; the actual state change happens later, in OnAnimOutEnd, after the out
        // animation ends.
        Blackboard.Instance.Save();
        nextState = owner.stateMainMenu;
        node.GetComponent<PauseMenu>().PlayPauseAnimOut();
    }

    public void OnAnimOutEnd()
    {
        ChangeState(nextState);
    }

    public void OnResetClicked(BoundingBoxButton _resetButton)
    {
        // Deletes the save file, destroys the Blackboard object and loads the splash scene, so the
        // game starts again with no save.
        MusicManager.Instance.Stop();
        System.IO.File.Delete(DataStore.persistentDataPath + "/savegame.json");

        Destroy(Blackboard.Instance.gameObject); // HACK
        SceneLoader.LoadScene("splash");
    }
}

[Serializable]
public class StateShareScreenshot : MainMenuState
{
    public BoundingBoxButton backButton;
    public BoundingBoxButton spannerButton;
    public BoundingBoxButton shareButton;

    /// <summary>
    /// Must be set before this state is entered; Exit clears it, so each entry needs it set again.
    /// </summary>
    public FSM.State backState;

    public override void Enter()
    {
        base.Enter();

        owner.barBottom.Hide();
        owner.barTop.Hide();

        backButton.onTouch += OnBackClicked;
        shareButton.onTouch += OnShareButtonClicked;

        // Logging in succeeds quietly, only closing the loading popup. On failure the error is
        // shown, and closing it returns to backState.
        LoadingPopUp loadingPopUp = TRN2Utils.ShowLoadingPopUp("FACEBOOK_LOGGING_IN");

        BravoFacebookManager.Login(
                delegate(IFacebook.FriendData friendData)
                {
                    TRN2Analytics.LogFacebookLoginEvent();

                    loadingPopUp.Dismiss(delegate
                    {
                        // DO NOTHING.
                    });
                },
                delegate(string _msg)
                {
                    loadingPopUp.Dismiss(
                            delegate
                            {
                                TRN2Utils.ShowInfoPopUp(_msg,
                                        delegate
                                        {
                                            ChangeState(backState);
                                        });
                            });
                }
            );
    }

    public override void Exit()
    {
        base.Exit();

        owner.barBottom.Show();
        owner.barTop.Show();

        backButton.onTouch -= OnBackClicked;
        shareButton.onTouch -= OnShareButtonClicked;

        backState = null;
    }

    public override void OnOptionClicked(int _idx, Transform _option)
    {

    }

    public override void Execute()
    {
        // Escape acts like Back, but only when no popup is open.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            TRN2PopUp popUp = FindObjectOfType<TRN2PopUp>();
            if (popUp == null)
            {
                OnBackClicked(backButton);
            }
        }
    }

    public override void OnBackClicked(BoundingBoxButton _button)
    {
        ChangeState(backState);
    }

    public void OnShareButtonClicked(BoundingBoxButton _button)
    {
        // The node is turned off and publishing waits one frame, so the node is gone for a full
        // frame before PublishScreenshot runs. The success path and the error path both turn the
        // node back on after their info popup closes.
        node.gameObject.SetActive(false);

        TRN2Utils.DoOnNextFrame(owner, delegate
        {
            LoadingPopUp loadingPopUp = TRN2Utils.ShowLoadingPopUp("SCREENSHOT_PUBLISHING");

            BravoFacebookManager.PublishScreenshot(
                    LocalizationManager.getInstance().GetText("SCREENSHOT_MESSAGE") + " http://game.example/download",
                    delegate
                    {
                        loadingPopUp.Dismiss(
                                delegate
                                {
                                    // Reads owner.selectedCar, so a car must already be selected
                                    // when sharing succeeds.
                                    TRN2Analytics.LogPictureShareEvent(VehicleSpecs.CategoryToStr(owner.selectedCar.category));
                                    TRN2Utils.ShowInfoPopUp("SCREENSHOT_PUBLISHED",
                                            delegate
                                            {
                                                node.gameObject.SetActive(true);
                                            });
                                });
                    },
                    delegate(string _error)
                    {
                        loadingPopUp.Dismiss(
                                delegate
                                {
                                    TRN2Utils.ShowInfoPopUp(_error,
                                            delegate
                                            {
                                                node.gameObject.SetActive(true);
                                            });
                                });
                    }
                );
        }
        );
    }
}

[Serializable]
public class StateGacha : MainMenuState
{
    public GachaMachineController gachaMachine;
    public BravoText priceTxt;

    /// <summary>
    /// Divides the configured music volume while this state is active; for example, 0.9 / 1.5 =
    /// 0.6.
    /// </summary>
    public float turnDownVolumeFactor = 1.5f;

    public override void Init(MenuState2 _owner)
    {
        base.Init(_owner);
        ResetPrice();
    }

    public void ResetPrice()
    {
        // While free rounds remain the price shown is 0, otherwise it is the configured machine
        // price. It is set here in Init.
        int price;
        if (Blackboard.Instance.saveGame.gachaFreeRounds > 0)
        {
            price = 0;
        }
        else
        {
            price = Blackboard.Instance.gameParams.gachaMachinePrice;
        }

        priceTxt.SetText(price);
    }

    public override void Enter()
    {
        base.Enter();

        // The machine's fsm can still be null; when it exists, the machine is reset to idle on
        // each entry.
        if (gachaMachine.fsm != null)
        {
            gachaMachine.fsm.ChangeState(gachaMachine.stateIdle);
        }

        MusicManager.Instance.SetVolume(Blackboard.Instance.saveGame.gameConfig.musicVolume / turnDownVolumeFactor);
    }

    public override void Exit()
    {
        base.Exit();
        // Restores the configured volume exactly instead of multiplying the reduced value back up.
        MusicManager.Instance.SetVolume(Blackboard.Instance.saveGame.gameConfig.musicVolume);
    }

    public override void OnOptionClicked(int _idx, Transform _option)
    {
        if (_option.name == "GetPrizeButton")
        {
            gachaMachine.InsertCoins();
        }
    }

    public override void OnBackClicked(BoundingBoxButton _button)
    {
        // Back is ignored while the machine is locked.
        if (gachaMachine.IsLocked())
        {
            return;
        }

        ChangeState(owner.stateMainMenu);
    }
}

#endregion
