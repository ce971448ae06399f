/*
 * Stacks items under pivot and scrolls pivot vertically when a drag moves, with the drag measured
 * on the touch's collision plane in the list's local space. A touch down finds the nearest
 * UIControl under pivot along the touch ray and forwards the touch to it. That item keeps
 * receiving the release or cancel unless the drag exceeds the threshold.
 */
using UnityEngine;
using System.Collections.Generic;

// A vertical list: AddItem stacks items downwards under the pivot, a drag scrolls the pivot within the content,
// a touch on an item is handed to the item's own control (cancelled when the touch becomes a drag).
public class ScrollList : UIControl
{
	public Transform pivot;
	public float padding;

	List<Transform> items = new List<Transform>();
	float contentHeight;

	Vector3 touchStart;
	float pivotStart;
	UIControl clickedItem;

	public void AddItem(Transform _item)
	{
		Bounds bounds = TRN2Utils.GetLocalBounds(_item.gameObject);
		_item.parent = pivot;
		// Items with heights 2 and 3 and padding 0.5 sit at y 0 and -2.5, leaving contentHeight at
		// 6.
		_item.localPosition = new Vector3(0, -contentHeight, 0);
		_item.localRotation = Quaternion.identity;
		_item.localScale = Vector3.one;
		contentHeight += bounds.size.y + padding;
		items.Add(_item);
	}

	public void Clear()
	{
		foreach (Transform item in items)
		{
			if (item != null)
			{
				// Detached first because Destroy takes effect only after the frame, so the item
				// leaves pivot at once.
				item.parent = null;
				Destroy(item.gameObject);
			}
		}
		items.Clear();
		contentHeight = 0;
		pivot.localPosition = Vector3.zero;
	}

	UIControl GetCollidedItem(InputManager.TouchCollision _collisionInfo)
	{
		Camera inputCamera = _collisionInfo.touchInfo.inputManager.camera;
		RaycastHit[] hits = Physics.RaycastAll(_collisionInfo.touchRay, Mathf.Infinity, inputCamera.cullingMask);
		System.Array.Sort(hits, (RaycastHit _a, RaycastHit _b) => _a.distance.CompareTo(_b.distance));

		foreach (RaycastHit hit in hits)
		{
			UIControl control = hit.collider.GetComponent<UIControl>();
			// Skips the list's own collider and anything outside pivot; hits are sorted, so the
			// nearest item wins.
			if (control != null && control != this && control.transform.IsChildOf(pivot))
				return control;
		}
		return null;
	}

	public override void OnTouchDown(InputManager.TouchCollision _collisionInfo)
	{
		touchStart = transform.InverseTransformPoint(_collisionInfo.touchInfo.collPoint);
		pivotStart = pivot.localPosition.y;
		clickedItem = GetCollidedItem(_collisionInfo);
		if (clickedItem != null)
			clickedItem.OnTouchDown(_collisionInfo);
	}

	public override void OnTouchMoved(InputManager.TouchCollision _collisionInfo)
	{
		float delta = transform.InverseTransformPoint(_collisionInfo.touchInfo.collPoint).y - touchStart.y;

		BoxCollider box = collider as BoxCollider;
		float viewHeight = box != null ? box.size.y : 0f;
		// Scroll range runs from 0 to contentHeight minus the box's height: content 10 and view 4
		// give 0 to 6, and content shorter than the view stays at 0.
		float y = Mathf.Clamp(pivotStart + delta, 0f, Mathf.Max(0f, contentHeight - viewHeight));
		pivot.localPosition = new Vector3(pivot.localPosition.x, y, pivot.localPosition.z);

		// A drag of more than 20 local units turns the touch into a scroll, so the item gets a
		// cancel instead of a later release.
		if (clickedItem != null && Mathf.Abs(delta) > 20f)
		{
			clickedItem.OnTouchCancelled();
			clickedItem = null;
		}
	}

	public override void OnTouchUp(InputManager.TouchCollision _collisionInfo)
	{
		if (clickedItem != null)
			clickedItem.OnTouchUp(_collisionInfo);
		clickedItem = null;
	}

	public override void OnTouchCancelled()
	{
		if (clickedItem != null)
			clickedItem.OnTouchCancelled();
		clickedItem = null;
	}
}
