using System;

// The career (Resources/careerDef.json): per tier, for each category (F1, DIRT, WATER in that order) a ladder of race sets and the bosses.
public class CareerDef {
	public class Circuit {
		public int stage;
		public bool mirrored;
	}

	public class LadderRace {
		public class RaceSet {
			public Circuit[] circuits;
			public Blackboard.RaceConfig.CPUSettings cpuSettings;
			public int reward;
			public int reward2;
		}

		public RaceSet[] races;
	}

	public class BossRace {
		public class Race {
			public Circuit circuit;
			public Blackboard.RaceConfig.CPUSettings cpuSettings;
			public int reward;
			public int reward2;
		}

		public Race[] races;
	}

	public class Tier {
		public class TierRaces {
			public LadderRace ladderRaces;
			public BossRace bossRaces;
		}

		public TierRaces[] tierRaces;
		public int dailyRacesReward;
		public int multiplayerReward;
	}

	public Tier[] tier;
}
