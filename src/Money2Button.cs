/*
 * Reports the saved secondary currency, money2, as this updater's value.
 */
using UnityEngine;

public class Money2Button : ValueUpdater
{
	public override float GetValue()
	{
		return Blackboard.Instance.saveGame.money2;
	}
}
