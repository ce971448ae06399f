using System;

// The career's stages per category (Resources/stagesDef2.json): the track scene to load and the circuit in it.
public class StagesDef2 {
	public class StageDef {
		public string scene;
		public int circuitIndex;
	}

	public StageDef[] f1;
	public StageDef[] offroad;
	public StageDef[] boat;

	public StageDef GetStage(Blackboard.ScenarioType _category, int _stage) {
		switch (_category) {
		case Blackboard.ScenarioType.DIRT: return offroad[_stage];
		case Blackboard.ScenarioType.WATER: return boat[_stage];
		default: return f1[_stage];
		}
	}
}
