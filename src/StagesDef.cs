using System;
using System.Collections.Generic;

// The classic menu's stages (Resources/stagesDef.json): each a circuit of one of the tracks in Blackboard.trackPaths.
public class StagesDef {
	public enum SceneId {
		F1_01,
		F1_02,
		F1_03,
		DIRT_01,
		WATER_01
	}

	public class Stage {
		public SceneId scene;
		public int circuitIndex;
		public bool mirrored;
	}

	public List<Stage> stages;
}
