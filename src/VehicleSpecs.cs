/*
 * Each vehicle category's purchasable parts, with the upgrade levels and costs of each part.
 * Lookups go by strings: a category enum becomes a field name through its position in
 * categoryNames, and a part name is read as a field through reflection. A part name that is a
 * CommonSpecs field is always read from `common`, whatever the category; any other is read from
 * that category's own spec object. GetAttributes lists the same field names, so renaming or adding
 * a public field changes both the names callers get and the names GetParts accepts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

// The parts of each vehicle (Resources/vehicleSpecs.json). The field names of CarSpecs, BoatSpecs and CommonSpecs are the part names.
public class VehicleSpecs {
	/// <summary>
	/// WorkshopButton.CanPay checks prize1 against SaveGame.money and prize2 against money2; both
	/// zero counts as free.
	/// </summary>
	public class Cost {
		public int prize1;
		public int prize2;
		public int delay;
		public int skip;
	}

	public class PartSpec {
		public class Level {
			public float speed;
			public float acceleration;
			public float handling;
			public int tier;
			public Cost cost;
		}

		public string name;
		public List<Level> levels;

		// Level 1 is the first one bought; 0 (not owned) gives the first level's values too.
		public Level GetLevel(int _level) {
			// With 3 levels: _level 0 and 1 give levels[0], 3 gives levels[2], and 5 is clamped to
			// levels[2], so asking above the top never throws.
			return levels[Mathf.Clamp(_level - 1, 0, levels.Count - 1)];
		}
	}

	public class CarSpecs {
		public List<PartSpec> chassis;
		public List<PartSpec> engine;
		public List<PartSpec> wheel;
		public List<PartSpec> spoiler;
		public List<PartSpec> skin;
		public List<PartSpec> decal;
		public List<PartSpec> decalColor;
	}

	public class BoatSpecs {
		public List<PartSpec> chassis;
		public List<PartSpec> engine;
		public List<PartSpec> blade;
		public List<PartSpec> spoiler;
		public List<PartSpec> decal;
		public List<PartSpec> decalColor;
	}

	// Shared by every vehicle.
	public class CommonSpecs {
		public List<PartSpec> skinColor;
		public List<PartSpec> spoilerColor;
		public List<PartSpec> neon;
		public List<PartSpec> skid;
	}

	public CarSpecs f1;
	public CarSpecs offroad;
	public BoatSpecs boat;
	public CommonSpecs common;

	static readonly string[] categoryNames = { "f1", "offroad", "boat" };

	public static string CategoryToStr(Blackboard.ScenarioType _category) {
		// The enum's integer value is the index into categoryNames, so ScenarioType values 0, 1
		// and 2 must keep the order f1, offroad, boat; any other value throws
		// IndexOutOfRangeException.
		return categoryNames[(int)_category];
	}

	public static Blackboard.ScenarioType StrToCategory(string _category) {
		// An unknown string does not throw here: IndexOf gives -1, which is cast to a ScenarioType
		// of -1.
		return (Blackboard.ScenarioType)Array.IndexOf(categoryNames, _category);
	}

	static List<string> FieldNames(Type _type) {
		List<string> names = new List<string>();
		// GetFields with no flags returns only public instance fields, so every public field added
		// to a spec class becomes a part name.
		foreach (FieldInfo field in _type.GetFields()) {
			names.Add(field.Name);
		}
		return names;
	}

	public static string[] GetCommonAttributes() {
		return FieldNames(typeof(CommonSpecs)).ToArray();
	}

	public static List<string> GetAttributes(Blackboard.ScenarioType _category, bool _includeCommon) {
		// Every category other than WATER uses the CarSpecs names, so F1 and DIRT share the same
		// list.
		List<string> attributes = FieldNames(_category == Blackboard.ScenarioType.WATER ? typeof(BoatSpecs) : typeof(CarSpecs));
		if (_includeCommon) {
			attributes.AddRange(GetCommonAttributes());
		}
		return attributes;
	}

	List<PartSpec> GetParts(string _category, string _part) {
		// Example: ("boat", "neon") reads common.neon, and ("boat", "blade") reads boat.blade. A
		// part name in both CommonSpecs and a category class would always resolve to common. An
		// unknown category or part makes GetField return null, and the call on it throws
		// NullReferenceException.
		object specs = Array.IndexOf(GetCommonAttributes(), _part) != -1 ? common : GetType().GetField(_category).GetValue(this);
		return (List<PartSpec>)specs.GetType().GetField(_part).GetValue(specs);
	}

	public PartSpec GetPartSpec(Blackboard.ScenarioType _category, string _part, int _idx) {
		// An _idx outside the list throws ArgumentOutOfRangeException.
		return GetParts(CategoryToStr(_category), _part)[_idx];
	}

	public int GetSize(Blackboard.ScenarioType _category, string _part) {
		return GetSize(CategoryToStr(_category), _part);
	}

	public int GetSize(string _category, string _part) {
		return GetParts(_category, _part).Count;
	}
}
