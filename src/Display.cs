/*
 * Runs the race view for one followed car. Awake builds the render camera. Start then creates the
 * podium and "You" markers, hooks the lap counter's events and sets up the top bar. Update watches
 * the public target and viewport fields and reapplies them when they change, so assigning target
 * from outside ends in a SetTarget call. SetTarget moves the feedback event subscriptions from the
 * old car to the new one and points the cameras, markers and track helper at it. Lap-counter
 * callbacks change the HUD only for the current target, while the podium markers follow whichever
 * car holds each of the top places.
 */
using UnityEngine;

public class Display : MonoBehaviour 
{
    public Transform target;
	/// <summary>
	/// Holds the car whose VehicleFeedback events are currently subscribed. Update compares it with
	/// target to notice outside assignments.
	/// </summary>
	private Transform previousTarget;
    public HUDRace hud;
    public HudWatchRaceResults hudWatchRaceResults;
    public FeedbackMsgManager feedbackMsgManager;
	public Transform finalLapTxt;
	public Transform wrongWayTxt;
    public BravoText assynchMultiplayerMessage;

    public Transform markers;
    public Camera camera2D;

    public Rect viewport = new Rect(0, 0, 1, 1);
    /// <summary>
    /// Starts as an empty rect, so on the first Update it differs from viewport and the viewport is
    /// copied onto both cameras.
    /// </summary>
    Rect previousViewport = new Rect();

    public Rankings rankings;

    public Countdown countdown;

    public GameObject fingerMarkerPrefab;
    public GameObject directionMarkerPrefab;
    public GameObject carMarkerPrefab;
    [HideInInspector]
    public CarMarker[] positionMarkers;
    [HideInInspector]
    public CarMarker[] ghostMarkers = new CarMarker[2];
    [HideInInspector]
	public CarMarker targetMarker;

    public GameObject cameraPrefab;
    [HideInInspector]
	public RaceCamera raceCamera;
    public AudioClip finalLapSound;
    public AudioClip wrongWaySound;
    private AudioSource wrongWayAudioSource;

    public GameObject topBarPrefab;
    public Transform topBarReference;
    public TopBar topBar;

    public GameObject trackHelperPrefab;
    [HideInInspector]
    public GameObject trackHelper;

    private LapCounter lapCounter;

    public void Awake()
    {
        // create render camera
		raceCamera = ((GameObject)GameObject.Instantiate(cameraPrefab)).GetComponent<RaceCamera>();
		// Fixed pitch for the render camera. OnCameraClicked sets 45 degrees when switching back
		// to this camera.
		raceCamera.transform.rotation = Quaternion.Euler(new Vector3(46.5f, 0, 0));
		raceCamera.transform.parent = transform;

        // Awake runs before Start, so raceCamera already exists when Start's CreateCarMarker calls
        // read raceCamera.camera.
        raceCamera.mirror = Blackboard.Instance.raceConfig.mirror;
		
    }

