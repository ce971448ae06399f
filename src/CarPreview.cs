using System.Collections.Generic;
using UnityEngine;

// A turning car of the pop-ups (boss, match info, prize machine), built from a parts dictionary, with its neon lights and skid marks if asked.
public class CarPreview : MonoBehaviour {
	public float rotationSpeed = 30f;

	GameObject car;

	public void Set(Blackboard.ScenarioType _category, Dictionary<string, int> _parts, bool _showNeon, bool _showSkid) {
		if (car != null) {
			Destroy(car);
		}

		car = TRN2Utils.CreateCar(_category, _parts, false);
		car.transform.parent = transform;
		car.transform.localPosition = Vector3.zero;
		car.transform.localRotation = Quaternion.identity;
		car.transform.localScale = Vector3.one;

		VehicleParts parts = car.GetComponent<VehicleParts>();
		if (_showNeon) {
			AddPlate("neon", new Vector3(2f, 0.01f, 4.4f), TRN2Utils.neonColorsArray[parts.neon]).AddComponent<FlashColorEffect>().Set(TRN2Utils.neonColorsArray[parts.neon]);
		}
		if (_showSkid && _category != Blackboard.ScenarioType.WATER) {
			AddPlate("skid", new Vector3(1.8f, 0.01f, 6f), TRN2Utils.colorsArray[parts.skid]).transform.localPosition = new Vector3(0f, 0.01f, -4f);
		}
	}

	// A flat coloured plate under the car.
	GameObject AddPlate(string _name, Vector3 _size, Color _color) {
		GameObject plate = new GameObject(_name);
		plate.AddComponent<MeshRenderer>().material.SetColor("_Color", _color);
		plate.transform.parent = car.transform;
		plate.transform.localPosition = Vector3.zero;
		plate.transform.localRotation = Quaternion.identity;
		plate.transform.localScale = _size;
		return plate;
	}

	void Update() {
		transform.Rotate(Vector3.up * Time.deltaTime * rotationSpeed, Space.Self);
	}
}
