/*
 * Holds the pending part deliveries from the save game and, each frame, completes the first whose
 * delivery time has passed: it clears its stored date, saves, and raises onProductDelivered.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DeliveryManager : MonoBehaviour 
{
	List<SaveGame.VehiclePartsStatus.DeliveryInfo> products = new List<SaveGame.VehiclePartsStatus.DeliveryInfo>();
	
	public delegate void OnProductDelivered(SaveGame.VehiclePartsStatus.DeliveryInfo _product);
	public event OnProductDelivered onProductDelivered;	

	void Start ()
	{
		Refresh();
	}

	public void Refresh () 
	{
		products = Blackboard.Instance.saveGame.vehiclePartsStatus.GetPartsNotifications();
	}

	void Update () 
	{
		foreach (SaveGame.VehiclePartsStatus.DeliveryInfo product in products)
		{
			if ((product.deliveryDate - DateTime.Now).CompareTo(TimeSpan.Zero) < 0)
			{
				Blackboard.Instance.saveGame.vehiclePartsStatus.Get(product.category, product.carPart, int.Parse(product.carPartIdx)).deliveryDate = 0;
				Blackboard.Instance.Save();
				
				if(onProductDelivered != null)
					onProductDelivered(product);
				
				products.Remove(product);
				// Breaking right after Remove stops the foreach from continuing over a changed
				// list, so at most one delivery completes per frame.
				break;
			}				
		}
	}
}
