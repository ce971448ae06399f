/*
 * Drives a tutorial overlay that highlights one target control. Every frame it projects the target
 * collider's box onto the tutorial's plane and hands the resulting bounds to a touch-forwarding
 * overlay control and to a pointer. SetTarget chooses the target, or clears it when given a null
 * control, and Update does nothing while no collider is set. Awake raises the popup minimum
 * priority and switches off the scene's delivery manager and new-parts checker, and OnDestroy
 * undoes both. The static helpers dim or restore whole transform subtrees and toggle their
 * colliders, which the per-feature tutorial scripts use to leave a chosen button usable.
 */
using UnityEngine;

public class Tutorial : MonoBehaviour 
{
	public Camera tutorialCamera;
	public TutorialUIControl tutorialUIControl;
	public TutorialPointer tutorialPointer;
	public RectangleMarker rectangleMarker;
	public Collider blocker;

	private Camera targetCamera;
	private GameObject targetCollider;
	private BoxCollider targetBoxCollider;

	void Awake()
	{
		// Character popups shown through ShowCharacterPopUp pass this same priority of 10.
		TRN2PopUpManager.Instance.SetMinPriority(10);

		DeliveryManager deliveryManager = GameObject.FindObjectOfType<DeliveryManager>();
		if (deliveryManager != null)
		{
			deliveryManager.enabled = false;
		}

		NewPartsChecker newPartsChecker = GameObject.FindObjectOfType<NewPartsChecker>();
		if (newPartsChecker != null)
		{
			newPartsChecker.enabled = false;
		}
	}

	void OnDestroy()
	{
		// Instance is only used after Instantiated() reports true.
		if (TRN2PopUpManager.Instantiated())
		{
			TRN2PopUpManager.Instance.SetMinPriority(0);
		}

		DeliveryManager deliveryManager = GameObject.FindObjectOfType<DeliveryManager>();
		if (deliveryManager != null)
		{
			deliveryManager.enabled = true;
		}
		
		NewPartsChecker newPartsChecker = GameObject.FindObjectOfType<NewPartsChecker>();
		if (newPartsChecker != null)
		{
			newPartsChecker.enabled = true;
		}
	}

	/// <summary>
	/// A null control clears the target and hides the pointer. Otherwise the camera and collider
	/// are dereferenced, so both must be non-null. A collider without a BoxCollider leaves
	/// targetBoxCollider null, and Update then falls back to GetLocalBounds.
	/// </summary>
	public void SetTarget(Camera _targetCamera, UIControl _targetUIControl, GameObject _targetCollider)
	{
		if (_targetUIControl == null)
		{
			targetCollider = null;
			tutorialUIControl.SetUIControl(null, null);
			tutorialPointer.gameObject.SetActive(false);
		}
		else
		{
			// Tests the control's layer bit in the culling mask: layer 8 checks bit 256, and a
			// zero result only logs a warning without stopping the setup.
			if ((_targetCamera.cullingMask & (1 << _targetUIControl.gameObject.layer)) == 0)
			{
				Debug.LogWarning("The camera assigned is not watching the UIcontrol");
			}

			targetCamera = _targetCamera;
			targetCollider = _targetCollider;
			targetBoxCollider = _targetCollider.GetComponent<BoxCollider>();
			tutorialUIControl.SetUIControl(_targetCamera, _targetUIControl);
			tutorialPointer.gameObject.SetActive(true);
		}
	}

	void Update()
	{
		if (targetCollider != null)
		{
			// BoxCollider center and size are in the collider's local space, which matches the
			// TransformPoint calls below.
			Bounds colliderBounds = targetBoxCollider != null
				? new Bounds(targetBoxCollider.center, targetBoxCollider.size)
				: TRN2Utils.GetLocalBounds(targetCollider);
			
			Transform targetTransform = targetCollider.transform;
			
			// The eight local box corners are turned into world points, so a rotated or scaled
			// target still yields its full extent.
			Vector3[] points = 
			{
				targetTransform.TransformPoint(new Vector3(colliderBounds.min.x, colliderBounds.min.y, colliderBounds.min.z)),
				targetTransform.TransformPoint(new Vector3(colliderBounds.min.x, colliderBounds.min.y, colliderBounds.max.z)),
				targetTransform.TransformPoint(new Vector3(colliderBounds.min.x, colliderBounds.max.y, colliderBounds.min.z)),
				targetTransform.TransformPoint(new Vector3(colliderBounds.min.x, colliderBounds.max.y, colliderBounds.max.z)),
				targetTransform.TransformPoint(new Vector3(colliderBounds.max.x, colliderBounds.min.y, colliderBounds.min.z)),
				targetTransform.TransformPoint(new Vector3(colliderBounds.max.x, colliderBounds.min.y, colliderBounds.max.z)),
				targetTransform.TransformPoint(new Vector3(colliderBounds.max.x, colliderBounds.max.y, colliderBounds.min.z)),
				targetTransform.TransformPoint(new Vector3(colliderBounds.max.x, colliderBounds.max.y, colliderBounds.max.z))
			};
			
			// Min and max start inverted so that the first projected point sets both of them.
			Vector3 normalizedMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 normalizedMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			
			foreach (Vector3 point in points)
			{
				// Each corner is passed with both cameras and the plane through this object along
				// its forward; the per-axis min and max of the results form the highlight box.
				Vector3 normalizedPos = TRN2Utils.GetTargetOnPlaneFromCamera(
					targetCamera,
					tutorialCamera,
					new Plane(this.transform.forward, this.transform.position),
					point
				);
				
				normalizedMin.Set(Mathf.Min(normalizedMin.x, normalizedPos.x), Mathf.Min(normalizedMin.y, normalizedPos.y), Mathf.Min(normalizedMin.z, normalizedPos.z));
				normalizedMax.Set(Mathf.Max(normalizedMax.x, normalizedPos.x), Mathf.Max(normalizedMax.y, normalizedPos.y), Mathf.Max(normalizedMax.z, normalizedPos.z));
			}

			colliderBounds.center = Vector3.zero;
			colliderBounds.SetMinMax(normalizedMin, normalizedMax);

			tutorialUIControl.SetBounds(colliderBounds);
			tutorialPointer.SetBounds(colliderBounds);
		}
	}

