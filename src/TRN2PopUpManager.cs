using UnityEngine;
using System.Collections.Generic;

// Keeps the open pop-ups: only the one with the highest priority (the latest among equals) is shown and touchable,
// the others are hidden until it goes; pop-ups under the minimum priority wait hidden (a tutorial's come first).
public class TRN2PopUpManager : MonoBehaviour
{
	static TRN2PopUpManager instance;

	List<TRN2PopUp> popUps = new List<TRN2PopUp>();
	int minPriority;

	public static TRN2PopUpManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("TRN2PopUpManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<TRN2PopUpManager>();
			}
			return instance;
		}
	}

	public static bool Instantiated()
	{
		return instance != null;
	}

	public void Register(TRN2PopUp _popUp)
	{
		if (!popUps.Contains(_popUp))
			popUps.Add(_popUp);
	}

	public void Unregister(TRN2PopUp _popUp)
	{
		popUps.Remove(_popUp);
	}

	public void PriorityUpdated(TRN2PopUp _popUp)
	{
		Refresh();
	}

	public void SetMinPriority(int _priority)
	{
		minPriority = _priority;
		Refresh();
	}

	// The pop-up that is shown and takes the touches, or null.
	public TRN2PopUp GetTop()
	{
		TRN2PopUp top = null;
		foreach (TRN2PopUp popUp in popUps)
		{
			if (popUp != null && !popUp.closing && popUp.priority >= minPriority && (top == null || popUp.priority >= top.priority))
				top = popUp;
		}
		return top;
	}

	void LateUpdate()
	{
		Refresh();
	}

	void Refresh()
	{
		popUps.RemoveAll((TRN2PopUp _p) => _p == null);

		TRN2PopUp top = GetTop();
		foreach (TRN2PopUp popUp in popUps.ToArray())
		{
			bool show = popUp == top || popUp.closing;
			if (popUp.gameObject.activeSelf != show)
			{
				popUp.hidden = !show;
				popUp.gameObject.SetActive(show);
			}
		}
	}
}
