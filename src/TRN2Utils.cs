/*
 * Static helpers shared by menus and races, most of them reading the game's state through
 * Blackboard.Instance. Pop-ups are instantiated from Resources prefabs, and timed actions run as
 * coroutines on a MonoBehaviour the caller gives. A race car is built by CreateCar and given
 * physics by AddRaceComponents. GetCarSpecs then sums the owned levels of its pieces, and SetupCar
 * turns those sums into top speed, torque, drag, steering and grip; FindBestPiece weighs upgrades
 * with the same sums. The scene loaders set raceConfig before calling SceneLoader, so the loaded
 * track finds its circuit, laps and mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class TRN2Utils {
	// Pop-up prefabs registered by the host under these Resources paths
	const string infoPopUpPath = "popups/InfoPopUp";
	const string loadingPopUpPath = "popups/LoadingPopUp";
	const string miniLoadingPopUpPath = "popups/MiniLoadingPopUp";
	/// <summary>
	/// Indexed by ShowCoinsPopUp's money type: 0 opens the coins prefab and 1 the diamonds prefab.
	/// Any other value throws.
	/// </summary>
	static readonly string[] coinsPopUpPaths = { "popups/CoinsPopUpCoins", "popups/CoinsPopUpDiamonds" };
	/// <summary>
	/// Seconds after which ShowInfoPopUpTime closes its pop-up as discarded.
	/// </summary>
	const float infoPopUpTime = 10f;

	// Race car physics
	const float carMass = 1000f;
	/// <summary>
	/// Sets the wheel colliders' size, the centre of gravity's height and the suspension travel,
	/// and turns push force into wheel torque in SetupCar.
	/// </summary>
	const float wheelRadius = 0.4f;
	/// <summary>
	/// SetupCar maps the 0..1 speed spec into this range, and the 0..1 acceleration spec into the
	/// next one.
	/// </summary>
	const float minTopSpeed = 25f;
	const float maxTopSpeed = 55f;
	const float minAcceleration = 4f;
	const float maxAcceleration = 12f;
	const int multiplayerLaps = 2;
	const int classicLaps = 3;

	/// <summary>
	/// Menu scene to return to when a multiplayer match awaits the opponent's turn. It is kept
	/// across scene loads because it is static.
	/// </summary>
	static string multiplayerMenuScene = "main_menu";
	static bool multiplayerFromClassicMenu;

	public static Color[] colorsArray = {
		Color256(255, 255, 255), Color256(30, 30, 30), Color256(220, 40, 40), Color256(255, 140, 0), Color256(255, 220, 0),
		Color256(60, 200, 60), Color256(0, 160, 220), Color256(3, 120, 174), Color256(140, 60, 200), Color256(255, 105, 180)
	};

	public static Color[] neonColorsArray = {
		Color256(0, 255, 255), Color256(255, 0, 255), Color256(0, 255, 0), Color256(255, 255, 0), Color256(255, 60, 0),
		Color256(0, 120, 255), Color256(255, 0, 90), Color256(160, 0, 255), Color256(255, 255, 255), Color256(255, 150, 0)
	};

	// Pop-ups...
	public static void ShowInfoPopUp(string _key, Action _onOk) {
		// The prefab must exist under this path and carry an InfoPopUp, or this line fails.
		InfoPopUp popUp = InstantiatePopUp<InfoPopUp>(infoPopUpPath);
		// Binding _onOk.Invoke builds a delegate from _onOk at once, so a null callback fails here
		// and not when the button is pressed.
		popUp.Set(_key, _onOk.Invoke);
	}

	public static void ShowInfoPopUpTime(string _key, Action _onAccept, Action _onDiscard) {
		CharacterPopUp popUp = CharacterPopUp.ShowCharacterPopUpOKCancel(CharacterPopUp.Character.Mechanic, _key, "WATCH VIDEO", "DISCARD", _onAccept.Invoke, _onDiscard.Invoke);
		// The timer runs on the pop-up itself, so it ends with it if a button destroys the pop-up
		// first.
		DoAfterSeconds(popUp, infoPopUpTime, () => {
			// A pop-up already in its out state is going away, so it is not dismissed a second
			// time.
			if (popUp.fsm.GetCurrentState() != popUp.stateOut) {
				popUp.Dismiss(_onDiscard.Invoke);
			}
		});
	}

	public static void ShowOkCancelPopUp(string _key, Action _onOk, Action _onCancel) {
		CharacterPopUp.ShowCharacterPopUpOKCancel(CharacterPopUp.Character.Mechanic, _key, "MNU_BTN_OK", "OPTION_CANCEL", _onOk.Invoke, _onCancel.Invoke);
	}

	public static LoadingPopUp ShowLoadingPopUp(string _key) {
		// Returned so the caller can close it when the work ends.
		LoadingPopUp popUp = InstantiatePopUp<LoadingPopUp>(loadingPopUpPath);
		popUp.SetText(_key);
		return popUp;
	}

	public static LoadingPopUp ShowMiniLoadingPopUp(string _key) {
		LoadingPopUp popUp = InstantiatePopUp<LoadingPopUp>(miniLoadingPopUpPath);
		popUp.SetText(_key);
		return popUp;
	}

	public static void ShowCoinsPopUp(int _moneyType) {
		InstantiatePopUp<CoinsPopUp3>(coinsPopUpPaths[_moneyType]);
	}

	static T InstantiatePopUp<T>(string _path) where T : Component {
		// GetComponent gives null when the prefab has no T.
		return ((GameObject)UnityEngine.Object.Instantiate(Resources.Load(_path))).GetComponent<T>();
	}

	// Coroutines...
	public static void DoAfterSeconds(MonoBehaviour _owner, float _seconds, Action _action) {
		// The coroutine belongs to _owner. If _owner is destroyed or deactivated first, _action
		// never runs.
		_owner.StartCoroutine(AfterSeconds(_seconds, _action));
	}

	public static void DoOnNextFrame(MonoBehaviour _owner, Action _action) {
		_owner.StartCoroutine(OnNextFrame(_action));
	}

	static IEnumerator AfterSeconds(float _seconds, Action _action) {
		// WaitForSeconds counts scaled time, so a time scale of 0 holds the action back. The
		// pop-ups' own timers use unscaled time.
		yield return new WaitForSeconds(_seconds);
		_action();
	}

	static IEnumerator OnNextFrame(Action _action) {
		yield return null;
		_action();
	}

	/// <summary>
	/// Polls once a frame until the request ends. The texture is set only for a 2xx status and
	/// bytes that decode as an image; otherwise the target keeps its material.
	/// </summary>
	public static IEnumerator LoadImage(string _url, GameObject _target) {
		HTTP.Request request = new HTTP.Request("GET", _url);
		request.Send();
		while (!request.isDone) {
			yield return null;
		}
		if (request.exception == null && request.response.status >= 200 && request.response.status < 300) {
			// The 2x2 size is only a start: LoadImage resizes the texture to the image.
			Texture2D texture = new Texture2D(2, 2);
			if (texture.LoadImage(request.response.bytes)) {
				_target.renderer.material.mainTexture = texture;
			}
		}
	}

	// Cars...
	public static GameObject CreateCar(Blackboard.ScenarioType _category, Dictionary<string, int> _parts, bool _race) {
		// With _race false the model gets no physics, as GetThumbnail needs.
		GameObject car = _category == Blackboard.ScenarioType.WATER ? BoatParts.CreateBoat(_parts) : CarParts.CreateCar(_category, _parts);
		if (_race) {
			AddRaceComponents(car, _category);
			Blackboard.RaceConfig.CPUSettings specs = GetCarSpecs(_category, _parts);
			SetupCar(car.GetComponent<IVehicle>(), _category, specs.speed, specs.accel, specs.stiffness);
		}
		return car;
	}

	/// <summary>
	/// All parts in the saved selection start at index 0. Chassis and skin colour are clamped to
	/// their last index, so chassis 7 with five chassis gives 4; the decal is used as given.
	/// </summary>
	public static GameObject CreateCar(Blackboard.ScenarioType _category, int _chassis, int _skinColor, int _decal) {
		Dictionary<string, int> parts = new Dictionary<string, int>();
		foreach (string part in Blackboard.Instance.saveGame.selectedPart.GetParts(_category).Keys) {
			parts[part] = 0;
		}
		parts["chassis"] = Mathf.Min(_chassis, Blackboard.Instance.vehicleSpecs.GetSize(_category, "chassis") - 1);
		parts["skinColor"] = Mathf.Min(_skinColor, Blackboard.Instance.vehicleSpecs.GetSize(_category, "skinColor") - 1);
		parts["decal"] = _decal;
		return CreateCar(_category, parts, true);
	}

	public static GameObject CreateSavedCar(Blackboard.ScenarioType _category) {
		return CreateCar(_category, Blackboard.Instance.saveGame.selectedPart.GetParts(_category), true);
	}

	// Cars get wheel colliders (Vehicle) on their CarParts wheels (front left, front right, rear left, rear right); boats a plain rigidbody (SimpleCar)
	static void AddRaceComponents(GameObject _car, Blackboard.ScenarioType _category) {
		bool boat = _category == Blackboard.ScenarioType.WATER;
		BoxCollider box = _car.AddComponent<BoxCollider>();
		box.center = Vector3.up * (boat ? 0.5f : 0.6f);
		box.size = boat ? new Vector3(2.4f, 1f, 5f) : new Vector3(1.8f, 0.8f, 4f);
		// Using carMass here keeps the mass in step with the torque and drag that SetupCar derives
		// from it.
		_car.AddComponent<Rigidbody>().mass = carMass;
		_car.AddComponent<DriftMarks2>();
		if (boat) {
			_car.AddComponent<Boat>();
			_car.AddComponent<SimpleCar>();
			return;
		}

		Vehicle vehicle = _car.AddComponent<Vehicle>();
		vehicle.carSpecs = new Vehicle.CarSpecs();
		// Sets how many wheels SetupCar shares the torque between: four off-road, two otherwise.
		vehicle.carSpecs.WheelDrive = _category == Blackboard.ScenarioType.DIRT ? Vehicle.CarSpecs.WheelDriveType.All : Vehicle.CarSpecs.WheelDriveType.Rear;
		vehicle.COG = CreateChild(_car.transform, "COG", Vector3.up * wheelRadius);

		string[] names = { "FL", "FR", "RL", "RR" };
		// CarParts must list at least four wheel models in front left, front right, rear left,
		// rear right order.
		GameObject[] models = _car.GetComponent<CarParts>().wheels;
		WheelCollider[] wheels = new WheelCollider[4];
		for (int i = 0; i < 4; i++) {
			// Each collider sits at its wheel model's local position, as a direct child of the car
			// root.
			wheels[i] = CreateChild(_car.transform, "Wheel_" + names[i], models[i].transform.localPosition).gameObject.AddComponent<WheelCollider>();
			wheels[i].radius = wheelRadius;
			// The suspension travels half the wheel radius, 0.2.
			wheels[i].suspensionDistance = wheelRadius * 0.5f;
		}
		vehicle.Wheel_FL = wheels[0];
		vehicle.Wheel_FR = wheels[1];
		vehicle.Wheel_RL = wheels[2];
		vehicle.Wheel_RR = wheels[3];
		vehicle.WheelModelFL = models[0].transform;
		vehicle.WheelModelFR = models[1].transform;
		vehicle.WheelModelRL = models[2].transform;
		vehicle.WheelModelRR = models[3].transform;
	}

	static Transform CreateChild(Transform _parent, string _name, Vector3 _localPosition) {
		Transform child = new GameObject(_name).transform;
		child.parent = _parent;
		child.localPosition = _localPosition;
		child.localRotation = Quaternion.identity;
		return child;
	}

	// Specs (0..1) to driving: speed -> top speed, acceleration -> push, stiffness -> steering and grip
	public static void SetupCar(IVehicle _vehicle, Blackboard.ScenarioType _category, float _speed, float _accel, float _stiffness) {
		// Mathf.Lerp clamps its factor to 0..1, so summed specs above 1 give the top of the range.
		// A speed of 0.5 gives 40, or 32 for a boat.
		float topSpeed = Mathf.Lerp(minTopSpeed, maxTopSpeed, _speed) * (_category == Blackboard.ScenarioType.WATER ? 0.8f : 1f);
		float acceleration = Mathf.Lerp(minAcceleration, maxAcceleration, _accel);

		// Anything that is not a SimpleCar must be a Vehicle, or the cast below throws.
		SimpleCar simpleCar = _vehicle as SimpleCar;
		if (simpleCar != null) {
			simpleCar.topSpeed = topSpeed;
			simpleCar.acceleration = acceleration;
			simpleCar.turnSpeed = Mathf.Lerp(90f, 150f, _stiffness);
			simpleCar.grip = Mathf.Lerp(2f, 6f, _stiffness);
			return;
		}

		Vehicle vehicle = (Vehicle)_vehicle;
		Vehicle.CarSpecs specs = vehicle.carSpecs;
		int drivenWheels = specs.WheelDrive == Vehicle.CarSpecs.WheelDriveType.All ? 4 : 2;
		// Torque fades to nothing at top speed; drag only trims the last part of it
		specs.torqueCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(topSpeed, 0f));
		// Push force m·a times the wheel radius, shared by the driven wheels. Acceleration 8 with
		// rear drive gives 8 × 1000 × 0.4 / 2 = 1600.
		specs.torque = acceleration * carMass * wheelRadius / drivenWheels;
		// Chosen so that drag c·v² at top speed equals a tenth of the full push, 0.1·m·a.
		// Acceleration 8 and top speed 40 give 800 / 1600 = 0.5.
		specs.dragCoefficent = 0.1f * carMass * acceleration / (topSpeed * topSpeed);
		specs.maxSteerAngle = Mathf.Lerp(20f, 35f, _stiffness);
		specs.fakeTurnSpring = Mathf.Lerp(250f, 750f, _stiffness);
		foreach (WheelCollider wheel in vehicle.GetComponentsInChildren<WheelCollider>()) {
			// WheelFrictionCurve is a struct, so it is copied, changed and written back. Otherwise
			// the change would be lost.
			WheelFrictionCurve friction = wheel.sidewaysFriction;
			friction.stiffness = Mathf.Lerp(0.4f, 1f, _stiffness);
			wheel.sidewaysFriction = friction;
		}
	}

	/// <summary>
	/// Builds the saved car with one piece swapped and turns it three quarters towards the viewer.
	/// The pivot centres the model at the origin, and the caller owns it.
	/// </summary>
	public static Transform GetThumbnail(Blackboard.ScenarioType _category, string _part, int _idx, float _size) {
		Dictionary<string, int> parts = new Dictionary<string, int>(Blackboard.Instance.saveGame.selectedPart.GetParts(_category));
		parts[_part] = _idx;
		GameObject model = CreateCar(_category, parts, false);
		model.transform.rotation = Quaternion.Euler(0f, 135f, 0f);

		// Measured after the rotation, so the bounds fit the turned model.
		Bounds bounds = GetBounds(model);
		Transform pivot = new GameObject("Thumbnail_" + _part + "_" + _idx).transform;
		pivot.position = bounds.center;
		// Setting the parent keeps the model's world position, so moving the pivot to zero brings
		// the model's bounds centre to the origin.
		model.transform.parent = pivot;
		pivot.position = Vector3.zero;
		// The largest side is scaled to _size, with a divisor of at least 1. Bounds of 2 × 1 × 4.5
		// and a size of 3 give a scale of 3 / 4.5, about 0.67.
		pivot.localScale = Vector3.one * (_size / Mathf.Max(Mathf.Max(bounds.size.x, bounds.size.y), Mathf.Max(bounds.size.z, 1f)));
		return pivot;
	}

	// Specs...
	public static Blackboard.RaceConfig.CPUSettings GetCarSpecs(Blackboard.ScenarioType _category) {
		return GetCarSpecs(_category, Blackboard.Instance.saveGame.selectedPart.GetParts(_category));
	}

	/// <summary>
	/// Handling is summed into the third value, the one FindBestPiece and SetupCar read as
	/// stiffness.
	/// </summary>
	public static Blackboard.RaceConfig.CPUSettings GetCarSpecs(Blackboard.ScenarioType _category, Dictionary<string, int> _parts) {
		float speed = 0f, accel = 0f, handling = 0f;
		foreach (KeyValuePair<string, int> part in _parts) {
			if (IsCommon(part.Key)) {
				continue;
			}
			VehicleSpecs.PartSpec.Level level = GetOwnedLevel(_category, part.Key, part.Value);
			speed += level.speed;
			accel += level.acceleration;
			handling += level.handling;
		}
		return new Blackboard.RaceConfig.CPUSettings(speed, accel, handling);
	}

	// Level of a piece as the player has it (a piece not bought counts at its first level)
	static VehicleSpecs.PartSpec.Level GetOwnedLevel(Blackboard.ScenarioType _category, string _part, int _idx) {
		int level = Blackboard.Instance.saveGame.vehiclePartsStatus.Get(_category, _part, _idx).GetLevel();
		return Blackboard.Instance.vehicleSpecs.GetPartSpec(_category, _part, _idx).GetLevel(Mathf.Max(level, 1));
	}

	static bool IsCommon(string _part) {
		return Array.IndexOf(VehicleSpecs.GetCommonAttributes(), _part) != -1;
	}

	/// <summary>
	/// Upgrades are ranked on this sum, so a point of speed, acceleration or stiffness counts the
	/// same.
	/// </summary>
	static float Sum(Blackboard.RaceConfig.CPUSettings _specs) {
		return _specs.speed + _specs.accel + _specs.stiffness;
	}

	/// <summary>
	/// The first pass takes only pieces the player can pay for now, and the second runs only if it
	/// found none; it drops the money check but keeps the tier check. Among parts the largest gain
	/// wins, and on equal gains the earlier part stays. When no piece raises the specs, _idx stays
	/// -1 and _part names the first non-common part, or null if there is none.
	/// </summary>
	public static void GetBestNextPiece(Blackboard.ScenarioType _category, out string _part, out int _idx) {
		_part = null;
		_idx = -1;
		for (int pass = 0; pass < 2 && _idx == -1; pass++) {
			float bestGain = 0f;
			foreach (string part in Blackboard.Instance.saveGame.selectedPart.GetParts(_category).Keys) {
				if (IsCommon(part)) {
					continue;
				}
				_part = _part ?? part;
				int packIdx;
				float gain;
				Blackboard.RaceConfig.CPUSettings cpuData;
				int idx = FindBestPiece(_category, part, pass == 0, out packIdx, out cpuData, out gain);
				if (idx != -1 && gain > bestGain) {
					bestGain = gain;
					_part = part;
					_idx = idx;
				}
			}
		}
	}

	/// <summary>
	/// Pack 0 is paid with money and 1 with money2. _cpuData is the car's specs with that piece at
	/// its next level, or the current specs when -1 is returned.
	/// </summary>
	public static int GetBestNextPiece(Blackboard.ScenarioType _category, string _part, out int _packIdx, out Blackboard.RaceConfig.CPUSettings _cpuData) {
		float gain;
		return FindBestPiece(_category, _part, true, out _packIdx, out _cpuData, out gain);
	}

	// Piece of this part whose next level, unlocked by the tier reached (and paid with the money held), raises the car's specs most
	static int FindBestPiece(Blackboard.ScenarioType _category, string _part, bool _affordable, out int _packIdx, out Blackboard.RaceConfig.CPUSettings _cpuData, out float _gain) {
		SaveGame saveGame = Blackboard.Instance.saveGame;
		Dictionary<string, int> parts = saveGame.selectedPart.GetParts(_category);
		Blackboard.RaceConfig.CPUSettings current = GetCarSpecs(_category, parts);
		// Subtracted from the current sums below, so a candidate is weighed as replacing the piece
		// in use.
		VehicleSpecs.PartSpec.Level equipped = GetOwnedLevel(_category, _part, parts[_part]);
		int highestTier = saveGame.careerProgression.GetHighestTier();
		int best = -1;
		int bestCost = int.MaxValue;
		_packIdx = 0;
		_cpuData = current;
		_gain = 0f;

		int size = Blackboard.Instance.vehicleSpecs.GetSize(_category, _part);
		for (int i = 0; i < size; i++) {
			VehicleSpecs.PartSpec spec = Blackboard.Instance.vehicleSpecs.GetPartSpec(_category, _part, i);
			SaveGame.VehiclePartsStatus.Status status = saveGame.vehiclePartsStatus.Get(_category, _part, i);
			int level = status.GetLevel();
			// A piece owning as many levels as it has is maxed out and is skipped, as is one being
			// delivered.
			if (level >= spec.levels.Count || status.IsBeingDelivered()) {
				continue;
			}
			// A piece not bought has level 0, so its first level is the one offered.
			VehicleSpecs.PartSpec.Level next = spec.GetLevel(level + 1);
			int pack = next.cost.prize1 > 0 ? 0 : 1;
			// With both prices set, money2 pays when money cannot cover price 1 but money2 covers
			// price 2. Price 1 of 500, price 2 of 5, money 300 and money2 10 give pack 1 at cost
			// 5.
			if (pack == 0 && next.cost.prize2 > 0 && saveGame.money < next.cost.prize1 && saveGame.money2 >= next.cost.prize2) {
				pack = 1;
			}
			int cost = pack == 0 ? next.cost.prize1 : next.cost.prize2;
			if (next.tier > highestTier || (_affordable && cost > (pack == 0 ? saveGame.money : saveGame.money2))) {
				continue;
			}
			Blackboard.RaceConfig.CPUSettings specs = new Blackboard.RaceConfig.CPUSettings(
				current.speed - equipped.speed + next.speed,
				current.accel - equipped.acceleration + next.acceleration,
				current.stiffness - equipped.handling + next.handling);
			float gain = Sum(specs) - Sum(current);
			// A first candidate must gain more than 0. A later candidate with the same gain wins
			// only at a lower cost, compared as plain numbers across currencies.
			if (gain > _gain || (best != -1 && gain == _gain && cost < bestCost)) {
				best = i;
				bestCost = cost;
				_gain = gain;
				_packIdx = pack;
				_cpuData = specs;
			}
		}
		return best;
	}

	public static Dictionary<string, int> GetBossCar(int _tier, Blackboard.ScenarioType _category) {
		Dictionary<string, int> parts = new Dictionary<string, int>();
		foreach (string part in Blackboard.Instance.saveGame.selectedPart.GetParts(_category).Keys) {
			int size = Blackboard.Instance.vehicleSpecs.GetSize(_category, part);
			// For a category with enum value 1, tier 2 and four colours, the index is (6 + 1) % 4
			// = 3.
			if (IsCommon(part)) {
				// Each boss has its own colours
				parts[part] = size > 0 ? (_tier * 3 + (int)_category) % size : 0;
			} else {
				// The best piece of the boss's tier
				int best = 0;
				for (int i = 0; i < size; i++) {
					// Keeps the highest index whose first level the boss's tier unlocks, or 0 when
					// none does.
					if (Blackboard.Instance.vehicleSpecs.GetPartSpec(_category, part, i).levels[0].tier <= _tier) {
						best = i;
					}
				}
				parts[part] = best;
			}
		}
		return parts;
	}

	// Multiplayer...
	public static int GetAssynchPlayerIdx() {
		return GetAssynchPlayerIdx(Blackboard.Instance.assynchMatchInfo.match);
	}

	public static int GetAssynchPlayerIdx(Match _match) {
		// Player 0 is the match's player0 when its objectId is the logged-in user, and player 1
		// otherwise.
		return _match.player0.user.objectId == Blackboard.Instance.saveGame.parseUser ? 0 : 1;
	}

	public static int GetAssynchOpponentIdx() {
		return 1 - GetAssynchPlayerIdx();
	}

	public static void LoadNextAssynchMultiplayerScene() {
		// The menu is only remembered outside a race, so returning from a race goes back to the
		// menu the match was started from.
		if (UnityEngine.Object.FindObjectOfType(typeof(RaceState)) == null) {
			multiplayerMenuScene = Application.loadedLevelName;
			multiplayerFromClassicMenu = UnityEngine.Object.FindObjectOfType(typeof(MenuState)) != null;
		}

		Match match = Blackboard.Instance.assynchMatchInfo.match;
		string scene;
		int circuitIdx;
		switch (match.RaceState) {
		case Match.MatchState.AwaitingTurn:
			// Back to the list of matches
			if (multiplayerFromClassicMenu) {
				MenuState.jumpToMultiplayer = true;
			} else {
				MenuState2.jumpToMultiplayer = true;
			}
			SceneLoader.LoadScene(multiplayerMenuScene);
			return;
		case Match.MatchState.RecordingRaceForOpponent:
			// A new race: RaceState stores its scene and circuit in the match when it is recorded
			CareerDef.Circuit circuit = GetRandomCircuit(Blackboard.ScenarioType.F1);
			StagesDef2.StageDef stage = Blackboard.Instance.stagesDef2.GetStage(Blackboard.ScenarioType.F1, circuit.stage);
			scene = stage.scene;
			circuitIdx = stage.circuitIndex;
			break;
		default:
			// Race against the opponent's ghost or watch both ghosts
			scene = match.solvedRace.scenario;
			circuitIdx = match.solvedRace.circuitIdx;
			break;
		}
		// No mirror, two laps and VsAsynch mode. The fourth argument is the car count, as in
		// LoadCircuit.
		Blackboard.Instance.raceConfig.Set(circuitIdx, false, multiplayerLaps, 1, Blackboard.GameMode.VsAsynch);
		SceneLoader.LoadScene(scene);
	}

	// A circuit of the career's race series of the tiers reached
	static CareerDef.Circuit GetRandomCircuit(Blackboard.ScenarioType _category) {
		// Random.Range excludes its top for ints, so a highest tier of 2 draws 0, 1 or 2. The
		// category's enum value indexes tierRaces.
		int tier = UnityEngine.Random.Range(0, Blackboard.Instance.saveGame.careerProgression.GetHighestTier() + 1);
		CareerDef.LadderRace.RaceSet[] races = Blackboard.Instance.careerDef.tier[tier].tierRaces[(int)_category].ladderRaces.races;
		CareerDef.Circuit[] circuits = races[UnityEngine.Random.Range(0, races.Length)].circuits;
		return circuits[UnityEngine.Random.Range(0, circuits.Length)];
	}

	// Daily race: raceConfig is already set, the category and the circuit are drawn
	public static void LoadRandomCircuit() {
		// Draws one of the categories with enum values 0 to 2.
		Blackboard.ScenarioType category = (Blackboard.ScenarioType)UnityEngine.Random.Range(0, 3);
		CareerDef.Circuit circuit = GetRandomCircuit(category);
		StagesDef2.StageDef stage = Blackboard.Instance.stagesDef2.GetStage(category, circuit.stage);
		Blackboard.Instance.raceConfig.circuitIdx = stage.circuitIndex;
		Blackboard.Instance.raceConfig.mirror = circuit.mirrored;
		SceneLoader.LoadScene(stage.scene);
	}

	// Classic menu: a stage is a circuit of one of the tracks, with the mode and cars chosen in the menu
	public static void LoadCircuit(int _idx) {
		StagesDef.Stage stage = Blackboard.Instance.stagesDef.stages[_idx];
		Blackboard.RaceConfig raceConfig = Blackboard.Instance.raceConfig;
		raceConfig.Set(stage.circuitIndex, stage.mirrored, classicLaps, raceConfig.nCars, raceConfig.gameMode);
		// trackPaths is indexed by SceneId order. The race keeps the car count and mode chosen in
		// the menu but always runs three laps.
		SceneLoader.LoadScene(Blackboard.trackPaths[(int)stage.scene]);
	}

	public static string GetGhostPath() {
		Blackboard.RaceConfig raceConfig = Blackboard.Instance.raceConfig;
		// One ghost file per scene, circuit and direction, for example
		// ghost_<scene>_2_mirror.ghost. It uses the loaded scene's name, so call it from the race
		// scene.
		return Application.persistentDataPath + "/ghost_" + Application.loadedLevelName + "_" + raceConfig.circuitIdx + (raceConfig.mirror ? "_mirror" : string.Empty) + ".ghost";
	}

	// Objects...
	public static Bounds GetBounds(GameObject _go) {
		return Encapsulate(_go, null);
	}

	public static Bounds GetLocalBounds(GameObject _go) {
		// Renderer and collider bounds are world boxes, so local bounds enclose their corners and
		// can be larger than the model itself.
		return Encapsulate(_go, _go.transform);
	}

	// Renderer and collider bounds of the hierarchy, in world space or in the space of _space
	static Bounds Encapsulate(GameObject _go, Transform _space) {
		List<Bounds> parts = new List<Bounds>();
		foreach (Renderer r in _go.GetComponentsInChildren<Renderer>()) {
			parts.Add(r.bounds);
		}
		foreach (Collider c in _go.GetComponentsInChildren<Collider>()) {
			parts.Add(c.bounds);
		}

		// Starts inverted so that the first corner sets both ends.
		Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		foreach (Bounds b in parts) {
			for (int i = 0; i < 8; i++) {
				// The bits of i pick min or max on x, y and z, giving all eight corners. All eight
				// are needed because a rotated space can move any corner to the edge.
				Vector3 p = new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z);
				if (_space != null) {
					p = _space.InverseTransformPoint(p);
				}
				min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
				max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
			}
		}

		// With no renderers or colliders the result has zero size, at the object's position in
		// world space or at the origin in local space.
		Bounds bounds = new Bounds(_space != null ? Vector3.zero : _go.transform.position, Vector3.zero);
		if (parts.Count > 0) {
			bounds.SetMinMax(min, max);
		}
		return bounds;
	}

	/// <summary>
	/// Depth first: each child is checked, then its own subtree, before the next sibling. _parent
	/// itself is not checked, and null means no match.
	/// </summary>
	public static Transform GetChild(Transform _parent, string _name) {
		foreach (Transform child in _parent) {
			if (child.name == _name) {
				return child;
			}
			Transform found = GetChild(child, _name);
			if (found != null) {
				return found;
			}
		}
		return null;
	}

	public static void ChangeLayerRecursively(GameObject _go, int _layer) {
		_go.layer = _layer;
		// Iterating a Transform also visits inactive children, so the whole hierarchy changes
		// layer.
		foreach (Transform child in _go.transform) {
			ChangeLayerRecursively(child.gameObject, _layer);
		}
	}

	public static void DisableComponent<T>(GameObject _go) where T : Behaviour {
		T component = _go.GetComponent<T>();
		if (component != null) {
			component.enabled = false;
		}
	}

	public static void ReturnAllPoolObjects(GameObject _prefab) {
		PoolManager.ReturnAll(_prefab);
	}

	// Maths...
	public static Vector3 NullY(Vector3 _v) {
		return new Vector3(_v.x, 0f, _v.z);
	}

	// Perpendicular on the ground plane, to the left of _v
	public static Vector3 Perp(Vector3 _v) {
		return new Vector3(-_v.z, 0f, _v.x);
	}

	// Camera position, keeping its rotation and its depth to the target, that shows the target at the viewport point _vpPos
	public static Vector3 GetCameraPosToFitObj(Camera _camera, Vector2 _vpPos, Vector3 _target) {
		// The depth is the target's distance along the camera's forward axis, so the camera keeps
		// that depth. The Vector2 converts to Vector3 and the call goes to the overload below.
		return GetCameraPosToFitObj(_camera, _vpPos, _target, Vector3.Dot(_target - _camera.transform.position, _camera.transform.forward));
	}

	public static Vector3 GetCameraPosToFitObj(Camera _camera, Vector3 _vpPos, Vector3 _target, float _distance) {
		// Offset from the camera to the world point seen at that viewport spot and depth. Placing
		// the camera that far back from the target puts the target on that spot; a viewport of
		// 0.5, 0.5 puts it straight ahead.
		Vector3 offset = _camera.ViewportToWorldPoint(new Vector3(_vpPos.x, _vpPos.y, _distance)) - _camera.transform.position;
		return _target - offset;
	}

	// Point of the plane that the 2D camera shows where the 3D camera shows the target
	public static Vector3 GetTargetOnPlaneFromCamera(Camera _camera3D, Camera _camera2D, Transform _plane, Transform _target) {
		return GetTargetOnPlaneFromCamera(_camera3D, _camera2D, new Plane(_plane.forward, _plane.position), _target.position);
	}

	public static Vector3 GetTargetOnPlaneFromCamera(Camera _camera3D, Camera _camera2D, Plane _plane, Vector3 _target) {
		// The target's viewport point in the 3D camera becomes a ray through the same point of the
		// 2D camera.
		Ray ray = _camera2D.ViewportPointToRay(_camera3D.WorldToViewportPoint(_target));
		float distance;
		// The hit result is not checked: a ray parallel to the plane gives the ray's origin, and a
		// plane behind the camera gives a point behind it.
		_plane.Raycast(ray, out distance);
		return ray.GetPoint(distance);
	}

	public static Color Color256(int _r, int _g, int _b) {
		return new Color(_r / 255f, _g / 255f, _b / 255f);
	}

	// Texts...
	public static string TimeToString(float _time) {
		// An infinite time, such as no time set, shows as dashes.
		if (float.IsInfinity(_time)) {
			return "--:--.--";
		}
		int hundredths = Mathf.FloorToInt(_time * 100f);
		// Minutes are not capped at 60. For 83.456 s there are 8345 hundredths, which gives
		// 01:23.45.
		return string.Format("{0:00}:{1:00}.{2:00}", hundredths / 6000, hundredths / 100 % 60, hundredths % 100);
	}

	public static string ToOrdinal(int _n) {
		return _n + GetOrdinalSufix(_n);
	}

	public static string GetOrdinalSufix(int _n) {
		// 11, 12 and 13 end in th, as do 111 to 113, whatever their last digit.
		if (_n % 100 >= 11 && _n % 100 <= 13) {
			return "th";
		}
		switch (_n % 10) {
		case 1: return "st";
		case 2: return "nd";
		case 3: return "rd";
		default: return "th";
		}
	}

	// HUD guide: its children slide in from and out to the nearest side of the screen
	public static void CreateHUDGuideAnims(HUDGuide _guide, out GoTweenFlow _animIn, out GoTweenFlow _animOut) {
		Camera cam = _guide.fovFixer.cam;
		_animIn = new GoTweenFlow();
		_animOut = new GoTweenFlow();
		foreach (Transform child in _guide.transform) {
			Vector3 vp = cam.WorldToViewportPoint(child.position);
			// World width of the screen at the child's height and depth. Moving it that far
			// sideways takes it off screen.
			float width = (cam.ViewportToWorldPoint(new Vector3(1f, vp.y, vp.z)) - cam.ViewportToWorldPoint(new Vector3(0f, vp.y, vp.z))).magnitude;
			Vector3 home = child.localPosition;
			// The world offset is turned back into the guide's local space, since the tweens move
			// each child's local position.
			Vector3 away = _guide.transform.InverseTransformPoint(child.position + cam.transform.right * (vp.x < 0.5f ? -width : width));

			// Each child starts off screen, so the in animation has to be played for the guide to
			// show.
			child.localPosition = away;
			// All tweens are inserted at time 0, so the children move together: in over 0.5 s, and
			// out over 0.4 s.
			_animIn.insert(0f, new GoTween(child, 0.5f, new GoTweenConfig().localPosition(home).setEaseType(GoEaseType.QuintOut)));
			_animOut.insert(0f, new GoTween(child, 0.4f, new GoTweenConfig().localPosition(away).setEaseType(GoEaseType.QuadIn)));
		}
	}
}