	// Use this for initialization
	public void Start () 
    {        
        // =====================================
        // initialize markers
        if ( Blackboard.Instance.raceConfig.gameMode != Blackboard.GameMode.VsAsynch )
        {
            // position markers
            positionMarkers = new CarMarker[3];
            // One tint per podium place, indexed the same way as positionMarkers.
            Color[] podiumColors = new Color[]{ new Color(1f, 200f/255f, 0f), new Color(200f/255f, 225f/255f, 240f/255f), new Color(205f/255f, 140f/255f, 70f/255f) };
            for( int i = 0; i < positionMarkers.Length; i++ )
            {
                // ToOrdinal(i+1) labels index 0 as place 1. Each marker starts with no target and
                // hidden until OnPositionChanged assigns a car and shows it.
                positionMarkers[i] = CreateCarMarker(null, TRN2Utils.ToOrdinal(i+1), podiumColors[i]);
                positionMarkers[i].gameObject.SetActive(false);
            }
        }

        // target marker
        targetMarker = CreateCarMarker(null, "You", Color.white);
		
		// Without a LapCounter, the lap texts are never set, no race events are hooked and
		// wrongWayAudioSource stays null.
		lapCounter = FindObjectOfType(typeof(LapCounter)) as LapCounter;
		
		if(lapCounter != null)
		{
			hud.SetLaps(1);		
			hud.SetTotalLaps(Blackboard.Instance.raceConfig.nLaps);
			raceCamera.lapCounter = lapCounter;
            // A dedicated source on this object, which OnWrongWayChanged loops and stops.
            wrongWayAudioSource = gameObject.AddComponent<AudioSource>();

			lapCounter.onPositionChanged += OnPositionChanged;
            lapCounter.onWrongWayChanged += OnWrongWayChanged;
            lapCounter.onLapCompleted += OnLapCompleted;
		}
        else
        {
            Debug.Log("Couldn't find lapCounter, the display is not going to work properly");
        }

        RaceState raceState = FindObjectOfType(typeof(RaceState)) as RaceState;
        // Water scenarios use their own height and distance values for both camera modes.
        if(raceState != null && raceState.scenarioType == Blackboard.ScenarioType.WATER)
        {
            raceCamera.height = 22.08f;
            raceCamera.camDisp = 20;
            SpringCamera springCamera = raceCamera.GetComponent<SpringCamera>();
            springCamera.dist = 3.3f;
            springCamera.height = 1.01f;
        }

		hud.cameraButton.onTouch += OnCameraClicked;

        // The scale tween loops forever in ping-pong. SetWrongWayVisible only toggles the object,
        // so the pulse keeps running while it is hidden.
        Go.to(wrongWayTxt, 0.3f, new GoTweenConfig().scale(0.75f).setIterations(-1, GoLoopType.PingPong).setEaseType(GoEaseType.SineOut));

        // The top bar is placed at the origin of topBarReference, its money buttons are handed to
        // rankings, and it is hidden at once.
        topBar = ((GameObject)Instantiate(topBarPrefab)).GetComponent<TopBar>();
		topBar.transform.parent = topBarReference;
		topBar.transform.localPosition = Vector3.zero;
        topBar.pivot.GetComponent<HUDGuide>().fovFixer = camera2D.GetComponent<FovFixer>();
        topBar.backButton.gameObject.SetActive(false);

        rankings.moneyButton = topBar.moneyButton;
        rankings.money2Button = topBar.money2Button;

        topBar.HideInstant();
	}

	public void SetWrongWayVisible(bool _value)
	{
        wrongWayTxt.gameObject.SetActive(_value);
	}

	public void ShowFinalLap()
	{
		// Starting at scale zero lets the flow grow the text over 1 s with a bounce, hold it until
		// 2 s, shrink it over 0.5 s and then deactivate it, about 2.5 s in all.
		finalLapTxt.transform.localScale = Vector3.zero;
		finalLapTxt.gameObject.SetActive(true);
        GoTweenFlow goFlow = new GoTweenFlow();
        goFlow.insert(0, new GoTween(finalLapTxt.transform, 1f, new GoTweenConfig().scale(1f).setEaseType(GoEaseType.BounceOut)));
        goFlow.insert(2, new GoTween(finalLapTxt.transform, 0.5f, new GoTweenConfig().scale(0f).setEaseType(GoEaseType.QuadOut)
            .onComplete((c) =>
            {
                finalLapTxt.gameObject.SetActive(false);
            })));
        goFlow.play();

	}

    public void ShowAssynchMultiplayerMessage( string _message )
    {
        assynchMultiplayerMessage.SetText(_message);
        // Keeps y and z but aims x at 0. The message starts 3000 units to the right and slides to
        // centre over 1 s.
        Vector3 pos = new Vector3(0, assynchMultiplayerMessage.transform.localPosition.y, assynchMultiplayerMessage.transform.localPosition.z);
        assynchMultiplayerMessage.transform.localPosition = pos + Vector3.right * 3000;
        assynchMultiplayerMessage.gameObject.SetActive(true);
        Go.to(assynchMultiplayerMessage.transform, 1, new GoTweenConfig().localPosition(pos).setEaseType(GoEaseType.QuadOut));
    }

