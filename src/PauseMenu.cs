/*
 * Pause menu that displays and edits the settings in Blackboard.Instance.saveGame.gameConfig.
 * Awake loads the saved values into the toggles and sliders, builds the in and out tween flows,
 * and subscribes the change handlers. Each handler writes its choice straight into gameConfig, and
 * the volume and language handlers also apply it at once. Of these handlers, only logout calls
 * Blackboard.Instance.Save(). PlayPauseAnimIn activates the menu and plays the in flow. When the
 * out flow finishes, the object is deactivated and onPauseAnimFinished is raised.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour
{
	public BoundingBoxButton resumeButton;
	public BoundingBoxButton exitButton;
	public BoundingBoxButton retryButton;
	public ToggleBoundingboxButton toggleControlButton;
	public ToggleBoundingboxButton toggleWheelPosition;
	public ToggleBoundingboxButton toggleWheelSize;
	
	public ToggleBoundingboxButton toggleLanguageButton;

    public BoundingBoxButton facebookLogout;
	public BoundingBoxButton googleSignIn;
	
	public Slider musicVolumeSlider;
	public BravoText musicVolumeSliderTxt;
	
	public Slider fxVolumeSlider;
	public BravoText fxVolumeSliderTxt;
	
	public exSpriteBorder musicFill;
	public exSpriteBorder fxFill;
	
	
	public delegate void OnPauseAnimOutFinished();
	
	private GoTweenFlow animIn;
	private GoTweenFlow animOut;
	
	/// <summary>
	/// Backing delegate for onPauseAnimFinished, invoked from animOut's completion handler.
	/// </summary>
	private event OnPauseAnimOutFinished pauseAnimOutFinished;
	/// <summary>
	/// Add and remove lock on the menu instance, so subscriptions from several threads do not
	/// overwrite each other.
	/// </summary>
	public event OnPauseAnimOutFinished onPauseAnimFinished 
	{ 
		add 
		{ 
			lock (this) 
			{  
				this.pauseAnimOutFinished += value; 
			} 
		} 
		remove 
		{ 
			lock (this) 
			{  
				this.pauseAnimOutFinished -= value; 
			} 
		} 
	}

	public void Awake()
	{
		// The sprites at indices 2 and 3 are hidden, but only index 3 is removed from the list, so
		// the list keeps its first three entries.
		toggleControlButton.items[2].SetActive(false);
		toggleControlButton.items[3].SetActive(false);
		toggleControlButton.items.RemoveRange(3, 1);
		
		
		BravoMaths.SetCameraRenderRecursive(transform, gameObject.GetComponent<Camera>());
		
		// The toggle index order is English 0, Spanish 1, French 2, German 3, Italian 4. Any other
		// saved language falls through to English.
		switch(Blackboard.Instance.saveGame.gameConfig.language)
		{
			case SystemLanguage.Spanish: toggleLanguageButton.Set(1); break;
			case SystemLanguage.French: toggleLanguageButton.Set(2); break;
			case SystemLanguage.German: toggleLanguageButton.Set(3); break;
			case SystemLanguage.Italian: toggleLanguageButton.Set(4); break;
			default:
			case SystemLanguage.English: toggleLanguageButton.Set(0); break;
		}
		// Enum values are cast directly to toggle indices, so each enum's order must match the
		// toggle's item order.
		toggleControlButton.Set((int)Blackboard.Instance.saveGame.gameConfig.controlType);
		toggleWheelSize.Set((int)Blackboard.Instance.saveGame.gameConfig.wheelSize);
		toggleWheelPosition.Set((int)Blackboard.Instance.saveGame.gameConfig.wheelPosition);
		
		TRN2Utils.CreateHUDGuideAnims(gameObject.GetComponent<HUDGuide>(), out animIn, out animOut);
		
		// Both flows advance regardless of Time.timeScale.
		animIn.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate);
		animOut.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate);
		// The menu is deactivated first, and subscribers are notified afterwards.
		animOut.setOnCompleteHandler((AbstractGoTween _tween)   => { 
																		gameObject.SetActive(false);
																		if(pauseAnimOutFinished != null)
																			pauseAnimOutFinished();
																	});
		
		
		
		musicVolumeSlider.onSliderMoved += OnMusicSliderMoved;
		fxVolumeSlider.onSliderMoved += OnFxSliderMoved;
		
		
		toggleLanguageButton.onTouch += OnLanguageChanged;

		
		toggleControlButton.onTouch += OncontrolTypeChanged;
		toggleWheelSize.onTouch += OnWheelSizeChanged;
		toggleWheelPosition.onTouch += OnWheelPositionChanged;
		
		facebookLogout.onTouch += OnLogoutClicked;
		googleSignIn.onTouch += OnGoogleSignInClicked;

		musicVolumeSlider.Set(Blackboard.Instance.saveGame.gameConfig.musicVolume, 0);
		// The percentage is truncated: a volume of 0.756 becomes (int)75.6 = 75, shown as "75%".
		musicVolumeSliderTxt.SetText(string.Empty + (int)(Blackboard.Instance.saveGame.gameConfig.musicVolume * 100) + "%");
		// The fill stretches from its own x position to the slider transform's x, read after Set
		// has run.
		musicFill.width = musicVolumeSlider.transform.position.x - musicFill.transform.position.x;
		
		fxVolumeSlider.Set(Blackboard.Instance.saveGame.gameConfig.fxVolume, 0);
		fxVolumeSliderTxt.SetText(string.Empty + (int)(Blackboard.Instance.saveGame.gameConfig.fxVolume * 100) + "%");
		fxFill.width = fxVolumeSlider.transform.position.x - fxFill.transform.position.x;
		
	}
    /// <summary>
    /// The logout button is visible only while a Facebook user is logged in. The Google button is
    /// first set from the achievements login and then forced hidden, so it always ends up hidden.
    /// </summary>
    public void OnEnable()
    {
        facebookLogout.gameObject.SetActive(BravoFacebookManager.IsUserLoggedIn());
		googleSignIn.gameObject.SetActive(!AchievementsManager.IsUserLoggedIn());
		googleSignIn.gameObject.SetActive(false);
    }
	/// <summary>
	/// The menu is activated before the in flow restarts.
	/// </summary>
	public void PlayPauseAnimIn()
	{
		gameObject.SetActive(true);
		animIn.restart(true);
	}

	public void PlayPauseAnimOut()
	{
		animOut.restart(true);
	}
	
	/// <summary>
	/// Only the horizontal value _x is used. It drives the label, the fill, the live music volume
	/// and the stored config, which is not saved here.
	/// </summary>
	private void OnMusicSliderMoved(float _x, float _y)
	{
	
		musicVolumeSliderTxt.SetText(string.Empty + (int)(_x * 100) + "%");
		musicFill.width = musicVolumeSlider.transform.position.x - musicFill.transform.position.x;
		MusicManager.Instance.SetVolume(_x);
		Blackboard.Instance.saveGame.gameConfig.musicVolume = _x;
	}
	
	private void OnFxSliderMoved(float _x, float _y)
	{
		fxVolumeSliderTxt.SetText(string.Empty + (int)(_x * 100) + "%");
		fxFill.width = fxVolumeSlider.transform.position.x - fxFill.transform.position.x;
		
		SoundManager.Instance.setVolume(_x);
		Blackboard.Instance.saveGame.gameConfig.fxVolume = _x;
	}
	
	/// <summary>
	/// The control type is chosen from the touched sprite's name, not from _idx. The "gamepad"
	/// sprite maps to KEYBOARD, and an unmatched name leaves the config unchanged.
	/// </summary>
	private void OncontrolTypeChanged(ToggleBoundingboxButton _button, int _idx, GameObject _sprite)
	{
		if(_sprite.name == "touch")
		{
			Blackboard.Instance.saveGame.gameConfig.controlType = SaveGame.GameConfig.ControlType.TOUCH;
		}
		else if(_sprite.name == "wheel")
		{
			Blackboard.Instance.saveGame.gameConfig.controlType = SaveGame.GameConfig.ControlType.VIRTUAL_WHELL;
		}
		else if(_sprite.name == "gamepad")
		{
			Blackboard.Instance.saveGame.gameConfig.controlType = SaveGame.GameConfig.ControlType.KEYBOARD;
		}
		else if(_sprite.name == "ai")
		{
			Blackboard.Instance.saveGame.gameConfig.controlType = SaveGame.GameConfig.ControlType.AI;
		}
	}
	
	/// <summary>
	/// Unmatched sprite names leave the stored wheel position unchanged.
	/// </summary>
	void OnWheelPositionChanged(ToggleBoundingboxButton _button, int _idx, GameObject _sprite)
	{
		if(_sprite.name == "left")
		{
			Blackboard.Instance.saveGame.gameConfig.wheelPosition = SaveGame.GameConfig.WheelPosition.Left;
		}
		else if(_sprite.name == "right")
		{
			Blackboard.Instance.saveGame.gameConfig.wheelPosition = SaveGame.GameConfig.WheelPosition.Right;
		}
	}

	void OnWheelSizeChanged(ToggleBoundingboxButton _button, int _idx, GameObject _sprite)
	{
		if(_sprite.name == "big")
		{
			Blackboard.Instance.saveGame.gameConfig.wheelSize = SaveGame.GameConfig.WheelSize.Big;
		}
		else if(_sprite.name == "small")
		{
			Blackboard.Instance.saveGame.gameConfig.wheelSize = SaveGame.GameConfig.WheelSize.Small;
		}
	}

	
	
	/// <summary>
	/// The language is loaded before it is stored. Any sprite name other than the five listed does
	/// nothing.
	/// </summary>
	private void OnLanguageChanged(ToggleBoundingboxButton _button, int _idx, GameObject _sprite)
	{
		if(_sprite.name == "english")
		{
			LocalizationManager.getInstance().LoadLanguage(SystemLanguage.English);
			Blackboard.Instance.saveGame.gameConfig.language = SystemLanguage.English;
		}
		else if(_sprite.name == "spanish")
		{
			LocalizationManager.getInstance().LoadLanguage(SystemLanguage.Spanish);
			Blackboard.Instance.saveGame.gameConfig.language = SystemLanguage.Spanish;
		}
		else if(_sprite.name == "french")
		{
			LocalizationManager.getInstance().LoadLanguage(SystemLanguage.French);
			Blackboard.Instance.saveGame.gameConfig.language = SystemLanguage.French;
		}
		else if(_sprite.name == "german")
		{
			LocalizationManager.getInstance().LoadLanguage(SystemLanguage.German);
			Blackboard.Instance.saveGame.gameConfig.language = SystemLanguage.German;
		}
		else if(_sprite.name == "italian")
		{
			LocalizationManager.getInstance().LoadLanguage(SystemLanguage.Italian);
			Blackboard.Instance.saveGame.gameConfig.language = SystemLanguage.Italian;
		}
	}

    /// <summary>
    /// Clears the stored user references and saves before subscribing to the empty channel. While
    /// the call runs a loading popup is shown. Success just dismisses it; failure dismisses it and
    /// then shows the error text.
    /// </summary>
    private void OnLogoutClicked(BoundingBoxButton _button)
    {
        BravoFacebookManager.LogOut();
		facebookLogout.gameObject.SetActive(false);
		
		
		Blackboard.Instance.assynchMatchInfo.user = null;
		Blackboard.Instance.saveGame.parseUser = null;
		Blackboard.Instance.Save();
		
		var waitPopUp = TRN2Utils.ShowLoadingPopUp(string.Empty);
		ParseCalls.SubscribeToChannel(string.Empty,
			() => { waitPopUp.Dismiss(() => { }); }, 
			(_status, _code, _error) => { waitPopUp.Dismiss(() => { TRN2Utils.ShowInfoPopUp(_error, () => {}); }); } );
    }
	
	/// <summary>
	/// On success the button hides itself; errors are ignored.
	/// </summary>
	private void OnGoogleSignInClicked(BoundingBoxButton _button)
	{	
		AchievementsManager.LogIn( () => { googleSignIn.gameObject.SetActive(false); }, 
					(_error) => { });
	}
	

}
