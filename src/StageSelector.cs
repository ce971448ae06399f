using UnityEngine;

// A stage button of the classic menu's track select: the stage's track, circuit and direction, locked or not
// (a locked stage cannot be touched).
public class StageSelector : MonoBehaviour
{
	public int stageIdx;
	public BravoText nameText;
	public GameObject lockedNode;

	public void Set(StagesDef.Stage _stage, Blackboard.StageState _state)
	{
		nameText.SetText(_stage.scene + " " + (_stage.circuitIndex + 1) + (_stage.mirrored ? " R" : string.Empty));
		lockedNode.SetActive(_state == Blackboard.StageState.Locked);
		collider.enabled = _state != Blackboard.StageState.Locked;
	}
}
