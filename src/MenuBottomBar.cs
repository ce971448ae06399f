/*
 * Horizontally scrolling option bar that lays items out between its own position and bottomRight.
 * SetItems reparents the items under a pivot transform, adds one more separator than there are
 * items, and calls Fit. Fit sizes the cells and computes the scroll limits. Update refits whenever
 * bottomRight moves, eases a marked item toward the centre and clamps the pivot. Touches drag the
 * pivot and turn a short tap into an onOptionClicked event.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuBottomBar : UIControl
{
	public delegate void OnOptionClicked(int _idx, Transform _option);
	public delegate void OnMenuResized(List<Transform> _separators, Transform[] _items);

	public GameObject separatorPrefab;
	public int maxOnScreenItems;
	public int minOnScreenItems = 2;
	public Transform bottomRight;
	public GameObject selectorPrefab;
	public AudioClip clickSound;
	public AudioClip clickRaceOption;
	public AudioClip clickPrizeMachineOption;

	private exSpriteBorder selector;
	private int selectedIdx;
	
	private List<Transform> separators = new List<Transform>();

	[HideInInspector]
	public Transform pivot;
	
	private Transform[] items;
	private Vector3 previousBottomRightPos;
	private float leftLimit;
	private float rightLimit;
	private int clickedIdx;
	private Vector3 pivotOffset;
	private Vector3 collPoint;
	private bool autoAdjust;

	public void Start()
	{
		// With no prefab assigned, an inactive empty object under the bar becomes the prefab, so
		// separators still exist for MarkItem to position the selector on.
		if (separatorPrefab == null)
		{
			separatorPrefab = new GameObject("Separator");
			separatorPrefab.gameObject.SetActive(false);
			separatorPrefab.transform.parent = transform;
			separatorPrefab.transform.localPosition = Vector3.zero;
			separatorPrefab.transform.localRotation = Quaternion.identity;
		}
	}
	
	/// <summary>
	/// With a parent, the items are moved under it and kept; with null they are destroyed. In both
	/// cases the separators are deactivated and forgotten.
	/// </summary>
	public void Clear(Transform _itemsParent)
	{	
		if (items != null)
		{
			if (_itemsParent != null)
			{
				foreach (Transform item in items)
					item.parent = _itemsParent;
			}
			else
			{
				foreach (Transform item in items)
					GameObject.Destroy(item.gameObject);
			}
			items = null;
		}
		
		foreach (Transform t in separators)
			t.gameObject.SetActive(false);
		
		separators.Clear();
	}

	public void SetItems(Transform[] _items)
	{
		// The first call lazily creates the pivot and the selector; later calls reuse them.
		if (pivot == null)
		{
			pivot = new GameObject(name + "_ScrollBarPivot").transform;
			pivot.position = transform.position;
			pivot.rotation = transform.rotation;
			pivot.parent = transform;
			
			selector = (GameObject.Instantiate(selectorPrefab) as GameObject).GetComponent<exSpriteBorder>();
			selector.gameObject.SetActive(false);
			selector.transform.parent = pivot;
			selectedIdx = -1;
		}

		Clear(null);

		pivot.transform.position = transform.position;
		items = _items;
		
		if (items.Length > 0)
		{
			// Runs to n == items.Length so there is one separator per item edge: 3 items get 4
			// separators, at the left edge of each cell plus the far right.
			for (int n=0; n<=items.Length; ++n)
			{
				if (n < items.Length)
					items[n].parent = pivot;
				
				if (separatorPrefab != null)
				{
					separators.Add(PoolManager.Get(separatorPrefab, Vector3.zero, Quaternion.identity).transform);
					separators[n].gameObject.SetActive(true);
					separators[n].parent = pivot;
				}
			}
			
			
			selectedIdx = -1;
			selector.gameObject.SetActive(false);
			
			Fit();
		}
	}

	/// <summary>
	/// Bar width 1000 with maxOnScreenItems 4 gives 250 for 1 item and 333.3 for 3. For 6 items the
	/// width is first cut by 1000/4*0.3 = 75, so each cell is 925/4 = 231.25. That makes the group
	/// 1387.5 wide, wider than the bar, so it scrolls.
	/// </summary>
	public float GetItemW()
	{
		float w;
		
		w = bottomRight.position.x - transform.position.x;
		if (items.Length > maxOnScreenItems)
			w -= (w / maxOnScreenItems * 0.3f);
		if (items.Length <= 1)
			return w / maxOnScreenItems;
		else if (items.Length < maxOnScreenItems)
			return w / items.Length;
		else
			return w / maxOnScreenItems;
	}
	
	private void Fit()
	{
		if (items.Length == 0)
			return;
		
		float w;
		w = GetItemW();

		float h;
		int n;
		float groupW;
		float barW;
				
		h = pivot.transform.position.y - bottomRight.position.y;
				
		// Items sit at cell centres, half the bar height down; separators sit at cell left edges
		// on the bar's bottom line.
		for (n=0; n<=items.Length; ++n)
		{
			if (n < items.Length)
				items[n].position = pivot.transform.position + new Vector3(w * n + w / 2, -h / 2, 0);
			if (separatorPrefab != null)
				separators[n].position = pivot.transform.position + new Vector3(w * n, -h, 0);
		}
		
		MarkItem(selectedIdx);
		
		// If the group is narrower than the bar, both limits pin the pivot so the group is
		// centred. Otherwise the pivot may scroll left by the overflow: 1387.5 - 1000 = 387.5 in
		// the 6-item example.
		groupW = w * items.Length;
		barW = bottomRight.position.x - transform.position.x;
		if (groupW < barW)
		{
			leftLimit = rightLimit = transform.position.x + (barW - groupW) * 0.5f;
		}
		else
		{
			rightLimit = transform.position.x;
			leftLimit = rightLimit - (groupW - barW);
		}
		
		previousBottomRightPos = bottomRight.position;
		if (onMenuResized != null)
			onMenuResized(separators, items);
	}
	
	public Transform GetSeparatorAtPos(int _idx)
	{
		return separators[_idx];
	}

	/// <summary>
	/// The selector is placed on the separator at _idx, which is that cell's bottom-left corner,
	/// and sized to one cell. Setting autoAdjust lets Update ease the cell toward the bar centre.
	/// Passing -1 hides the selector without changing selectedIdx.
	/// </summary>
	public void MarkItem(int _idx)
	{
		if (_idx == -1)
		{
			selector.gameObject.SetActive(false);
		}
		else
		{
			float w;
			float h;
			
			w = GetItemW();
			h = pivot.transform.position.y - bottomRight.position.y;

			selectedIdx = _idx;
			selector.gameObject.SetActive(true);
			selector.transform.position = GetSeparatorAtPos(selectedIdx).position;
			selector.width = w;
			selector.height = h;
			
			autoAdjust = true;
		}
	}

	private void Update()
	{
		if (previousBottomRightPos != bottomRight.position)
			Fit();

		Vector3 v;
		v = pivot.transform.position;

		if (selector.gameObject.activeSelf && autoAdjust)
		{
			float center, itemPos;
			
			center = (bottomRight.position.x + transform.position.x) * 0.5f;
			itemPos = v.x + GetItemW() * selectedIdx + GetItemW() * 0.5f;
			// Closes the gap between the selected cell's centre and the bar centre at a rate of
			// twice the gap per second, so the motion slows as it nears the centre.
			v.x += (center - itemPos) * 2 * Time.deltaTime;
		}
	
		if (v.x < leftLimit)
		{
			// The same correction goes into pivotOffset, because OnTouchMoved positions the pivot
			// from the touch plus pivotOffset. This way a drag past a limit does not jump back
			// once the finger moves.
			pivotOffset.x += (leftLimit - v.x);
			v.x = leftLimit;
		}
		if (v.x > rightLimit)
		{
			pivotOffset.x += (rightLimit - v.x);
			v.x = rightLimit;
		}
		
		pivot.transform.position = v;
	}

	int GetClickedIdx(InputManager.TouchCollision _collisionInfo)
	{
		int idx;
		
		// Truncation and the clamp map taps left of the pivot to item 0; only the clamped value
		// items.Length yields -1.
		idx = Mathf.Clamp((int)((_collisionInfo.touchInfo.collPoint.x - pivot.transform.position.x) / GetItemW()), 0, items.Length);
		if (idx >= 0 && idx < items.Length)
			return idx;
		else
			return -1;
	}

	public override void OnTouchDown(InputManager.TouchCollision _collisionInfo)
	{
		autoAdjust = false;
		clickedIdx = GetClickedIdx(_collisionInfo);
		pivotOffset = pivot.position - transform.position;
		collPoint = _collisionInfo.touchInfo.collPoint;
		
		if (clickedIdx != -1)
			Go.to(items[clickedIdx], 0.05f, new GoTweenConfig().scale(items[clickedIdx].localScale * 0.85f));
	}
	
	public override void OnTouchCancelled()
	{
		if (clickedIdx != -1)
			Go.to(items[clickedIdx], 0.05f, new GoTweenConfig().scale(1));
	}

	public override void OnTouchMoved(InputManager.TouchCollision _collisionInfo)
	{
		Vector3 v;
		v = pivot.position;
		v = _collisionInfo.touchInfo.collPoint + _collisionInfo.touchInfo.uicontrol.relativeHitPosition + pivotOffset;
		v.y = pivot.position.y;
		pivot.position = v;
		
		// Moving more than 20 units horizontally from the touch-down point turns the tap into a
		// drag. This restores the pressed item's scale and cancels the click.
		if (Mathf.Abs((collPoint - _collisionInfo.touchInfo.collPoint).x) > 20)
		{
			if (clickedIdx != -1)
				Go.to(items[clickedIdx], 0.05f, new GoTweenConfig().scale(1));
			clickedIdx = -1;
		}
	}

	public override void OnTouchUp(InputManager.TouchCollision _collisionInfo)
	{
		if (items.Length > 0)
		{
			if (onOptionClicked != null && clickedIdx != -1)
			{
				Go.to(items[clickedIdx], 0.05f, new GoTweenConfig().scale(1));
				onOptionClicked(clickedIdx, items[clickedIdx]);
			}
		}
	}
	
	public event OnOptionClicked onOptionClicked;
	public event OnMenuResized onMenuResized;
	
	public Transform GetItem(int _idx)
	{
		return items[_idx];
	}
}
