/*
 * Shows one career tier at a time and lets the player swipe between tiers by dragging the camera.
 * A drag moves the camera with damping, and on release a horizontal shift of more than 0.04 steps
 * the tier by one. SetTier swaps which TierNode is shown and listened to and stores its center,
 * which Update eases the camera toward whenever no drag is active.
 */
using UnityEngine;

public class CareerMap : UIControl
{
    public TierNode[] tierNodes;
    public Camera cam;
    public Camera menuCam;
    public Transform menuTierPivot;

    public delegate void OnItemClicked(int _tier, Blackboard.ScenarioType _category, TierNode.ItemType _item, Transform _transform);
    public event OnItemClicked onItemClicked;
    public delegate void OnTierChanged(int _tier);
    public event OnTierChanged onTierChanged;

    /// <summary>
    /// -1 means no tier is set yet, so Start picks tier 0 only if nothing called SetTier earlier.
    /// </summary>
    int currentTier = -1;
    Vector3 collPointLocal;
    Vector3 camPos;
    bool moving = false;
    /// <summary>
    /// Drag damping: after each move the camera keeps only 10% of its offset from the drag start,
    /// so a 1.0 unit drag shifts it about 0.1.
    /// </summary>
    float k = 0.9f;
    public AudioClip unlockedCharacter;

    void Start()
    {
        if (currentTier == -1)
            SetTier(0, true);
    }

    public override void OnTouchDown(InputManager.TouchCollision _collisionInfo)
    {
        collPointLocal = transform.InverseTransformPoint(_collisionInfo.touchInfo.collPoint);
        camPos = cam.transform.position;
        moving = true;
    }

    public override void OnTouchMoved(InputManager.TouchCollision _collisionInfo)
    {
        // The grabbed point's current world position minus where the finger now hits; moving the
        // camera by this keeps the grabbed point under the finger.
        Vector3 moveVector = transform.TransformPoint(collPointLocal) - _collisionInfo.touchInfo.collPoint;
        cam.transform.position = cam.transform.position + moveVector;

        cam.transform.position = cam.transform.position - (cam.transform.position - camPos) * k;
    }

    public override void OnTouchUp(InputManager.TouchCollision _collisionInfo)
    {
        OnTouchCancelled();
    }

    public override void OnTouchCancelled()
    {
        moving = false;
        Vector3 position = cam.transform.position;

        // Drags of 0.04 or less keep the tier, and Update eases the camera back.
        if (Mathf.Abs(position.x - camPos.x) > 0.04f)
        {
            if (cam.transform.position.x > camPos.x)
            {
                // Clamping means swiping past the last tier just re-selects it.
                SetTier(Mathf.Clamp(currentTier + 1, 0, tierNodes.Length - 1), false);
            }
            else
            {
                SetTier(Mathf.Clamp(currentTier - 1, 0, tierNodes.Length - 1), false);
            }
        }
    }

    public void SetTier(int _tier, bool inmediate)
    {
        foreach (TierNode node in tierNodes)
            node.gameObject.SetActive(false);

        if (currentTier != -1)
            tierNodes[currentTier].onItemClicked -= OnTierItemClicked;

        currentTier = _tier;

        tierNodes[currentTier].onItemClicked += OnTierItemClicked;
        // A locked tier stays hidden but still becomes current.
        tierNodes[currentTier].gameObject.SetActive(!Blackboard.Instance.saveGame.careerProgression.GetTierProgression(currentTier).locked);
        tierNodes[currentTier].Refresh();

        if (onTierChanged != null)
            onTierChanged(currentTier);

        tierPos = tierNodes[currentTier].GetCenter();

        if (inmediate)
            cam.transform.position = GetCameraPos();
    }

	/// <summary>
	/// Written by SetTier and read by GetCameraPos, so SetTier must run before the camera is
	/// positioned.
	/// </summary>
	Vector3 tierPos;

	/// <summary>
	/// Casts the menu pivot's screen point through cam onto the tier's horizontal plane, then
	/// shifts the camera so that hit point lands on the tier center.
	/// </summary>
	Vector3 GetCameraPos()
	{
		//Screen pos for pivot
        Vector2 screenPos = menuCam.WorldToScreenPoint(menuTierPivot.position);

		// Ray to current camera pivot
        Ray ray = cam.ScreenPointToRay(screenPos);

        // Plane on tier transform
        Plane plane = new Plane(Vector3.up, tierPos);

        // Raycast to know the center point in the new camera offset
        float dist;
        plane.Raycast(ray, out dist);
        Vector3 localCenter = ray.GetPoint(dist);

		// Set camera pos to center to the centerpoint of the tier
        Vector3 moveVect = tierPos - localCenter;
        moveVect.y = 0;

        DebugDrawer.Instance.DrawPoint(localCenter, Color.red);
        DebugDrawer.Instance.DrawPoint(tierPos, Color.green);

        return cam.transform.position + moveVect;
    }
    
    void OnTierItemClicked(Blackboard.ScenarioType _category, TierNode.ItemType _item, Transform _transform)
    {
        if (onItemClicked != null)
            onItemClicked(currentTier, _category, _item, _transform);
    }

    void Update()
    {
        if (!moving)
        {
            // Closes 10 * deltaTime of the remaining gap each frame, about a sixth at 60 fps.
            cam.transform.position = cam.transform.position + (GetCameraPos() - cam.transform.position) * 10 * Time.deltaTime;
        }
    }
}
