/*
 * Each frame, compares the workshop's part count with the saved nAffordableItems and raises
 * newPartsAvailable only when the count grows.
 */
using UnityEngine;

public class NewPartsChecker : MonoBehaviour 
{
	public WorkshopButton workshopButton;
	public event System.Action newPartsAvailable;

	private void Update () 
	{
		// Skipped while Parts is null. Saved 3 and now 5 raises the event and saves 5; a drop to 2
		// saves 2 silently.
		if(workshopButton.Parts != null && Blackboard.Instance.saveGame.nAffordableItems != workshopButton.Parts.Count)
		{
			if(Blackboard.Instance.saveGame.nAffordableItems < workshopButton.Parts.Count)
			{
				if(newPartsAvailable != null) newPartsAvailable();
			}

			Blackboard.Instance.saveGame.nAffordableItems = workshopButton.Parts.Count;
			Blackboard.Instance.Save();
		}
	}
}
