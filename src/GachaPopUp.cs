/*
 * Shows a pop-up with a text key, a row of buttons that each carry a dismiss callback, and a
 * spinning pivot that holds a preview object. ShowGachaPopUpOKCancel instantiates the prefab held
 * by Blackboard, calls Set with two callbacks, labels the first two buttons and reparents the
 * given transform under pivot. Button handlers are attached only while the pop-up is in its idle
 * state.
 */
using UnityEngine;

public class GachaPopUp : TRN2PopUp
{
	public BoundingBoxButton[] buttons;
	public BravoText text;
	public Transform pivot;

	private OnPopUpDismissed[] onbuttonsClicked;

	public override void OnEnterIdleState()
	{
		foreach (BoundingBoxButton button in buttons)
			button.onTouch += OnButtonTouch;
	}

	public override void OnExitIdleState()
	{
		foreach (BoundingBoxButton button in buttons)
			button.onTouch -= OnButtonTouch;
	}

	/// <summary>
	/// Finds the index of the touched button, and the callback at that index becomes
	/// onPopUpDismissed before the out state starts. Touches from buttons not in the array are
	/// ignored.
	/// </summary>
	public void OnButtonTouch(BoundingBoxButton _button)
	{
		int i = 0;
		while (i < buttons.Length && buttons[i] != _button)
			++i;

		if (i != buttons.Length)
		{
			onPopUpDismissed = onbuttonsClicked[i];
			fsm.ChangeState(stateOut);
		}
	}

	public void Set(string _text, OnPopUpDismissed[] _onButtonsClicked)
	{
		text.SetKey(_text);

		onbuttonsClicked = _onButtonsClicked;

		int i;
		// Only as many buttons as there are callbacks are shown; with 2 callbacks and 3 buttons,
		// the third is hidden.
		for (i = 0; i < _onButtonsClicked.Length; ++i)
			buttons[i].gameObject.SetActive(true);
		for (; i < buttons.Length; ++i)
			buttons[i].gameObject.SetActive(false);
	}

	public static GachaPopUp ShowGachaPopUpOKCancel(string _text, Transform _part, string _button0Text, string _button1Text, OnPopUpDismissed _onButton0Clicked, OnPopUpDismissed _onButton1Clicked)
	{
		GachaPopUp gpp = ((GameObject)Instantiate(Blackboard.Instance.gachaPopUp)).GetComponent<GachaPopUp>();
		gpp.Set(_text, new OnPopUpDismissed[2] { _onButton0Clicked, _onButton1Clicked });
		gpp.buttons[0].GetComponentInChildren<BravoText>().SetKey(_button0Text);
		gpp.buttons[1].GetComponentInChildren<BravoText>().SetKey(_button1Text);

		if (_part != null)
		{
			TRN2Utils.ChangeLayerRecursively(_part.gameObject, LayerMask.NameToLayer("InfoPopUp"));
			// Assigning parent keeps the world transform, which changes localScale. Restoring the
			// saved value keeps the caller's scale, such as 400, relative to pivot.
			Vector3 localScale = _part.localScale;
			_part.parent = gpp.pivot;
			_part.localPosition = Vector3.zero;
			_part.localRotation = Quaternion.identity;
			_part.localScale = localScale;
		}

		return gpp;
	}

	void Update()
	{
		// Spins at 100 degrees per second around the world down axis.
		pivot.Rotate(- Vector3.up * Time.deltaTime * 100, Space.World);
	}
	
}