    public void HideAssynchMultiplayerMessage()
    {
        // Slides from centre to 3000 units left and then deactivates, so the message enters from
        // the right and leaves to the left.
        Vector3 pos = new Vector3(0, assynchMultiplayerMessage.transform.localPosition.y, assynchMultiplayerMessage.transform.localPosition.z);
        Go.to(assynchMultiplayerMessage.transform, 1, new GoTweenConfig().localPosition(pos - Vector3.right*3000).setEaseType(GoEaseType.QuadIn).
            onComplete((c)=>{
                assynchMultiplayerMessage.gameObject.SetActive(false);
            }));
    }

    /// <summary>
    /// Parents the marker under markers and projects it with camera2D and the race camera. It reads
    /// raceCamera, so it only works after Awake.
    /// </summary>
    public CarMarker CreateCarMarker(Transform _target, string _text, Color _color)
    {
        CarMarker carMarker = ((GameObject)GameObject.Instantiate(carMarkerPrefab)).GetComponent<CarMarker>();
        carMarker.transform.parent = markers;
        carMarker.Set(camera2D, raceCamera.camera, _target, 0.58f);
        carMarker.SetText(_text);
        carMarker.SetColor(_color, _color);
        return carMarker;
    }

    void Update()
    {
		// Other code can simply assign target, and the change is applied on the next frame.
		if(target != previousTarget)
		{
			SetTarget(target);
		}

		if(previousViewport != viewport)
		{
			previousViewport = viewport;
			camera2D.camera.rect = viewport;
			raceCamera.camera.rect = viewport;
		}

        // Pressing the H key replays the HUD's intro animation.
        if (Input.GetKeyDown(KeyCode.H))
        {
            hud.Show();
        }
    }


	public void SetTarget( Transform _target )
	{
		// Unsubscribes from the previous car first, otherwise its nitro, overtake and drift events
		// would keep producing feedback.
		if(previousTarget != null)
		{
			VehicleFeedback oldFeedback = previousTarget.GetComponent<VehicleFeedback>();
			if(oldFeedback != null)
			{
				oldFeedback.onNitroTaken -= OnNitroTaken;
                oldFeedback.onOvertakenDone -= OnOvertakenDone;
                oldFeedback.onDriftDone -= OnDriftDone;

				// Uses the same KineticEffect that is subscribed below, so subscribe and
				// unsubscribe stay paired.
				KineticEffect oldFovFeedback = raceCamera.GetComponent<KineticEffect>();
				if(oldFovFeedback != null)
				{
					oldFeedback.onNitroTaken -= oldFovFeedback.OnNitroTaken;
				}
			}
		}

		target = _target;
		// Setting previousTarget here keeps Update from calling SetTarget again for the same car.
		previousTarget = _target;

		if(target != null)
		{
			VehicleFeedback newFeedback = target.GetComponent<VehicleFeedback>();
			if(newFeedback != null)
			{
				newFeedback.onNitroTaken += OnNitroTaken;
                newFeedback.onOvertakenDone += OnOvertakenDone;
                newFeedback.onDriftDone += OnDriftDone;

				KineticEffect newFovFeedback = raceCamera.GetComponent<KineticEffect>();
				if(newFovFeedback != null)
				{
					newFeedback.onNitroTaken += newFovFeedback.OnNitroTaken;
				}
			}
		}

        if ( targetMarker != null )
        {
            // The "You" marker moves only when neither ghost marker already follows the new
            // target.
            if ( ghostMarkers[0] == null || ghostMarkers[0].target != target )
                if ( ghostMarkers[1] == null || ghostMarkers[1].target != target )
                    targetMarker.target = target;
        }

		raceCamera.GetComponent<RaceCamera>().SetTarget(target);
		raceCamera.GetComponent<SpringCamera>().target = target;
		
		// A null target gives a null carIA, which hides the track helper.
		CarIA carIA = target != null ? target.GetComponent<CarIA>() : null;
		if(trackHelper != null)
			if(carIA != null)
			{
				trackHelper.GetComponent<TrackHelper>().SetTarget(carIA);
				trackHelper.SetActive( true );
			}
			else
			{
				trackHelper.SetActive( false );
			}
		
		// Pushes the new target's current position into the HUD and podium markers straight away,
		// instead of waiting for the next position event.
		LapCounter.TargetData data = lapCounter != null ? lapCounter.GetTargetData(target) : null;
		if(data != null)
			OnPositionChanged(data, data.GetPosition());
		
	}

