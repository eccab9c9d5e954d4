/*
 * Defines the states of an NPC's finite state machine. Each state keeps its NPCControl in
 * mControl. Reason decides whether to request a transition through SetTransition, and Act changes
 * the NPC's transform or timers on each tick. Entry slides the NPC, parented to the main camera,
 * in from the right and then goes idle. Idle makes it bob and reports elapsed time. The spawn
 * state looks down for the floor and places an obstacle there. Idle and spawn both move to leaving
 * once the main level reports it is finished.
 */
using UnityEngine;

public class EnterSceneState : FSMState
{
	private bool mDoneAnimation = false;
	float target_x = 3.65f;
	float target_y = 1.3f;
	float init_x = 8.36f;
	float init_y = 1.3f;
	
	public EnterSceneState(NPCControl control)
    {
		stateID = StateID.EnterSceneStateID;
		
        mControl = control;
		// Once parented to the camera, the local positions are camera-relative, so the NPC stays
		// at the same screen spot as the camera moves. A main camera must exist when this state is
		// constructed.
		mControl.transform.parent = Camera.main.transform;
		mControl.transform.localPosition = new Vector3(init_x,init_y,10f);
    }
	
	public override void Reason(GameObject player)
    {
		if(mDoneAnimation == true)
			mControl.SetTransition(FSMTransition.GotoIdle);
    }
	
	public override void Act(GameObject player)
    {
		// Each tick moves by a fixed step of (3.65 - 8.36) / 30 ≈ -0.157, so it assumes the NPC
		// starts at init_x. After 30 ticks it is within 0.1 of target_x and snaps there.
		if( Mathf.Abs( mControl.transform.localPosition.x - target_x ) > 0.1f )
		{
			Vector3 tPos = mControl.transform.localPosition;
			tPos.x += (target_x - init_x) / 30;
			mControl.transform.localPosition = tPos;
		}else
		{
			Vector3 tPos = mControl.transform.localPosition;
			tPos.x = target_x;
			mControl.transform.localPosition = tPos;
			// Reason reads this flag on a later tick and requests the idle transition.
			mDoneAnimation = true;
		}
    }
}

public class IdleState : FSMState
{
	/// <summary>
	/// These states are built once in MakeFSM, so time and sin_t keep counting across repeated
	/// visits to idle.
	/// </summary>
	float time = 0;
	float sin_t = 0;
	
    public IdleState(NPCControl control)
    { 
        stateID = StateID.IdleStateID;
        mControl = control;
    }
	
	public override void Reason(GameObject player)
    {
        if(GameManager.Instance.MainLevelControl.IsFinished)
			mControl.SetTransition(FSMTransition.GotoLeaveScene);	
    }

    public override void Act(GameObject player) 
    {
		time += Time.deltaTime;
		sin_t += Time.deltaTime * 5;
		
		// Translate applies a per-tick offset of at most 0.02 units, so the sine phase, advancing
		// 5 radians per second, gives an up-and-down bob.
		mControl.transform.Translate(0,Mathf.Sin(sin_t)*0.02f,0);
		mControl.BehaviourCheck( NPC.BehaviorTypes.TimePass , time);
    }
}

public class SpawnObstacleState : FSMState
{
	LayerMask groundLayer;
	float timecounter = 0;
    public SpawnObstacleState(NPCControl control)
    { 
        stateID = StateID.SpawnObstacleStateID;
        mControl = control;
		
		groundLayer = 1 << LayerMask.NameToLayer("Floor");
    }
	
	public override void Reason(GameObject player)
    {
        if (GameManager.Instance.MainLevelControl.IsFinished)
            mControl.SetTransition(FSMTransition.GotoLeaveScene);
    }

    public override void Act(GameObject player) 
    {
		timecounter += Time.deltaTime;
		// The counter only advances while this state runs. After 3 seconds it casts every tick
		// until the floor is hit, and then resets so the next visit waits again.
		if(timecounter > 3)
		{
			Vector2 Start = mControl.transform.position;
			Vector2 Direction = -mControl.transform.up;
			RaycastHit2D hit = Physics2D.Raycast(Start, Direction, 500, groundLayer);
			if (hit)
			{
				Debug.Log("hit pos: " + hit.point);
				mControl.SpawnObstacle(hit.point);
				timecounter = 0;
				mControl.SetTransition(FSMTransition.GotoIdle);
			}
		}
    }
}

public class LeaveSceneState : FSMState
{
	private bool mDoneAnimation = false;
	/// <summary>
	/// The target is camera-local and z is 0. MoveTowards therefore also carries z from the 10 set
	/// on entry, at up to 0.3 units per tick, without overshooting.
	/// </summary>
	Vector3 target = new Vector3(8.36f, 5f);
	
	public LeaveSceneState(NPCControl control)
    {
		stateID = StateID.LeaveSceneStateID;
		
        mControl = control;
    }
	
	public override void Reason(GameObject player)
    {
    }
	
	public override void Act(GameObject player)
    {
		if(mControl.transform.localPosition != target)
			mControl.transform.localPosition = Vector3.MoveTowards(mControl.transform.localPosition, target, 0.3f);
		else
		{
			mControl.transform.localPosition = target;
			mDoneAnimation = true;
		}
    }
}

/// <summary>
/// Entered with GotoDying when NPCControl sees HP at or below zero. Its only transition leads to
/// DeadState.
/// </summary>
public class DyingState : FSMState
{
    public DyingState(NPCControl control)
    {
        stateID = StateID.DyingStateID;

        mControl = control;
    }

    public override void Reason(GameObject player)
    {
    }

    public override void Act(GameObject player)
    {
    }
}
public class DeadState : FSMState
{
    public DeadState(NPCControl control)
    {
        stateID = StateID.DeadStateID;

        mControl = control;
    }

    public override void Reason(GameObject player)
    {
    }

    public override void Act(GameObject player)
    {
    }
}
