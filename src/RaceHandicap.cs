/*
 * Slows the registered cars according to how far the car in lapCounter.data[0] is ahead of the
 * user, and switches their AI path. Add records each car's current topSpeed as its maximum. Set
 * must supply the lap counter and the user's data before Update runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RaceHandicap
{
	class CarData
	{
		public SimpleCar car;
		public float maxSpeed;
	}
	
	public float maxDistance = 20;
	public float percentToStopTakingNitros = 0.5f;
	public float distanceOffset = -10;
	public float minReduction = 0.75f;
	
	private List<CarData> cars;

	private LapCounter.TargetData userData;
	private LapCounter lapCounter;
	
	private float currentHancicap;
	
	public RaceHandicap()
	{
		currentHancicap = 0;
		cars = new List<CarData>();
	}
	
	public void Add(SimpleCar _car)
	{
		CarData carData = new CarData();
		carData.car = _car;
		carData.maxSpeed = _car.topSpeed;
		
		cars.Add(carData);
	}
	public void Set(LapCounter _lapCounter, LapCounter.TargetData _userData)
	{
		lapCounter = _lapCounter;
		userData = _userData;
	}
	
	public void Update()
	{
		// With maxDistance 20, offset -10 and minReduction 0.75: leader at 30 and user at 25 gives
		// 15, so val is 0.25, speed is 0.8125 of the maximum, and the path is normalMaxVel. Equal
		// distances give val 0.5, speed 0.875 and nitro. Speed always stays within 75–100%.
		float distance = Mathf.Clamp(lapCounter.data[0].GetRealDistance() - (userData.GetRealDistance() + distanceOffset), 0, maxDistance);
		float val = 1 - distance / maxDistance;
		
		// Cars are updated only when the value changes. Every registered car must carry a CarIA
		// component.
		if(val != currentHancicap)
		{
			currentHancicap = val;
			
			foreach(CarData car in cars)
			{
				car.car.topSpeed = car.maxSpeed * (minReduction + (1 - minReduction) * val);
				
				CarIA cia = car.car.GetComponent<CarIA>();
				
				cia.path = (val < percentToStopTakingNitros) ? CarIA.Path.normalMaxVel : CarIA.Path.nitro;
			}
		}
		
	}
}