	/// <summary>
	/// Switches between RaceCamera (field of view 30, pitch 45) and SpringCamera (field of view
	/// 60). Only one of the two is enabled after each click.
	/// </summary>
	public void OnCameraClicked(BoundingBoxButton _button)
	{
		if(raceCamera.enabled)
		{
			raceCamera.enabled = false;
			raceCamera.GetComponent<SpringCamera>().enabled = true;
			
			raceCamera.camera.fieldOfView = 60f;
			
		}
		else
		{
			raceCamera.enabled = true;
			raceCamera.GetComponent<SpringCamera>().enabled = false;
			
			raceCamera.camera.fieldOfView = 30f;
			raceCamera.transform.rotation = Quaternion.Euler(45f, 0f, 0f);
		}
	}

	/// <summary>
	/// Removes every input component from target before adding the one for _control, so at most one
	/// of them is attached. Target must be non-null and carry a CarIA, because ai is used
	/// unchecked. AI driving stays off unless AI is chosen.
	/// </summary>
	public void SetControl(SaveGame.GameConfig.ControlType _control)
	{
		Transform target = this.target;

		FingerFollow fingerFollow = target.GetComponent<FingerFollow>();
		if(fingerFollow != null)
		{
			Destroy (fingerFollow);
		}

		WheelController wheelController = target.gameObject.GetComponent<WheelController>();
		if(wheelController != null)
			Destroy (wheelController);

		KeyboardVehicleControl keyboardVehicleControl = target.GetComponent<KeyboardVehicleControl>();
		if(keyboardVehicleControl != null)
			Destroy (keyboardVehicleControl);

		hud.wheel.gameObject.SetActive(false);

		CarIA ai = target.gameObject.GetComponent<CarIA>(); 
		ai.controEnabled = false;

        switch ( _control )
        {
		case SaveGame.GameConfig.ControlType.TOUCH:
				fingerFollow = target.gameObject.AddComponent<FingerFollow>();
				fingerFollow.CreateFingerMarker( fingerMarkerPrefab );
			break;
		case SaveGame.GameConfig.ControlType.KEYBOARD:
				keyboardVehicleControl = target.gameObject.AddComponent<KeyboardVehicleControl>();
				keyboardVehicleControl.cam = raceCamera;
			break;
		case SaveGame.GameConfig.ControlType.VIRTUAL_WHELL:
				wheelController = target.gameObject.AddComponent<WheelController>();
				wheelController.cam = raceCamera;
				wheelController.hudWheel = hud.wheel;
				// The wheel starts from the car's forward direction projected onto the ground
				// plane.
				wheelController.Set( BravoMaths.VectorProjectionOverPlane( target.transform.forward, Vector3.up ));
				hud.wheel.gameObject.SetActive(true);
				wheelController.CreateDirectionMarker( directionMarkerPrefab );
			break;
		case SaveGame.GameConfig.ControlType.AI:
				ai.controEnabled = true;
				ai.path = CarIA.Path.HARD;
			break;
        }
	}


	/// <summary>
	/// Only Left, Right, Small and Big are handled; any other value leaves the parent or scale
	/// unchanged. Small halves the scale of both pivot parents.
	/// </summary>
	public void SetWheel( SaveGame.GameConfig.WheelPosition _wheelPosition, SaveGame.GameConfig.WheelSize _wheelSize )
	{
		switch(_wheelPosition)
		{
		case SaveGame.GameConfig.WheelPosition.Left:
			hud.wheel.transform.parent = hud.wheelPivotLeft;
			break;
		case SaveGame.GameConfig.WheelPosition.Right:
			hud.wheel.transform.parent = hud.wheelPivotRight;
			break;
		}
		// Re-centres the wheel on its new pivot.
		hud.wheel.transform.localPosition = Vector3.zero;

		switch(_wheelSize)
		{
		case SaveGame.GameConfig.WheelSize.Small:
			hud.wheelPivotLeft.parent.localScale = Vector3.one*0.5f;
			hud.wheelPivotRight.parent.localScale = Vector3.one*0.5f;
			break;
		case SaveGame.GameConfig.WheelSize.Big:
			hud.wheelPivotLeft.parent.localScale = Vector3.one;
			hud.wheelPivotRight.parent.localScale = Vector3.one;
			break;
		}
	}

