/*
 * Results overlay with a skip button. Show and Hide replay intro and outro animations built in
 * Start, which must run first.
 */
using UnityEngine;

public class HudWatchRaceResults : MonoBehaviour 
{
    public BoundingBoxButton SkipButton;

    private GoTweenFlow animIn;
    private GoTweenFlow animOut;
	
    private void Start()
    {
        BravoMaths.SetCameraRenderRecursive(transform, GetComponent<HUDGuide>().fovFixer.cam);
        TRN2Utils.CreateHUDGuideAnims(gameObject.GetComponent<HUDGuide>(), out animIn, out animOut);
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
