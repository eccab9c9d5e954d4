using UnityEngine;
using System.Collections.Generic;

public enum StateID
{
	NullStateID,
	EnterSceneStateID,
	IdleStateID,
	SpawnObstacleStateID,
	LeaveSceneStateID,
	DyingStateID,
	DeadStateID,
}

public enum FSMTransition
{
	GotoIdle,
	GotoSpawnObstacle,
	GotoLeaveScene,
	GotoDying,
	GotoDie,
}

/// <summary>
/// One state of the NPC's state machine: its transitions, what it checks (Reason) and what it does (Act).
/// </summary>
public abstract class FSMState
{
	protected Dictionary<FSMTransition, StateID> map = new Dictionary<FSMTransition, StateID>();
	protected StateID stateID;
	protected NPCControl mControl;

	public StateID ID { get { return stateID; } }

	public void AddTransition(FSMTransition trans, StateID id)
	{
		map[trans] = id;
	}

	public StateID GetOutputState(FSMTransition trans)
	{
		StateID id;
		return map.TryGetValue(trans, out id) ? id : StateID.NullStateID;
	}

	public abstract void Reason(GameObject player);

	public abstract void Act(GameObject player);
}
