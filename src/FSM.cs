using UnityEngine;

// Runs one state at a time: Execute every frame, Exit on the old and Enter on the new when it changes.
public class FSM : MonoBehaviour
{
	// A state is a plain [Serializable] object kept in a MonoBehaviour's fields; deriving from Object only gives it
	// Instantiate/Destroy/FindObjectOfType, it is never a scene object.
	[System.Serializable]
	public class State : Object
	{
		[System.NonSerialized]
		public FSM fsm;

		public virtual void Enter() { }
		public virtual void Execute() { }
		public virtual void Exit() { }

		public void ChangeState(State _state)
		{
			fsm.ChangeState(_state);
		}
	}

	State currentState;

	void Update()
	{
		if (currentState != null)
			currentState.Execute();
	}

	public void ChangeState(State _state)
	{
		if (currentState != null)
			currentState.Exit();

		currentState = _state;
		_state.fsm = this;
		_state.Enter();
	}

	public State GetCurrentState()
	{
		return currentState;
	}
}
