/*
 * Holds inspector-assigned arrays of audio clips for each vehicle sound and hands out one clip at
 * random per request. Every getter follows the same rule: an empty array returns null, otherwise
 * Random.Range with its exclusive upper bound picks an index from 0 to Length - 1. Vehicle reads
 * the engine and ambient clips once in Start, so a car keeps the same variant for its lifetime,
 * while hit clips are drawn again on each collision.
 */
using UnityEngine;

public class VehicleSoundsBank : MonoBehaviour
{
	public AudioClip[] engineTurnOn;
	public AudioClip[] engineTurnOff;
	public AudioClip[] engineThrotle; 
	public AudioClip[] engineIdle;
	public AudioClip[] engineChangeGear;
	public AudioClip[] engineTurbo; 
	public AudioClip[] skid;
	public AudioClip[] mediumHit ;
	public AudioClip[] heavyHit;
	public AudioClip[] smallexplosion; 
	public AudioClip[] bigExplosion; 
	public AudioClip[] horn; 
	public AudioClip[] alarm; 
	public AudioClip[] hornLoop; 
	public AudioClip[] metalSparks; 
	public AudioClip[] ambient;

	public AudioClip getEngineTurnOn()
	{
		// Example: three clips give Random.Range(0, 3), so index 0, 1 or 2.
		if (engineTurnOn.Length > 0)
			return engineTurnOn[Random.Range(0, engineTurnOn.Length)];

		return null;
	}

	public AudioClip getEngineTurnOff()
	{
		if (engineTurnOff.Length > 0)
			return engineTurnOff[Random.Range(0, engineTurnOff.Length)];
		
		return null;
	}

	public AudioClip getEngineThrotle()
	{
		if (engineThrotle.Length > 0)
			return engineThrotle[Random.Range(0, engineThrotle.Length)];
		
		return null;
	}

	public AudioClip getEngineIdle()
	{
		if (engineIdle.Length > 0)
			return engineIdle[Random.Range(0, engineIdle.Length)];
		
		return null;
	}

	public AudioClip getEngineChangeGear()
	{
		if (engineChangeGear.Length > 0)
			return engineChangeGear[Random.Range(0, engineChangeGear.Length)];
		
		return null;
	}

	public AudioClip getEngineTurbo()
	{
		if (engineTurbo.Length > 0)
			return engineTurbo[Random.Range(0, engineTurbo.Length)];
		
		return null;
	}

	public AudioClip getSkid()
	{
		if (skid.Length > 0)
			return skid[Random.Range(0, skid.Length)];
		
		return null;
	}

	/// <summary>
	/// Called on every medium collision, so repeated hits can play different variants.
	/// </summary>
	public AudioClip getMediumHit()
	{
		if (mediumHit.Length > 0)
			return mediumHit[Random.Range(0, mediumHit.Length)];
		
		return null;
	}

	public AudioClip getHeavyHit()
	{
		if (heavyHit.Length > 0)
			return heavyHit[Random.Range(0, heavyHit.Length)];
		
		return null;
	}

	public AudioClip getSmallexplosion()
	{
		if (smallexplosion.Length > 0)
			return smallexplosion[Random.Range(0, smallexplosion.Length)];
		
		return null;
	}

	public AudioClip getBigExplosion()
	{
		if (bigExplosion.Length > 0)
			return bigExplosion[Random.Range(0, bigExplosion.Length)];
		
		return null;
	}

	public AudioClip getHorn()
	{
		if (horn.Length > 0)
			return horn[Random.Range(0, horn.Length)];
		
		return null;
	}

	public AudioClip getAlarm()
	{
		if (alarm.Length > 0)
			return alarm[Random.Range(0, alarm.Length)];
		
		return null;
	}

	public AudioClip getHornLoop()
	{
		if (hornLoop.Length > 0)
			return hornLoop[Random.Range(0, hornLoop.Length)];
		
		return null;
	}

	public AudioClip getMetalSparks()
	{
		if (metalSparks.Length > 0)
			return metalSparks[Random.Range(0, metalSparks.Length)];
		
		return null;
	}

	public AudioClip getAmbient()
	{
		if (ambient.Length > 0)
			return ambient[Random.Range(0, ambient.Length)];
		
		return null;
	}
}
