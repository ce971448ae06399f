using UnityEngine;
using System;

// Presents a tier: unlocks and saves it, shows it on the career map (going there first unless _onMap), then
// introduces its three bosses one after another and calls _onEnd.
public class TierIntro : MonoBehaviour
{
	MenuState2 menu;
	int tier;
	Action onEnd;

	public void Begin(MenuState2 _menu, int _tier, bool _onMap, Action _onEnd)
	{
		menu = _menu;
		tier = _tier;
		onEnd = _onEnd;

		Blackboard.Instance.saveGame.careerProgression.GetTierProgression(tier).locked = false;
		Blackboard.Instance.Save();

		if (!_onMap)
			menu.fsm.ChangeState(menu.stateCareer);
		menu.stateCareer.careerMap.SetTier(tier, true);

		ShowBoss(0);
	}

	void ShowBoss(int _category)
	{
		if (_category == 3)
		{
			Destroy(gameObject);
			onEnd();
			return;
		}

		CharacterPopUp.ShowCharacterPopUpBossIntro((Blackboard.ScenarioType)_category, tier, () => ShowBoss(_category + 1), 10);
	}
}
