using UnityEngine;

// The root of a HUD group whose children TRN2Utils.CreateHUDGuideAnims slides in from and out to the nearest side
// of the screen of the camera that fovFixer fits.
public class HUDGuide : MonoBehaviour
{
	public FovFixer fovFixer;
}
