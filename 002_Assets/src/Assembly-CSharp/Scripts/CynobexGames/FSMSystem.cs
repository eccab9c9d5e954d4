using System.Collections.Generic;

/// <summary>
/// The state machine: the first added state is current; a transition the current state knows switches to its target.
/// </summary>
public class FSMSystem
{
	private List<FSMState> states = new List<FSMState>();
	private FSMState currentState;

	public FSMState CurrentState { get { return currentState; } }

	public void AddState(FSMState s)
	{
		if (s == null || states.Exists(st => st.ID == s.ID))
			return;
		states.Add(s);
		if (currentState == null)
			currentState = s;
	}

	public void PerformTransition(FSMTransition trans)
	{
		if (currentState == null)
			return;
		StateID id = currentState.GetOutputState(trans);
		FSMState next = states.Find(st => st.ID == id);
		if (next != null)
			currentState = next;
	}
}