    /// <summary>
    /// _newPos is zero-based, so 0 shows "1" on the HUD and uses positionMarkers[0]. Positions past
    /// the podium are ignored. A podium marker stays hidden for the car under the "You" marker.
    /// </summary>
    public void OnPositionChanged(LapCounter.TargetData _data, int _newPos)
    {
        if ( _data.target == target )
        {
            hud.SetPosition(_newPos + 1);
        }

        if (positionMarkers != null && _newPos < positionMarkers.Length)
        {
            positionMarkers[_newPos].target = _data.target;
			positionMarkers[_newPos].gameObject.SetActive( targetMarker == null || targetMarker.target != _data.target );
        }
    }

    public void OnWrongWayChanged(LapCounter.TargetData _target, bool _value)
    {
        if (_target.target == target)
        {
            SetWrongWayVisible(_value);
            if (_value)
            {
                // Loop is set after the sound starts, and the sound repeats until a false event
                // stops it.
                SoundManager.Instance.Play3DSound(wrongWaySound, wrongWayAudioSource);
                wrongWayAudioSource.loop = true;
            }
            else
            {
                wrongWayAudioSource.Stop();
            }
        }
    }

    public void OnLapCompleted(LapCounter.TargetData _data, int _nLaps)
    {
        if (_data.target == target)
        {
            // _nLaps counts completed laps, while the HUD shows the current lap: after 1 completed
            // lap it shows 2.
            hud.SetLaps( _nLaps + 1 );

            // Shows the banner when one lap remains; with nLaps 3 it fires at _nLaps 2. One-lap
            // races skip it.
            if (Blackboard.Instance.raceConfig.nLaps != 1 && _nLaps == Blackboard.Instance.raceConfig.nLaps - 1)
            {
                ShowFinalLap();
                SoundManager.Instance.Play2DSound(finalLapSound);
            }

            // After the last lap the steering wheel is hidden.
            if (_nLaps == Blackboard.Instance.raceConfig.nLaps)
            {
                hud.wheel.gameObject.SetActive(false);
            }
        }
    }

	private void OnNitroTaken( Turbo _turbo, TurboTrigger _trigger , int _chain, int _coins)
    {
        // Projects the car's position from the race camera onto the feedback plane seen by
        // camera2D.
        Vector3 feedbackPosition = TRN2Utils.GetTargetOnPlaneFromCamera(raceCamera.camera, camera2D, feedbackMsgManager.transform, target);
        // A chain of 1 shows the plain key. Longer chains replace % in the localized chain text
        // with the count, for example 3.
        if (_chain == 1)
            feedbackMsgManager.ShowMessage("FEEDBACK_NITRO", feedbackPosition, _coins);
        else
            feedbackMsgManager.ShowMessage(LocalizationManager.getInstance().GetText("FEEDBACK_NITRO_CHAIN").Replace("%", string.Empty + _chain), feedbackPosition, _coins);
    }

    private void OnOvertakenDone(int _oldPos, int _newPos, Transform _vehicleOvertaken, int _coins)
    {
        // The overtake popup is placed at the overtaken car, not at the player's car.
        Vector3 feedbackPosition = TRN2Utils.GetTargetOnPlaneFromCamera(raceCamera.camera, camera2D, feedbackMsgManager.transform, _vehicleOvertaken);
        feedbackMsgManager.ShowMessage("FEEDBACK_OVERTAKE", feedbackPosition, _coins);
    }

    private void OnDriftDone(float _length, int _coins)
    {
        Vector3 feedbackPos = TRN2Utils.GetTargetOnPlaneFromCamera(raceCamera.camera, camera2D, feedbackMsgManager.transform, target);
        feedbackMsgManager.ShowMessage("FEEDBACK_DRIFT", feedbackPos, _coins);
    }
}
