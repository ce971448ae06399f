/*
 * Lays out UIControl items side by side under a pivot and scrolls them horizontally by touch drag.
 * Start re-adds the inspector-assigned items so each is placed in a row, and the pivot's local
 * bounds are recomputed after every add. Fit keeps the row inside the topLeft–bottomRight span.
 * Touches are passed to the item hit behind the list, and a drag longer than 20 units cancels that
 * item's press.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScrollList2 : UIControl 
{
    #region PUBLIC_VARIABLES

    public List<UIControl> buttons;

    public float padding;

    public Transform topLeft;
    public Transform bottomRight;

    public Transform pivot;

    #endregion PUBLIC_VARIABLES

    #region PRIVATE_VARIABLES

    private Vector3 pivotOffset;
    private Vector3 collPoint;

    private Bounds bounds;
    private float currentX;
    private bool initialized;

    private UIControl clickedItem;

    #endregion PRIVATE_VARIABLES

    void Start()
    {
        // This flag must be set before the loop so AddItem positions each item; calls made before
        // Start only parent and store the item.
        initialized = true;
        List<UIControl> arr = buttons;
        // The field gets a fresh list so AddItem can rebuild it while the loop walks the old list,
        // without adding entries twice.
        buttons = new List<UIControl>();
        foreach(UIControl item in arr)
        {
            AddItem(item);
        }

        Fit();
    }

    public void AddItem(UIControl _item)
    {
        if(initialized)
        {
            Bounds itemBounds = TRN2Utils.GetLocalBounds(_item.gameObject);
            _item.transform.parent = pivot;

            _item.transform.localPosition = new Vector3(currentX, 0, 0);
            _item.transform.localScale = Vector3.one;
            // currentX moves on by the item's width plus padding. For example, widths 2 and 3 with
            // padding 0.5 put the items at x=0 and x=2.5 and leave currentX at 6.
            currentX += itemBounds.size.x + padding;
            buttons.Add(_item);

            bounds = TRN2Utils.GetLocalBounds(pivot.gameObject);
        }
        else
        {
            _item.transform.parent = pivot;
            buttons.Add(_item);
        }
    }

    public void Fit()
    {
        Vector3 newPos = pivot.position;
        // When the content is narrower than the span, its left edge (bounds.min.x) is aligned to
        // topLeft. Otherwise the pivot is clamped so the content cannot scroll past either edge.
        if (bounds.size.x < (bottomRight.position.x - topLeft.position.x))
        {
            newPos.x = topLeft.position.x - bounds.min.x;
        }
        else
        {
            newPos.x = Mathf.Clamp(newPos.x, (bottomRight.position.x - bounds.size.x) - bounds.min.x, (topLeft.position.x + bounds.size.x) - bounds.max.x);
        }
        newPos.y = transform.position.y;

        pivot.position = newPos;
    }

    public void MovePivotTo(float newPos)
    {
        pivot.localPosition = new Vector3(newPos, 0, 0);
    }

    #region PRIVATE_METHODS

    void OnDrawGizmosSelected()
    {        
        if (pivot != null)
        {
            Gizmos.color = Color.red;
            Gizmos.matrix = pivot.localToWorldMatrix;
            // The bounds are in the pivot's local space, so the gizmo matrix is set to the pivot's
            // transform and reset afterwards.
            Gizmos.DrawWireCube(bounds.center, bounds.size);
            Gizmos.matrix = Matrix4x4.identity;
        }
    }

    #endregion PRIVATE_METHODS

    #region BUTTON

    UIControl GetCollidedItem(InputManager.TouchCollision _collisionInfo)
    {
        Camera inputCamera = _collisionInfo.touchInfo.inputManager.camera;

        RaycastHit[] arrCollisions = Physics.RaycastAll(_collisionInfo.touchRay, Mathf.Infinity, inputCamera.cullingMask);

        System.Array.Sort(arrCollisions, (RaycastHit hit1, RaycastHit hit2) =>
                                            {
                                                return (hit1.point - inputCamera.transform.position).sqrMagnitude.CompareTo((hit2.point - inputCamera.transform.position).sqrMagnitude);
                                            });


        // Hits are sorted nearest first and the nearest one is skipped. The second-nearest
        // collider's UIControl is returned, and with fewer than two hits there is no item.
        if (arrCollisions.Length > 1)
        {
            return arrCollisions[1].collider.GetComponent<UIControl>();
        }

        return null;
    }

    public int GetIndex(UIControl _button)
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            if (buttons[i] == _button)
            {
                return i;
            }
        }
        // Returns -1 when the button is not in the list.
        return -1;
    }

    #endregion BUTTON

    #region CONTROLS

    public override void OnTouchDown(InputManager.TouchCollision _collisionInfo)
    {
        // The stored offset lets OnTouchMoved keep the pivot at the same distance from this
        // control while the drag goes on.
        pivotOffset = pivot.position - transform.position;
        collPoint = _collisionInfo.touchInfo.collPoint;
        clickedItem = GetCollidedItem(_collisionInfo);
        if(clickedItem != null)
        {
            clickedItem.OnTouchDown(_collisionInfo);
        }
    }

    public override void OnTouchMoved(InputManager.TouchCollision _collisionInfo)
    {
        Vector3 newPos = pivot.position;
        newPos = _collisionInfo.touchInfo.collPoint + _collisionInfo.touchInfo.uicontrol.relativeHitPosition + pivotOffset;
        pivot.position = newPos;


        if(clickedItem!=null)
        {

            float delta = (_collisionInfo.touchInfo.collPoint - collPoint).sqrMagnitude;
            // delta is a squared distance, so 400 means the touch has moved more than 20 units
            // from where it went down. The press becomes a scroll and the item is cancelled.
            if(delta > 400)
            {
                clickedItem.OnTouchCancelled();
                clickedItem = null;
            }
        }
        // The dragged position is clamped by Fit after every move.
        Fit();
    }

    public override void OnTouchUp(InputManager.TouchCollision _collisionInfo)
    {
        if (clickedItem != null)
        {
            clickedItem.OnTouchUp(_collisionInfo);
        }
    }

    public override void OnTouchCancelled()
    {
        if (clickedItem != null)
        {
            clickedItem.OnTouchCancelled();
        }
    }

    #endregion CONTROLS
}
