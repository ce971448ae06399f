using UnityEngine;
using System;

// The controls tutorial's hint by the finger guide: its text stays next to the guide until a thumb is put on the
// guide, then it goes and calls back.
public class TutorialFingerPopUp : MonoBehaviour
{
	public BravoText text;

	TutorialFingerGuide guide;
	Action onThumbPlaced;
	int nTouches;

	public static TutorialFingerPopUp ShowTutorialFingerPopUp(string _key, TutorialFingerGuide _guide, Action _onThumbPlaced)
	{
		GameObject go = new GameObject("TutorialFingerPopUp");
		go.layer = _guide.gameObject.layer;
		go.transform.parent = _guide.transform;
		go.transform.localPosition = Vector3.up * 100;

		TutorialFingerPopUp popUp = go.AddComponent<TutorialFingerPopUp>();
		popUp.text = go.AddComponent<BravoText>();
		popUp.text.SetKey(_key);
		popUp.guide = _guide;
		popUp.onThumbPlaced = _onThumbPlaced;
		popUp.nTouches = _guide.nTouches;
		return popUp;
	}

	void Update()
	{
		if (guide.nTouches > nTouches)
		{
			Destroy(gameObject);
			onThumbPlaced();
		}
	}
}
