using UnityEngine;
using System.Collections.Generic;

// A button that shows one of its items at a time; each touch of the BoundingBoxButton on the same object shows the
// next one and raises onTouch with it.
public class ToggleBoundingboxButton : MonoBehaviour
{
	public delegate void ToggleHandler(ToggleBoundingboxButton _button, int _idx, GameObject _sprite);
	public event ToggleHandler onTouch;

	public List<GameObject> items;

	int idx;

	void Awake()
	{
		GetComponent<BoundingBoxButton>().onTouch += OnButtonTouch;
	}

	public void Set(int _idx)
	{
		idx = _idx % items.Count;
		for (int i = 0; i < items.Count; i++)
			items[i].SetActive(i == idx);
	}

	void OnButtonTouch(BoundingBoxButton _button)
	{
		Set(idx + 1);
		if (onTouch != null)
			onTouch(this, idx, items[idx]);
	}
}
