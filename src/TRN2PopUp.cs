using UnityEngine;

// Base of the pop-ups: comes in, waits in its idle state (where the subclass listens to its buttons), goes out,
// then calls onPopUpDismissed and is destroyed. TRN2PopUpManager shows only the one with the highest priority.
public class TRN2PopUp : MonoBehaviour
{
	public delegate void OnPopUpDismissed();

	public int priority;
	public float inTime = 0.25f;
	public float outTime = 0.25f;

	public FSM fsm;
	[HideInInspector] public FSM.State stateIn;
	[HideInInspector] public FSM.State stateIdle;
	[HideInInspector] public FSM.State stateOut;

	public OnPopUpDismissed onPopUpDismissed;

	// Set while the pop-up goes out (it is no longer managed) and while the manager keeps it hidden.
	[System.NonSerialized] public bool closing;
	[System.NonSerialized] public bool hidden;

	public virtual void OnEnterIdleState() { }
	public virtual void OnExitIdleState() { }

	void Awake()
	{
		if (fsm == null)
			fsm = gameObject.AddComponent<FSM>();

		stateIn = new StateIn(this);
		stateIdle = new StateIdle(this);
		stateOut = new StateOut(this);
		fsm.ChangeState(stateIn);
	}

	void OnEnable()
	{
		TRN2PopUpManager.Instance.Register(this);
	}

	void OnDisable()
	{
		if (!hidden && TRN2PopUpManager.Instantiated())
			TRN2PopUpManager.Instance.Unregister(this);
	}

	class StateIn : FSM.State
	{
		TRN2PopUp popUp;
		float time;

		public StateIn(TRN2PopUp _popUp) { popUp = _popUp; }

		public override void Enter()
		{
			time = 0;
		}

		public override void Execute()
		{
			time += Time.unscaledDeltaTime;
			if (time >= popUp.inTime)
				ChangeState(popUp.stateIdle);
		}
	}

	class StateIdle : FSM.State
	{
		TRN2PopUp popUp;

		public StateIdle(TRN2PopUp _popUp) { popUp = _popUp; }

		public override void Enter()
		{
			popUp.OnEnterIdleState();
		}

		public override void Exit()
		{
			popUp.OnExitIdleState();
		}
	}

	class StateOut : FSM.State
	{
		TRN2PopUp popUp;
		float time;
		bool done;

		public StateOut(TRN2PopUp _popUp) { popUp = _popUp; }

		public override void Enter()
		{
			popUp.closing = true;
			time = 0;
		}

		public override void Execute()
		{
			time += Time.unscaledDeltaTime;
			if (time >= popUp.outTime && !done)
			{
				done = true;
				Destroy(popUp.gameObject);
				if (popUp.onPopUpDismissed != null)
					popUp.onPopUpDismissed();
			}
		}
	}
}
