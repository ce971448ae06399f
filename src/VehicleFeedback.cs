/*
 * Turns a vehicle's events into coin rewards. While enabled, it listens to Turbo nitro pickups and
 * DriftMarks2 wheel marks. Once Set is called, it also follows the car's race position through
 * LapCounter to detect overtakes. Each award is added to its running coin total and raised through
 * an event carrying the coins for that single award.
 */
using UnityEngine;

public class VehicleFeedback : MonoBehaviour {
  public delegate void OnNitroTaken(Turbo _turbo, TurboTrigger _trigger, int _chain, int coins);
  public delegate void OnOvertakenDone(int _oldPos, int _newPos, Transform _overtakenTarget, int coins);
  public delegate void OnDriftDone(float _length, int coins);

  public event OnNitroTaken onNitroTaken;
  public event OnOvertakenDone onOvertakenDone;
  public event OnDriftDone onDriftDone;

  private LapCounter lapCounter;
  private LapCounter.TargetData lapCounterTargetData;
  /// <summary>
  /// -1 right after Set, then the last position the car is confirmed to hold.
  /// </summary>
  private int positionRef;

  public int nitroCoins, overtakeCoins, driftCoins;

	public void Set(LapCounter _lapCounter){
    lapCounter = _lapCounter;
    lapCounterTargetData = _lapCounter.GetTargetData(transform);
    positionRef = -1;
  }

  private void OnEnable () {
    // Creates a disabled Turbo if needed, so there is a component to subscribe to before any pad
    // is hit. TurboTrigger reuses it.
    Turbo t = GetComponent<Turbo>();
    if(t == null) {
      t = gameObject.AddComponent<Turbo>();
      t.enabled = false;
    }
    t.onNitroTaken += TurboOnNitroTaken;

    DriftMarks2 dfm = GetComponent<DriftMarks2>();
    if(dfm != null) {
      dfm.onWheelMarkFinished += OnWheelMarkFinished;
    }
  }

  private void OnDisable () {
    Turbo t = GetComponent<Turbo>();
    if(t != null) {
      t.onNitroTaken -= TurboOnNitroTaken;
    }
    DriftMarks2 dfm = GetComponent<DriftMarks2>();
    if(dfm != null) {
      dfm.onWheelMarkFinished -= OnWheelMarkFinished;
    }
  }

  private void Update () {
		if(lapCounterTargetData != null){
	    if(lapCounterTargetData.position != positionRef) {
	      // A better position is confirmed against the car now one place behind. For example,
	      // moving from 3 to 2 checks the car at 3. If we lead it by more than 0.1, coins are
	      // awarded and positionRef becomes 2. Otherwise positionRef stays the same and the check
	      // repeats next frame.
	      if(lapCounterTargetData.position < positionRef) {
	        LapCounter.TargetData targetData = lapCounter.GetTargetData(lapCounterTargetData.position+1);
	        if(lapCounterTargetData.GetRealDistance() - targetData.GetRealDistance() > 0.1f) {
	          overtakeCoins += (int)Blackboard.Instance.gameParams.inGameRewards.overtake;
	          if(onOvertakenDone != null) {
	            onOvertakenDone(positionRef, lapCounterTargetData.position, targetData.target, (int)Blackboard.Instance.gameParams.inGameRewards.overtake);
	          }
	          positionRef = targetData.position - 1;
	        }
	      }
	      else if(lapCounterTargetData.position > positionRef) {
	        // The first reading is adopted directly. Being passed is accepted only once the car at
	        // positionRef leads by more than 2. Until then positionRef stays the same, so retaking
	        // that place earns nothing.
	        if(positionRef < 0) {
	          positionRef = lapCounterTargetData.position;
	        }
	        else {
	          LapCounter.TargetData targetData = lapCounter.GetTargetData(positionRef);
	          if(targetData.GetRealDistance() - lapCounterTargetData.GetRealDistance() > 2) {
	            positionRef = targetData.position + 1;
	          }
	        }
	      }
	    }
		}
  }

  /// <summary>
  /// A single pad pays `nitro`, and chain n pays nitro × n × chain multiplier, truncated. For
  /// example, nitro 10, multiplier 1.5 and chain 3 give 45.
  /// </summary>
  private void TurboOnNitroTaken(Turbo _turbo, TurboTrigger _trigger, int _chain) {
    int coins = 0;
    if(_chain == 1) {
      coins = (int)Blackboard.Instance.gameParams.inGameRewards.nitro;
    }
    else {
      coins = (int)(Blackboard.Instance.gameParams.inGameRewards.nitro * _chain * Blackboard.Instance.gameParams.inGameRewards.nitroChainMult);
    }
    nitroCoins += coins;

    if(onNitroTaken != null) {
      onNitroTaken(_turbo, _trigger, _chain, coins);
    }
  }


  private void OnWheelMarkFinished(float _length) {
    // Only marks longer than 4 pay, at drift × floor(length). For example, a length of 6.7 with
    // drift 5 gives 30.
    if(_length > 4) {
      driftCoins += (int)(Blackboard.Instance.gameParams.inGameRewards.drift * Mathf.Floor(_length));
      if(onDriftDone != null) {
        onDriftDone(_length, (int)(Blackboard.Instance.gameParams.inGameRewards.drift * Mathf.Floor(_length)));
      }
    }
  }
}
