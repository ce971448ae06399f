/*
 * Holds the player's persistent state as plain public fields and nested classes. Lookups by index
 * or key grow their tables on demand: GetTierProgression, SelectedPart.GetParts,
 * VehiclePartsStatus.Get and Stage each create default entries for anything unseen rather than
 * fail. Times are kept as DateTime ticks in long fields, and 0 means no date.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SaveGame {
	public class TutorialInfo {
		// Start and Controls are the same step: the first race, where TutorialControls starts the countdown instead of RaceState.
		public enum MaintutorialState {
			Start,
			/// <summary>
			/// Because Controls shares the value 0 with Start, the following names are numbered
			/// RacingSeries 1, Shop 2, End 3 and Done 4.
			/// </summary>
			Controls = Start,
			RacingSeries,
			Shop,
			End,
			Done
		}

		public MaintutorialState mainTutorialState = MaintutorialState.Start;
	}

	public class GameConfig {
		public enum ControlType {
			TOUCH,
			VIRTUAL_WHELL,
			KEYBOARD,
			AI
		}

		public enum WheelPosition {
			Left,
			Right
		}

		public enum WheelSize {
			Big,
			Small
		}

		public ControlType controlType = ControlType.TOUCH;
		public WheelPosition wheelPosition = WheelPosition.Right;
		public WheelSize wheelSize = WheelSize.Big;
		public float musicVolume = 0.7f;
		public float fxVolume = 1f;
		public SystemLanguage language = SystemLanguage.English;
	}

	public class CareerProgression {
		public enum Tier {
			Tier1,
			Tier2,
			Tier3
		}

		public class TierProgression {
			public class CategoryProgression {
				public int raceSeriesStage;
				public int bossStage;
			}

			public bool locked;
			public CategoryProgression f1BossStage = new CategoryProgression();
			public CategoryProgression offroadBossStage = new CategoryProgression();
			public CategoryProgression boatBossStage = new CategoryProgression();

			/// <summary>
			/// DIRT maps to offroad and WATER to boat; every other category maps to f1.
			/// </summary>
			public CategoryProgression Get(Blackboard.ScenarioType _category) {
				switch (_category) {
				case Blackboard.ScenarioType.DIRT: return offroadBossStage;
				case Blackboard.ScenarioType.WATER: return boatBossStage;
				default: return f1BossStage;
				}
			}
		}

		public class DailyRacesInfo {
			public int dailyRaceIndex;
			public long dayStart;

			// The next time the daily races restart (gameParams.dailyRacesStartTime, every day).
			public DateTime GetDateForNextDay() {
				GameParams gp = Blackboard.Instance.gameParams;
				// For example, with a 9:30 start at 10:00 now, today 9:30 has passed, so the
				// result is tomorrow 9:30; at 8:00 it is today 9:30.
				DateTime next = DateTime.Today.AddHours(gp.dailyRacesStartTimeHour).AddMinutes(gp.dailyRacesStartTimeMinutes);
				if (next <= DateTime.Now) {
					next = next.AddDays(1);
				}
				return next;
			}

			public int GetRaceIndex() {
				// The start of the current day is the latest restart not after now. For example,
				// at 8:00 with a 9:30 start, that is yesterday 9:30. A value that differs from the
				// stored one means a new day has begun, so the count restarts at 0.
				long currentDayStart = GetDateForNextDay().AddDays(-1).Ticks;
				if (currentDayStart != dayStart) {
					dayStart = currentDayStart;
					dailyRaceIndex = 0;
				}
				return dailyRaceIndex;
			}

			public void Increase() {
				// Resets a stale day first; without this, the increment would go to the old day's
				// count and then be wiped by the next GetRaceIndex.
				GetRaceIndex();
				dailyRaceIndex++;
			}
		}

		public List<TierProgression> tiers = new List<TierProgression>();
		public DailyRacesInfo dailyRacesInfo = new DailyRacesInfo();

		// Tiers are added as the career asks for them; only the first starts unlocked.
		public TierProgression GetTierProgression(int _tier) {
			// For example, asking for tier 2 on an empty list adds three entries: tier 0 unlocked
			// and tiers 1 and 2 locked.
			while (tiers.Count <= _tier) {
				TierProgression tp = new TierProgression();
				tp.locked = tiers.Count > 0;
				tiers.Add(tp);
			}
			return tiers[_tier];
		}

		public TierProgression GetTierProgression(Tier _tier) {
			return GetTierProgression((int)_tier);
		}

		/// <summary>
		/// Returns the index of the last unlocked tier, even when earlier ones are locked, and
		/// returns 0 for an empty list.
		/// </summary>
		public int GetHighestTier() {
			int highest = 0;
			for (int i = 0; i < tiers.Count; i++) {
				if (!tiers[i].locked) {
					highest = i;
				}
			}
			return highest;
		}
	}

	public class SelectedPart {
		public Dictionary<string, Dictionary<string, int>> parts = new Dictionary<string, Dictionary<string, int>>();

		// Every attribute of the category, 0 (the default part) unless chosen.
		public Dictionary<string, int> GetParts(Blackboard.ScenarioType _category) {
			string key = VehicleSpecs.CategoryToStr(_category);
			Dictionary<string, int> p;
			if (!parts.TryGetValue(key, out p)) {
				p = new Dictionary<string, int>();
				parts[key] = p;
			}
			// Fills only the attributes missing from the stored dictionary. The stored dictionary
			// itself is returned, so writes to it, as in Set, persist.
			foreach (string attribute in VehicleSpecs.GetAttributes(_category, true)) {
				if (!p.ContainsKey(attribute)) {
					p[attribute] = 0;
				}
			}
			return p;
		}

		public int Get(Blackboard.ScenarioType _category, string _part) {
			// _part must be a key of that dictionary; otherwise the indexer throws
			// KeyNotFoundException.
			return GetParts(_category)[_part];
		}

		public void Set(Blackboard.ScenarioType _category, string _part, int _idx) {
			GetParts(_category)[_part] = _idx;
		}
	}

	public class VehiclePartsStatus {
		public class Status {
			public int level;
			public long deliveryDate;

			public bool IsBeingDelivered() {
				// Pending only while deliveryDate is set and still ahead of the current local time
				// in ticks.
				return deliveryDate != 0 && DateTime.Now.Ticks < deliveryDate;
			}

			// The level in use: one being delivered does not count yet.
			public int GetLevel() {
				// For example, level 3 with a delivery still pending counts as level 2.
				return IsBeingDelivered() ? level - 1 : level;
			}
		}

		public class DeliveryInfo {
			public string category;
			public string carPart;
			public string carPartIdx;
			public DateTime deliveryDate;
		}

		// category -> part -> index -> status; the default part (index 0) is owned from the start.
		public Dictionary<string, Dictionary<string, Dictionary<int, Status>>> statuses = new Dictionary<string, Dictionary<string, Dictionary<int, Status>>>();

		public Status Get(string _category, string _part, int _idx) {
			Dictionary<string, Dictionary<int, Status>> category;
			if (!statuses.TryGetValue(_category, out category)) {
				category = new Dictionary<string, Dictionary<int, Status>>();
				statuses[_category] = category;
			}
			Dictionary<int, Status> part;
			if (!category.TryGetValue(_part, out part)) {
				part = new Dictionary<int, Status>();
				category[_part] = part;
			}
			Status status;
			if (!part.TryGetValue(_idx, out status)) {
				status = new Status();
				// Creating the entry here means Get never returns null; index 0 starts at level 1
				// and other indices at 0.
				status.level = _idx == 0 ? 1 : 0;
				part[_idx] = status;
			}
			return status;
		}

		public Status Get(Blackboard.ScenarioType _category, string _part, int _idx) {
			return Get(VehicleSpecs.CategoryToStr(_category), _part, _idx);
		}

		// Every part whose delivery is pending (DeliveryManager hands each over when its date passes).
		public List<DeliveryInfo> GetPartsNotifications() {
			List<DeliveryInfo> list = new List<DeliveryInfo>();
			foreach (KeyValuePair<string, Dictionary<string, Dictionary<int, Status>>> category in statuses) {
				foreach (KeyValuePair<string, Dictionary<int, Status>> part in category.Value) {
					foreach (KeyValuePair<int, Status> status in part.Value) {
						// Tests only deliveryDate != 0, unlike IsBeingDelivered, so a status whose
						// date has passed is still listed while its deliveryDate stays nonzero.
						if (status.Value.deliveryDate != 0) {
							DeliveryInfo info = new DeliveryInfo();
							info.category = category.Key;
							info.carPart = part.Key;
							info.carPartIdx = status.Key.ToString();
							info.deliveryDate = new DateTime(status.Value.deliveryDate);
							list.Add(info);
						}
					}
				}
			}
			return list;
		}
	}

	public class StageInfo {
		public Blackboard.StageState state = Blackboard.StageState.Unlocked;
	}

	public TutorialInfo tutorialInfo = new TutorialInfo();
	public GameConfig gameConfig = new GameConfig();
	public CareerProgression careerProgression = new CareerProgression();
	public SelectedPart selectedPart = new SelectedPart();
	public VehiclePartsStatus vehiclePartsStatus = new VehiclePartsStatus();
	public List<StageInfo> stages = new List<StageInfo>();
	public GasMeter gasMeter = new GasMeter();
	public GasMeter multiplayerGasMeter = new GasMeter();

	public int money = 500;
	public int money2 = 10;
	public Blackboard.Team team;
	public int gachaUses;
	public int gachaFreeRounds;
	public int upgragesCount;
	public int nAffordableItems;
	public int nTimesFuelPopUpShown;
	public bool dailyRacesEnabled;
	public bool multiplayerEnabled;
	public bool IapDisabledAds;
	public string parseUser;
	public string careerURL = string.Empty;
	public string vehicleSpecsURL = string.Empty;

	public StageInfo Stage(int _idx) {
		// Pads the list with Unlocked entries up to _idx, so any non-negative index is valid.
		while (stages.Count <= _idx) {
			stages.Add(new StageInfo());
		}
		return stages[_idx];
	}
}
