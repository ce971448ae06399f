/*
 * Race HUD panel holding the position, lap and time texts and the control buttons. Show and Hide
 * replay animations built in Start, so they need Start to have run.
 */
using UnityEngine;

public class HUDRace : MonoBehaviour
{
    // Countdowns
    public Countdown countdown;

    // Buttons
	public BoundingBoxButton pauseButton;
	public BoundingBoxButton resetButton;
	public BoundingBoxButton cameraButton;

    // Wheel
	public HUDWheel wheel;
	public Transform wheelPivotLeft;
	public Transform wheelPivotRight;

    // Statics
    public BravoText position;
    public BravoText positionSuffix;
    public BravoText laps;
    public BravoText totalLaps;
    public BravoText time;

    // Animation
    GoTweenFlow animIn;
    GoTweenFlow animOut;

    public void Start()
    {
        BravoMaths.SetCameraRenderRecursive(transform, GetComponent<HUDGuide>().fovFixer.cam);
        TRN2Utils.CreateHUDGuideAnims(gameObject.GetComponent<HUDGuide>(), out animIn, out animOut);
        cameraButton.gameObject.SetActive(false);
    }

    public void SetPosition(int _position)
    {
        position.SetText("" + _position);
        // The ordinal suffix goes in its own text beside the number.
        positionSuffix.SetText(TRN2Utils.GetOrdinalSufix(_position));
    }

    public void SetLaps(int _laps)
    {
        laps.SetText("" + _laps);
    }

    public void SetTotalLaps(int _totalLaps)
    {
        totalLaps.SetText("" + _totalLaps);
    }

    public void SetTime( float _time )
    {
        time.SetText(TRN2Utils.TimeToString(_time));
    }

    public void Show()
    {
        animIn.restart(true);
    }

    public void Hide()
    {
        animOut.restart(true);
    }
}
