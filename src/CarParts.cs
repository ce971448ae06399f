/*
 * Builds F1 and offroad cars from a parts dictionary and lays out their parts. CreateCar makes an
 * empty object named after the category, adds CarParts and sets the common parts. It stores the
 * skin before setting the chassis, because SetChassis repaints each new chassis with the stored
 * skin. Wheels are replaced one by one and put at fixed positions, and GetLayout gives each part's
 * place and size, with larger wheels for DIRT.
 */
using System.Collections.Generic;
using UnityEngine;

// F1 and offroad cars: chassis (with its skin), engine, four wheels (front left, front right, rear left, rear right), spoiler, decal.
public class CarParts : VehicleParts {
	public GameObject[] wheels = new GameObject[4];

	/// <summary>
	/// Same order as wheels: x of ±0.8 is the side, z of +1.2 the front axle and -1.2 the rear.
	/// </summary>
	static readonly Vector3[] wheelPositions = {
		new Vector3(-0.8f, 0.35f, 1.2f), new Vector3(0.8f, 0.35f, 1.2f), new Vector3(-0.8f, 0.35f, -1.2f), new Vector3(0.8f, 0.35f, -1.2f)
	};

	int skin;

	public static GameObject CreateCar(Blackboard.ScenarioType _category, Dictionary<string, int> _parts) {
		GameObject car = new GameObject(_category.ToString());
		CarParts carParts = car.AddComponent<CarParts>();
		carParts.SetCommonParts(_category, _parts);
		// Must come before SetChassis, which applies this stored skin.
		carParts.skin = Get(_parts, "skin");
		carParts.SetChassis(Get(_parts, "chassis"));
		carParts.SetEngine(Get(_parts, "engine"));
		carParts.SetWheels(Get(_parts, "wheel"));
		carParts.SetSpoiler(Get(_parts, "spoiler"));
		carParts.SetDecal(Get(_parts, "decal"));
		return car;
	}

	public override void SetChassis(int _idx) {
		base.SetChassis(_idx);
		// A replaced chassis gets the current skin painted again.
		SetSkin(skin);
	}

	// The skin is the chassis' paint job: its texture from Resources/skins/<category>.
	public void SetSkin(int _idx) {
		skin = _idx;
		// The material name records the skin index.
		chassis.renderer.material.name = "skin_" + _idx;
		chassis.renderer.material.mainTexture = (Texture)Resources.Load("skins/" + VehicleSpecs.CategoryToStr(category) + "/skin_" + _idx, typeof(Texture));
	}

	public void SetWheels(int _idx) {
		for (int i = 0; i < wheels.Length; i++) {
			wheels[i] = ReplacePart(wheels[i], "wheel", _idx);
			// Each replaced wheel is placed at its slot's fixed position.
			wheels[i].transform.localPosition = wheelPositions[i];
		}
	}

	protected override void GetLayout(string _part, out Vector3 _position, out Vector3 _size) {
		// DIRT wheels are 0.9 high and long, the others 0.7; the width stays 0.3.
		float wheelSize = category == Blackboard.ScenarioType.DIRT ? 0.9f : 0.7f;
		switch (_part) {
		case "chassis":	_position = new Vector3(0f, 0.45f, 0f);		_size = new Vector3(1.4f, 0.5f, 3.8f);		break;
		case "engine":	_position = new Vector3(0f, 0.85f, -0.9f);	_size = new Vector3(0.7f, 0.4f, 0.8f);		break;
		case "spoiler":	_position = new Vector3(0f, 1.05f, -1.8f);	_size = new Vector3(1.5f, 0.1f, 0.4f);		break;
		case "decal":	_position = new Vector3(0f, 0.71f, 0.5f);	_size = new Vector3(0.8f, 0.02f, 1.2f);		break;
		case "wheel":	_position = Vector3.zero;					_size = new Vector3(0.3f, wheelSize, wheelSize);	break;
		// Any other part takes the base class layout.
		default:		base.GetLayout(_part, out _position, out _size);									break;
		}
	}
}
