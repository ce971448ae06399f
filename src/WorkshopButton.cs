/*
 * Refresh rebuilds Parts from the save game and the vehicle specs and then updates the marker.
 * Update polls the two saved money values every frame and calls Refresh whenever either differs
 * from the values seen at the last Refresh. Contains, both GetNParts and GetCategoryWithMostParts
 * read only the list from the last Refresh; they never recount.
 */
using System.Collections.Generic;
using UnityEngine;

// The top bar's spanner: counts the parts the player can buy now (not owned, of an unlocked tier, and paid by the coins or
// diamonds saved) and shows their number on its marker.
public class WorkshopButton : MonoBehaviour {
	public BoundingBoxButton button;
	public GameObject marker;
	public BravoText markerText;

	/// <summary>
	/// Null until Start's first Refresh, so the queries below throw if called before then.
	/// </summary>
	public List<StateWorkshopParts.Item> Parts;

	static readonly Blackboard.ScenarioType[] categories = { Blackboard.ScenarioType.F1, Blackboard.ScenarioType.DIRT, Blackboard.ScenarioType.WATER };

	/// <summary>
	/// The money and money2 seen at the last Refresh. Update compares against them, and Refresh
	/// overwrites them before it counts.
	/// </summary>
	int money = -1;
	int money2 = -1;

	void Start() {
		Refresh();
	}

	// Counts again when the money changes (races, pop-ups and packs change it without telling).
	void Update() {
		SaveGame saveGame = Blackboard.Instance.saveGame;
		if (saveGame.money != money || saveGame.money2 != money2) {
			Refresh();
		}
	}

	public void Refresh() {
		SaveGame saveGame = Blackboard.Instance.saveGame;
		VehicleSpecs specs = Blackboard.Instance.vehicleSpecs;
		// Parts whose first level needs a higher tier than this are left out.
		int highestTier = saveGame.careerProgression.GetHighestTier();
		money = saveGame.money;
		money2 = saveGame.money2;

		Parts = new List<StateWorkshopParts.Item>();
		foreach (Blackboard.ScenarioType category in categories) {
			// Passing true adds the common parts to each of the three categories. A common part is
			// therefore checked three times, each time against that category's own part status.
			List<string> partNames = VehicleSpecs.GetAttributes(category, true);
			// Decal colours are chosen, not bought
			partNames.Remove("decalColor");
			foreach (string partName in partNames) {
				for (int i = 0; i < specs.GetSize(category, partName); i++) {
					// Level 0 means not owned, as in PartSpec.GetLevel, so any owned part is
					// skipped however far it is upgraded.
					if (saveGame.vehiclePartsStatus.Get(category, partName, i).level != 0) {
						continue;
					}
					// The first level holds the price of the first purchase; a part with no levels
					// would throw here.
					VehicleSpecs.PartSpec.Level level = specs.GetPartSpec(category, partName, i).levels[0];
					if (level.tier <= highestTier && CanPay(level.cost)) {
						Parts.Add(new StateWorkshopParts.Item(category, partName, i));
					}
				}
			}
		}

		marker.SetActive(Parts.Count > 0);
		markerText.SetText(Parts.Count);
	}

	bool CanPay(VehicleSpecs.Cost _cost) {
		// Example: prize1 500, prize2 0 with money 300 fails. prize1 500, prize2 20 with money 300
		// and money2 25 passes, because either currency is enough. Free parts always pass.
		if (_cost.prize1 == 0 && _cost.prize2 == 0) {
			return true;
		}
		return (_cost.prize1 > 0 && money >= _cost.prize1) || (_cost.prize2 > 0 && money2 >= _cost.prize2);
	}

	public bool Contains(Blackboard.ScenarioType _category, string _partName, int _idx) {
		foreach (StateWorkshopParts.Item item in Parts) {
			if (item.category == _category && item.partName == _partName && item.partIdx == _idx) {
				return true;
			}
		}
		return false;
	}

	public int GetNParts(Blackboard.ScenarioType _category) {
		int n = 0;
		foreach (StateWorkshopParts.Item item in Parts) {
			if (item.category == _category) {
				n++;
			}
		}
		return n;
	}

	public int GetNParts(Blackboard.ScenarioType _category, string _partName) {
		int n = 0;
		foreach (StateWorkshopParts.Item item in Parts) {
			if (item.category == _category && item.partName == _partName) {
				n++;
			}
		}
		return n;
	}

	public Blackboard.ScenarioType GetCategoryWithMostParts() {
		Blackboard.ScenarioType best = categories[0];
		foreach (Blackboard.ScenarioType category in categories) {
			// A category replaces the current best only with strictly more parts, so ties keep the
			// earlier one in F1, DIRT, WATER order, and with no parts at all the result is F1.
			if (GetNParts(category) > GetNParts(best)) {
				best = category;
			}
		}
		return best;
	}
}
