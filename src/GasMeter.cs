using UnityEngine;
using System;
using Newtonsoft.Json;

// Fuel: up to maxSize units, one unit comes back every rechargingSpeed seconds, also while the game is closed
// (the meter is kept in the SaveGame with the time its next unit started charging). A unit used or given is saved at once:
// the callers that start a race or refill the tank do not save themselves.
public class GasMeter {
	public enum GasMeterType {
		Normal,
		Multiplayer
	}

	public int units = -1;
	public long chargeStart;

	[JsonIgnore] public GasMeterType type;
	[JsonIgnore] public int maxSize;
	[JsonIgnore] public float rechargingSpeed;

	public void Set(GasMeterType _type, int _maxSize, float _rechargingSpeed) {
		type = _type;
		maxSize = _maxSize;
		rechargingSpeed = _rechargingSpeed;
		if (units < 0 || units > maxSize) {
			units = maxSize;
		}
		Recharge();
	}

	TimeSpan Period() {
		return TimeSpan.FromSeconds(Mathf.Max(1f, rechargingSpeed));
	}

	void Recharge() {
		DateTime now = DateTime.Now;
		if (units >= maxSize) {
			chargeStart = now.Ticks;
			return;
		}
		long elapsed = now.Ticks - chargeStart;
		if (elapsed < 0) {
			chargeStart = now.Ticks;
			return;
		}
		long delivered = elapsed / Period().Ticks;
		units = (int)Math.Min(maxSize, units + delivered);
		chargeStart = units >= maxSize ? now.Ticks : chargeStart + delivered * Period().Ticks;
	}

	public int GetNumUnits() {
		Recharge();
		return units;
	}

	public void Consume() {
		Recharge();
		if (units > 0) {
			units--;
		}
		Blackboard.Instance.Save();
	}

	public void Fill() {
		units = maxSize;
		chargeStart = DateTime.Now.Ticks;
		Blackboard.Instance.Save();
	}

	public void FillOneUnit() {
		Recharge();
		if (units < maxSize) {
			units++;
		}
		Recharge();
		Blackboard.Instance.Save();
	}

	public TimeSpan TimeUntilNextDelivery() {
		Recharge();
		if (units >= maxSize) {
			return TimeSpan.Zero;
		}
		return new DateTime(chargeStart) + Period() - DateTime.Now;
	}

	public TimeSpan TimeUntilFull() {
		TimeSpan next = TimeUntilNextDelivery();
		if (units >= maxSize) {
			return TimeSpan.Zero;
		}
		return next + TimeSpan.FromTicks(Period().Ticks * (maxSize - units - 1));
	}

	public int SecondsForFirstDelivery() {
		return (int)TimeUntilNextDelivery().TotalSeconds;
	}
}
