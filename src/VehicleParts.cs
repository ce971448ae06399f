using System.Collections.Generic;
using UnityEngine;

// A car or boat of the menus built from its parts: each part is a child object (a box: its mesh and renderer) named after the part and
// its index; switching a part replaces that child. Colours come from TRN2Utils.colorsArray / neonColorsArray, decals from Resources/decals.
public class VehicleParts : MonoBehaviour {
	public Blackboard.ScenarioType category;
	public int neon;
	public int skid;

	public GameObject chassis;
	public GameObject engine;
	public GameObject spoiler;
	public GameObject decal;

	protected int skinColor;
	protected int spoilerColor;
	protected int decalColor;

	/// <summary>
	/// The new cube has a fresh material, so the stored colour is reapplied.
	/// </summary>
	public virtual void SetChassis(int _idx) {
		chassis = ReplacePart(chassis, "chassis", _idx);
		Paint(chassis, TRN2Utils.colorsArray[skinColor]);
	}

	public void SetEngine(int _idx) {
		engine = ReplacePart(engine, "engine", _idx);
	}

	public void SetSpoiler(int _idx) {
		spoiler = ReplacePart(spoiler, "spoiler", _idx);
		Paint(spoiler, TRN2Utils.colorsArray[spoilerColor]);
	}

	// Decal 0 is none.
	public void SetDecal(int _idx) {
		decal = ReplacePart(decal, "decal", _idx);
		// Decal 0 is still built and painted, just hidden.
		decal.SetActive(_idx != 0);
		// Tries decal_N, then decal_Nt; when neither exists the texture is null.
		decal.renderer.material.mainTexture = (Texture)(Resources.Load("decals/decal_" + _idx, typeof(Texture)) ?? Resources.Load("decals/decal_" + _idx + "t", typeof(Texture)));
		Paint(decal, TRN2Utils.colorsArray[decalColor]);
	}

	public void SetSkinColor(int _idx) {
		skinColor = _idx;
		// The chassis must already be built, or Paint gets null.
		Paint(chassis, TRN2Utils.colorsArray[_idx]);
	}

	public void SetSpoilerColor(int _idx) {
		spoilerColor = _idx;
		Paint(spoiler, TRN2Utils.colorsArray[_idx]);
	}

	public void SetDecalColor(int _idx) {
		decalColor = _idx;
		Paint(decal, TRN2Utils.colorsArray[_idx]);
	}

	// The neon lights and skid marks are drawn by the menu (shadows, skid marks) and the car preview from these indices.
	public void SetNeonColor(int _idx) {
		neon = _idx;
	}

	public void SetSkidColor(int _idx) {
		skid = _idx;
	}

	// Where each part sits and its size, in the vehicle's space.
	protected virtual void GetLayout(string _part, out Vector3 _position, out Vector3 _size) {
		_position = Vector3.zero;
		_size = Vector3.one;
	}

	protected GameObject ReplacePart(GameObject _old, string _part, int _idx) {
		Vector3 position, size;
		GetLayout(_part, out position, out size);
		if (_old != null) {
			// Destroy runs at the end of the frame, so the old part is detached now to stop it
			// counting as a child during this frame.
			_old.transform.parent = null;
			Destroy(_old);
		}

		GameObject part = GameObject.CreatePrimitive(PrimitiveType.Cube);
		part.name = _part + "_" + _idx;
		// CreatePrimitive adds a collider. It is removed at once because menu parts need none.
		DestroyImmediate(part.collider);
		// Copying the layer keeps the parts visible to cameras that render the vehicle's layer.
		part.layer = gameObject.layer;
		part.transform.parent = transform;
		part.transform.localPosition = position;
		part.transform.localRotation = Quaternion.identity;
		part.transform.localScale = size;
		return part;
	}

	protected void Paint(GameObject _part, Color _color) {
		_part.renderer.material.SetColor("_Color", _color);
	}

	// Sets the colours and the neon/skid indices from a parts dictionary (before the parts are built, which paint themselves).
	protected void SetCommonParts(Blackboard.ScenarioType _category, Dictionary<string, int> _parts) {
		category = _category;
		skinColor = Get(_parts, "skinColor");
		spoilerColor = Get(_parts, "spoilerColor");
		decalColor = Get(_parts, "decalColor");
		neon = Get(_parts, "neon");
		skid = Get(_parts, "skid");
	}

	protected static int Get(Dictionary<string, int> _parts, string _part) {
		int idx;
		// A missing key gives 0.
		return _parts.TryGetValue(_part, out idx) ? idx : 0;
	}
}
