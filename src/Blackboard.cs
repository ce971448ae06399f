/*
 * Holds the game state that survives scene loads: the save game, the data definitions, the two gas
 * meters, the race being set up and the asynchronous match. Awake keeps the first instance and
 * destroys any later copy, then Load fills everything in, each definition read from the data
 * folder first and from Resources otherwise. gameParams has to be loaded before the gas meters are
 * set, since it supplies their cells and recharging speed. RaceConfig is filled in before a race,
 * and CPUCars resizes itself to nCars. Save writes the save game back, and AskForIntersital counts
 * calls to space out interstitial ads.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class Blackboard : MonoBehaviour {
	public enum ScenarioType {
		F1,
		DIRT,
		WATER
	}

	public enum GameMode {
		Career,
		// The classic menu's championship: a career race by another name.
		Championship = Career,
		TimeTrial,
		VsAsynch
	}

	public enum StageState {
		Locked,
		Unlocked
	}

	public enum Team {
		Red,
		Blue,
		Green,
		Yellow
	}

	public class AssynchMatchInfo {
		public Match match;
		public User user;
	}

	[Serializable]
	public class RaceConfig {
		[Serializable]
		public class CPUSettings {
			public float speed;
			public float accel;
			public float stiffness;
			public string name;
			public Dictionary<string, int> carConfig;

			public CPUSettings() {
			}

			public CPUSettings(float _speed, float _accel, float _stiffness) {
				speed = _speed;
				accel = _accel;
				stiffness = _stiffness;
			}

			/// <summary>
			/// True only when speed, accel and stiffness are each at most the other's, with
			/// Mathf.Approximately letting nearly equal floats pass. It compares the three values
			/// one by one and is not a full ordering: (0.4, 0.6, 0.5) against (0.5, 0.5, 0.5) is
			/// false either way round.
			/// </summary>
			public bool LessEqual(CPUSettings _other) {
				return (speed <= _other.speed || Mathf.Approximately(speed, _other.speed))
					&& (accel <= _other.accel || Mathf.Approximately(accel, _other.accel))
					&& (stiffness <= _other.stiffness || Mathf.Approximately(stiffness, _other.stiffness));
			}
		}

		[Serializable]
		public class CareerSettings {
			public bool ignoreCareerSettings;
			public int tier;
			public TierNode.ItemType tierItem;
			public int raceIdx;

			public void Set(int _tier, TierNode.ItemType _tierItem, int _raceIdx) {
				// Setting a career race always turns ignoreCareerSettings off.
				ignoreCareerSettings = false;
				tier = _tier;
				tierItem = _tierItem;
				raceIdx = _raceIdx;
			}
		}

		[Serializable]
		public class HandicapSettings {
			public int targetCPU;
			public float handicapOffset;
			public float hardPathOffset;
			public float minHandicap = -0.3f;
			public float maxHandicap = 0.3f;
		}

		public int circuitIdx;
		public bool mirror;
		public int nLaps = 2;
		public int nCars = 8;
		public GameMode gameMode = GameMode.Career;
		public CPUSettings cpuSettings = new CPUSettings(0.5f, 0.5f, 0.5f);
		public HandicapSettings handicapSettings = new HandicapSettings();
		public CareerSettings careerSettings = new CareerSettings();

		/// <summary>
		/// Starts empty and is rebuilt by the CPUCars getter whenever its length no longer matches
		/// nCars.
		/// </summary>
		CPUSettings[] cpuCars = new CPUSettings[0];

		// One entry per CPU car (every car but the player's), following nCars.
		public CPUSettings[] CPUCars {
			get {
				// On a size mismatch, entries are kept by index, extra slots get default
				// CPUSettings and the tail is dropped when shrinking. With nCars 8 there are 7
				// entries, and nCars 0 or 1 gives an empty array. Otherwise the same array comes
				// back, so edits to its entries persist.
				if (cpuCars.Length != Mathf.Max(0, nCars - 1)) {
					CPUSettings[] cars = new CPUSettings[Mathf.Max(0, nCars - 1)];
					for (int i = 0; i < cars.Length; i++) {
						cars[i] = i < cpuCars.Length ? cpuCars[i] : new CPUSettings();
					}
					cpuCars = cars;
				}
				return cpuCars;
			}
		}

		public void Set(int _circuitIdx, bool _mirror, int _nLaps, int _nCars, GameMode _gameMode) {
			circuitIdx = _circuitIdx;
			mirror = _mirror;
			nLaps = _nLaps;
			nCars = _nCars;
			gameMode = _gameMode;
			// Emptying the array makes the next CPUCars read build only default entries, dropping
			// the CPU settings of the previous race.
			cpuCars = new CPUSettings[0];
		}
	}

	public static Blackboard Instance;

	public static string[] trackPaths = { "track_F1_01", "track_F1_02", "track_F1_03", "track_DIRT_01", "track_WATER_01" };

	public Fader fader;
	public GameObject characterInfoPopUpPrefab;
	public GameObject gachaPopUp;
	public GameObject matchInfoPopUp;

	[HideInInspector] public SaveGame saveGame;
	[HideInInspector] public GameParams gameParams;
	[HideInInspector] public CareerDef careerDef;
	[HideInInspector] public VehicleSpecs vehicleSpecs;
	[HideInInspector] public StagesDef stagesDef;
	[HideInInspector] public StagesDef2 stagesDef2;
	[HideInInspector] public GasMeter gasMeter;
	[HideInInspector] public GasMeter multiplayerGasMeter;
	[HideInInspector] public RaceConfig raceConfig = new RaceConfig();
	[HideInInspector] public AssynchMatchInfo assynchMatchInfo = new AssynchMatchInfo();

	int sessions;

	void Awake() {
		// A later Blackboard destroys its own object and returns before Load, so the first
		// instance keeps its loaded state.
		if (Instance != null && Instance != this) {
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
		Load();
	}

	void OnDestroy() {
		// Only the current instance clears the static, so destroying a duplicate does not null the
		// surviving one.
		if (Instance == this) {
			Instance = null;
		}
	}

	public void Load() {
		saveGame = DataStore.Load<SaveGame>(DataStore.persistentDataPath + "/savegame.json");
		// DataStore.Load gives null when the file is missing or unreadable, and the game then
		// starts from a new SaveGame.
		if (saveGame == null) {
			saveGame = new SaveGame();
		}
		gameParams = LoadData<GameParams>("gameParams");
		careerDef = LoadData<CareerDef>("careerDef");
		vehicleSpecs = LoadData<VehicleSpecs>("vehicleSpecs");
		stagesDef = LoadData<StagesDef>("stagesDef");
		stagesDef2 = LoadData<StagesDef2>("stagesDef2");

		// The meters come from the save game and get their type, cells and speed from gameParams,
		// which must already be loaded.
		gasMeter = saveGame.gasMeter;
		gasMeter.Set(GasMeter.GasMeterType.Normal, gameParams.fuelCells, gameParams.rechargingSpeed);
		multiplayerGasMeter = saveGame.multiplayerGasMeter;
		multiplayerGasMeter.Set(GasMeter.GasMeterType.Multiplayer, gameParams.multiplayerFuelCells, gameParams.multiplayerRechargingSpeed);

		LocalizationManager.getInstance().LoadLanguage(saveGame.gameConfig.language);
	}

	// The copy that Splash saved in the data folder wins over the one shipped in Resources.
	T LoadData<T>(string _name) where T : class {
		T data = DataStore.Load<T>(DataStore.persistentDataPath + "/" + _name + ".json");
		if (data == null) {
			// Fallback: the text asset of the same name in Resources, deserialized with Json.NET.
			data = JsonConvert.DeserializeObject<T>(((TextAsset)Resources.Load(_name)).text);
		}
		return data;
	}

	public void Save() {
		DataStore.Save<SaveGame>(saveGame, DataStore.persistentDataPath + "/savegame.json");
	}

	public void AskForIntersital() {
		sessions++;
		// sessions grows on every call, even with ads off. A sessionsPerAd of zero or less
		// disables ads, which also keeps the modulo below from dividing by zero.
		if (gameParams.remotelyDisabledAds || saveGame.IapDisabledAds || gameParams.sessionsPerAd <= 0) {
			return;
		}
		// With sessionsPerAd 3, the ad shows on calls 3, 6, 9 and so on.
		if (sessions % gameParams.sessionsPerAd == 0) {
			MyAdsManager.Instance.ShowAds(eMyAdsTypes.INTERSTITIAL);
		}
	}
}
