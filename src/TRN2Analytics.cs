/*
 * Turns each game event into one text line for AnalyticsManager.LogEvent: the public methods only
 * pick the event name and its values, and Log joins them. Categories are written through
 * VehicleSpecs.CategoryToStr, race results as Won or Lost, and currencies as Coins or Diamonds.
 */
using System;

// The game's analytics events, logged through AnalyticsManager as "Event:value:value".
public static class TRN2Analytics {
	static void Log(string _event, params object[] _values) {
		string e = _event;
		foreach (object value in _values) {
			// Each value is written with its ToString, and a null value leaves an empty field.
			// With no values the event name is sent alone, as for MultiplayerRaceComplete.
			e += ":" + value;
		}
		AnalyticsManager.LogEvent(e);
	}

	static string Result(bool _won) {
		return _won ? "Won" : "Lost";
	}

	static string Currency(bool _coins) {
		return _coins ? "Coins" : "Diamonds";
	}

	public static void LogRaceCompleteEvent(Blackboard.ScenarioType _category, bool _won) {
		Log("RaceComplete", VehicleSpecs.CategoryToStr(_category), Result(_won));
	}

	public static void LogBossRaceCompleteEvent(Blackboard.ScenarioType _category, bool _won, int _controlType) {
		// Casting the int to the enum writes its member name. An int with no member is written as
		// its number.
		Log("BossRaceComplete", VehicleSpecs.CategoryToStr(_category), Result(_won), (SaveGame.GameConfig.ControlType)_controlType);
	}

	public static void LogDailyRaceCompleteEvent(Blackboard.ScenarioType _category, bool _won, int _controlType) {
		Log("DailyRaceComplete", VehicleSpecs.CategoryToStr(_category), Result(_won), (SaveGame.GameConfig.ControlType)_controlType);
	}

	public static void LogMultiplayerRaceCompleteEvent() {
		Log("MultiplayerRaceComplete");
	}

	public static void LogUpgradePurchasedEvent(Blackboard.ScenarioType _category, string _part, int _idx, bool _coins) {
		Log("UpgradePurchased", VehicleSpecs.CategoryToStr(_category), _part, _idx, Currency(_coins));
	}

	public static void LogCustomizationPurchasedEvent(Blackboard.ScenarioType _category, string _part, int _idx, bool _coins) {
		Log("CustomizationPurchased", VehicleSpecs.CategoryToStr(_category), _part, _idx, Currency(_coins));
	}

	public static void LogPrizeMachineUsedEvent() {
		Log("PrizeMachineUsed");
	}

	public static void LogFuelRefillEvent(string _meterType) {
		Log("FuelRefill", _meterType);
	}

	public static void LogIAPCompleteEvent(string _product) {
		Log("IAPComplete", _product);
	}

	public static void LogFacebookLoginEvent() {
		Log("FacebookLogin");
	}

	public static void LogPictureShareEvent(string _category) {
		Log("PictureShare", _category);
	}

	public static void LogTutorialEvent(string _step) {
		Log("Tutorial", _step);
	}
}
