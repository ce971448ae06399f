/*
 * Builds a boat as a new GameObject named after the WATER scenario type and carrying a BoatParts
 * component. CreateBoat sets the common parts first, then the chassis, engine, blade, spoiler and
 * decal, each from its key in the parts dictionary. GetLayout gives each of those five parts a
 * fixed position and size, and passes any other part name to the base layout.
 */
using System.Collections.Generic;
using UnityEngine;

// Boats: chassis (hull), engine, blade (propeller), spoiler, decal.
public class BoatParts : VehicleParts {
	public GameObject blade;

	public static GameObject CreateBoat(Dictionary<string, int> _parts) {
		GameObject boat = new GameObject(Blackboard.ScenarioType.WATER.ToString());
		BoatParts boatParts = boat.AddComponent<BoatParts>();
		boatParts.SetCommonParts(Blackboard.ScenarioType.WATER, _parts);
		boatParts.SetChassis(Get(_parts, "chassis"));
		boatParts.SetEngine(Get(_parts, "engine"));
		boatParts.SetBlade(Get(_parts, "blade"));
		boatParts.SetSpoiler(Get(_parts, "spoiler"));
		boatParts.SetDecal(Get(_parts, "decal"));
		return boat;
	}

	public void SetBlade(int _idx) {
		// The current blade is handed to ReplacePart and the result is stored, so the next call
		// works on the part now in place.
		blade = ReplacePart(blade, "blade", _idx);
	}

	protected override void GetLayout(string _part, out Vector3 _position, out Vector3 _size) {
		switch (_part) {
		case "chassis":	_position = new Vector3(0f, 0.3f, 0f);		_size = new Vector3(1.4f, 0.6f, 3.6f);		break;
		case "engine":	_position = new Vector3(0f, 0.75f, -1.5f);	_size = new Vector3(0.6f, 0.6f, 0.6f);		break;
		// The hull spans z from -1.8 to 1.8 (size 3.6, centred at 0), so the blade at -2.0 sits
		// 0.2 behind its stern and low, at 0.1.
		case "blade":	_position = new Vector3(0f, 0.1f, -2.0f);	_size = new Vector3(0.4f, 0.4f, 0.1f);		break;
		case "spoiler":	_position = new Vector3(0f, 0.95f, -1.2f);	_size = new Vector3(1.2f, 0.1f, 0.3f);		break;
		case "decal":	_position = new Vector3(0f, 0.61f, 0.5f);	_size = new Vector3(0.8f, 0.02f, 1.2f);		break;
		default:		base.GetLayout(_part, out _position, out _size);									break;
		}
	}
}