	/// <summary>
	/// Restores alpha 1, which also turns the colliders in the subtree back on.
	/// </summary>
	public static void Enable(Transform _t)
	{
		ChangeButtonAlpha(_t, 1f);
	}

	/// <summary>
	/// Dims to alpha 0.35. Because ChangeButtonAlpha enables colliders only at exactly 1, this also
	/// disables every collider in the subtree.
	/// </summary>
	public static void Disable(Transform _t)
	{
		ChangeButtonAlpha(_t, 0.35f);
	}

	/// <summary>
	/// Dims the whole bar and restores one item. It then re-enables the bar's own collider, which
	/// the dimming turned off, while the bar's other children stay without theirs.
	/// </summary>
	public static void Disable(MenuBottomBar _menuBottomBar, GameObject _item)
	{
		Disable(_menuBottomBar.transform);
		Tutorial.Enable(_item.transform);

		_menuBottomBar.collider.enabled = true;
	}
	
	/// <summary>
	/// Recolors the first matching component, checked in this order: exSprite; EasyFontTextMesh
	/// (top, bottom and outline colors); exSpriteBorder; then a renderer whose shader name starts
	/// with the MatCap prefix. RGB is kept and only alpha changes. It then sets the collider state
	/// and recurses into every child.
	/// </summary>
	static private void ChangeButtonAlpha(Transform _transform, float _alpha)
	{
        exSprite sprite = _transform.GetComponent<exSprite>();
		if (sprite != null)
		{
			sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, _alpha);
		}
		else 
		{
			EasyFontTextMesh label = _transform.GetComponent<EasyFontTextMesh>();
			if (label != null)
			{
				label.FontColorTop = new Color(label.FontColorTop.r, label.FontColorTop.g, label.FontColorTop.b, _alpha);
				label.FontColorBottom = new Color(label.FontColorBottom.r, label.FontColorBottom.g, label.FontColorBottom.b, _alpha);
				label.OutlineColor = new Color(label.OutlineColor.r, label.OutlineColor.g, label.OutlineColor.b, _alpha);
			}
			else
			{
                exSpriteBorder spriteBorder = _transform.GetComponent<exSpriteBorder>();
				if (spriteBorder != null)
				{
					spriteBorder.color = new Color(spriteBorder.color.r, spriteBorder.color.g, spriteBorder.color.b, _alpha);
				}
				else if (_transform.renderer != null && _transform.renderer.sharedMaterial.shader.name.StartsWith("Bravo/MatCap/MatCap Diffuse"))
				{
					Color color = _transform.renderer.material.GetColor("_Color");
					_transform.renderer.sharedMaterial.SetColor("_Color", new Color(color.r, color.g, color.b, _alpha));
				}
			}
		}

		// This is an exact comparison: only alpha 1 enables the collider, so 0.35 disables it.
		if (_transform.collider != null)
		{
			_transform.collider.enabled = _alpha == 1;
		}

		foreach (Transform child in _transform)
		{
			ChangeButtonAlpha(child, _alpha);
		}
	}

	public void ShowCharacterPopUp(CharacterPopUp.Character _character, string _text, TRN2PopUp.OnPopUpDismissed _onPopUpDismissed)
	{
		// Clears the target first so the pointer is hidden while the popup is up.
		SetTarget(null, null, null);
		CharacterPopUp.ShowCharacterTutorialPopUp(_character, _text, _onPopUpDismissed, 10);
	}

	/// <summary>
	/// Parents the menu camera controller under _parent with no rotation, 300 units along the
	/// parent's forward, on the named layer. NameToLayer gives -1 for an unknown name.
	/// </summary>
	public void SetMenuCamera(MenuCameraController menuCameraController, Transform _parent, string _layer)
	{
		menuCameraController.transform.parent = _parent;
		menuCameraController.transform.localRotation = Quaternion.identity;
		menuCameraController.transform.localPosition = Vector3.forward * 300f;
		menuCameraController.gameObject.layer = LayerMask.NameToLayer(_layer);
	}

	/// <summary>
	/// Inserts a new pivot between _t and its parent, copying _t's position, rotation and scale. It
	/// then reparents _t under the pivot without moving it in the world and returns the pivot.
	/// </summary>
	static public Transform CreateDummy(Transform _t)
	{
		Transform pivot = new GameObject(_t.name + "_pivot").transform;
		pivot.position = _t.position;
		pivot.rotation = _t.rotation;
		pivot.localScale = _t.localScale;
		pivot.parent = _t.parent;

		_t.parent = pivot;
		return pivot;
	}
}
