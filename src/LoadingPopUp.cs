/*
 * Loading pop-up with a spinning icon and settable text; it has no buttons, and Dismiss stores the
 * callback and enters the out state.
 */
using UnityEngine;

public class LoadingPopUp : TRN2PopUp
{
	public Transform loadingIcon;
	public BravoText text;

	private void Update()
	{
		// Unscaled time keeps the icon spinning at 300 degrees per second even when the time scale
		// is zero.
		loadingIcon.Rotate(Vector3.forward, Time.unscaledDeltaTime * 300, Space.Self);
	}

	public void SetText(string _text)
	{
		text.SetKey(_text);
	}

	public void Dismiss(OnPopUpDismissed _onPopUpDismissed)
	{
		onPopUpDismissed = _onPopUpDismissed;
		fsm.ChangeState(stateOut);
	}
}
