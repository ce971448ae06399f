/*
 * Holds tunable numbers with their defaults: fuel cells and recharge rates for normal and
 * multiplayer races, refill and ad settings, amounts for two kinds of store packs, the daily
 * races' start time, gacha price and chances, in-race rewards and how many bosses unlock the daily
 * and multiplayer modes.
 */
using System;

// Tunables: shipped in Resources/gameParams.json, updated from the remote tweaks by Splash and kept in the data folder.
public class GameParams {
	public class InGameRewards {
		public float nitro = 10f;
		public float nitroChainMult = 1.5f;
		public float overtake = 5f;
		public float drift = 2f;
	}

	public float rechargingSpeed = 600f;
	public int fuelCells = 5;
	public float multiplayerRechargingSpeed = 1200f;
	public int multiplayerFuelCells = 3;
	public bool refillCostByIAP;
	public int refillCostInDiamonds = 10;
	public bool remotelyDisabledAds;
	public int sessionsPerAd = 3;

	public int bestCoinsValue = 2;
	public int bestDiamondsValue = 2;
	public int coinspack0 = 1000;
	public int coinspack1 = 2500;
	public int coinspack2 = 6000;
	public int coinspack3 = 15000;
	public int coinspack4 = 40000;
	public int coins2pack0 = 20;
	public int coins2pack1 = 50;
	public int coins2pack2 = 120;
	public int coins2pack3 = 300;
	public int coins2pack4 = 800;

	public int dailyRacesStartTimeHour = 9;
	public int dailyRacesStartTimeMinutes = 0;

	public int gachaMachinePrice = 5;
	public int[] gachaRewardSequence = { 1, 0, 4 };
	/// <summary>
	/// The five default chances add up to 1 (0.3 + 0.25 + 0.2 + 0.15 + 0.1).
	/// </summary>
	public float[] gachaDefaultChances = { 0.3f, 0.25f, 0.2f, 0.15f, 0.1f };

	/// <summary>
	/// Built with its own defaults, so a new GameParams never has a null inGameRewards.
	/// </summary>
	public InGameRewards inGameRewards = new InGameRewards();

	public int numBossesToUnlockDailyRaces = 2;
	public int numBossesToUnlockMultiplayer = 3;
	public bool useNewMatchMakingMode;

	// Store pack ids are named like the fields that hold their amounts.
	public int getPackQuantity(string _id) {
		switch (_id) {
		case "coinspack0": return coinspack0;
		case "coinspack1": return coinspack1;
		case "coinspack2": return coinspack2;
		case "coinspack3": return coinspack3;
		case "coinspack4": return coinspack4;
		case "coins2pack0": return coins2pack0;
		case "coins2pack1": return coins2pack1;
		case "coins2pack2": return coins2pack2;
		case "coins2pack3": return coins2pack3;
		case "coins2pack4": return coins2pack4;
		}
		// Any id not matched above, null included, gives 0.
		return 0;
	}
}
