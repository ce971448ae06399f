/*
 * Lays out a row of stage buttons from a pooled template, marks each as numbered, warned or
 * locked, and moves a selector marker between them with left and right buttons, raising
 * onSelectionChanged on every selection. SetNumStages builds the row and fills buttons and maxIdx,
 * so it has to run before any click handler reads them.
 */
using UnityEngine;

public class TrackSelector : MonoBehaviour 
{
	public Camera cam;
	public BoundingBoxButton leftButton;
	public BoundingBoxButton rightButton;
	public Transform middleButton;
	public Transform selector;

	private bool cachedRefs = false;
	private Vector3 startPos;
	private Vector3 rightButtonPos0;
	/// <summary>
	/// Spacing between neighbouring buttons, used both to place stage buttons and to push the right
	/// button to the end of the row.
	/// </summary>
	private float w = 26;
	private Transform[] buttons = null;
	private int selected;
	private int maxIdx;

	public delegate void OnSelectionChanged(int _selection);
	public event OnSelectionChanged onSelectionChanged;

	// Use this for initialization
	void Start () 
	{
		middleButton.gameObject.SetActive(false);

		leftButton.onTouch += new BoundingBoxButton.TouchHandler(OnLeftClicked);
		rightButton.onTouch += new BoundingBoxButton.TouchHandler(OnRightClicked);
	}
	
	public void SetNumStages(int _numStages, int _selected, int _max)
	{
		maxIdx = _max;

		// Offsets are captured once, before the right button is moved below, so repeated calls
		// measure from the original layout instead of stacking shifts.
		if (!cachedRefs)
		{
			startPos = middleButton.transform.position - transform.position;
			rightButtonPos0 = rightButton.transform.position - transform.position;
			cachedRefs = true;
		}

		if (buttons != null)
		{
			foreach (Transform t in buttons)
			{
				t.gameObject.SetActive(false);
			}
		}

		buttons = new Transform[_numStages];
		for (int i = 0; i < _numStages; i++)
		{
			buttons[i] = PoolManager.Get(middleButton.gameObject, transform.position + startPos + (Vector3.right * w * i), Quaternion.identity).transform;
			buttons[i].gameObject.SetActive(true);
			buttons[i].parent = transform;
			buttons[i].localScale = Vector3.one;

			BravoMaths.SetCameraRenderRecursive(buttons[i].transform, cam);
			BravoText text = TRN2Utils.GetChild(buttons[i].transform, "text").GetComponent<BravoText>();
			GameObject lockObj = TRN2Utils.GetChild(buttons[i].transform, "lock").gameObject;
			GameObject warningObj = TRN2Utils.GetChild(buttons[i].transform, "warning").gameObject;

			// Example: _max 2 and _selected 1 give buttons labelled 1 to 3, a warning on button 3
			// only, and locks from the fourth button on.
			if (i <= _max)
			{
				text.SetText(string.Empty + (i + 1));
				text.gameObject.SetActive(true);
				lockObj.SetActive(false);
				warningObj.SetActive(i > _selected);
			}
			else
			{
				text.gameObject.SetActive(false);
				lockObj.gameObject.SetActive(true);
				warningObj.SetActive(false);
			}
		}

		// Example: 4 stages put the right button 3 × 26 = 78 units along this transform's right
		// axis past its cached offset.
		rightButton.transform.position = transform.position + rightButtonPos0 + (transform.right * w * (_numStages - 1));

		Select(_selected);
	}

	private void Select(int _idx)
	{
		// Clamping keeps locked stages unselectable; a right click past maxIdx reselects maxIdx
		// and raises the event again.
		_idx = Mathf.Min(_idx, maxIdx);
		selector.transform.position = new Vector3(buttons[_idx].transform.position.x, buttons[_idx].transform.position.y, selector.transform.position.z);
		selected = _idx;

		if (onSelectionChanged != null)
		{
			onSelectionChanged(selected);
		}
	}

	private void OnLeftClicked(BoundingBoxButton _left)
	{
		if (selected > 0)
		{
			Select(selected - 1);
		}
	}

	private void OnRightClicked(BoundingBoxButton _right)
	{
		// Bounds check uses the full row length; Select then applies the maxIdx clamp.
		if (selected < buttons.Length - 1)
		{
			Select(selected + 1);
		}
	}
}
