/*
 * Drives an NPC through a state machine built in MakeFSM, calling the current state's Reason and
 * then Act once in Start and on every FixedUpdate. States call back into SetTransition,
 * SpawnObstacle and BehaviourCheck. Damage plays an animator state, lowers HP in npcData, and
 * passes the remaining HP fraction to BehaviourCheck; at zero or below it requests dying.
 * BehaviourCheck fires the first matching behaviour's action as a level difficulty change and
 * removes it, so each behaviour fires at most once. Trigger contacts are passed to
 * TriggerEnterCallBack, except those from the ObstacleCreater layer.
 */
using UnityEngine;

public class NPCControl:MonoBehaviour{
	const string DAMAGE_STATE = "dmg";
	const string BIGDAMAGE_STATE = "bigdmg";
	public GameObject player;
    /// <summary>
    /// Created in Start, so SetTransition and FixedUpdate rely on Start having run first.
    /// </summary>
    private FSMSystem fsm;
	public Animator animator;
	
	int damage_state;
	int bigdamage_state;
	
	public NPC npcData;
	
	public System.Action<NPCControl, Collider2D> TriggerEnterCallBack;
	
	public void SetTransition(FSMTransition t)
    {
        fsm.PerformTransition(t);
    }
	
	public void Start()
	{
		animator = GetComponent<Animator>();
		// The state names are hashed once here so that the damage methods can call Play with ints.
		damage_state = Animator.StringToHash(DAMAGE_STATE);
		bigdamage_state = Animator.StringToHash(BIGDAMAGE_STATE);
		
		SpriteRenderer sp = gameObject.GetComponentInChildren<SpriteRenderer>();
		if(sp != null)
		{
			sp.sortingLayerName = "Characters";
			sp.sortingOrder = 0;
		}
		
		MakeFSM();
		
        fsm.CurrentState.Reason(player);
        fsm.CurrentState.Act(player);
	}
	
	public void FixedUpdate()
	{
        // CurrentState is read again for Act, so if Reason switched state, Act runs on the new
        // state in the same tick.
        fsm.CurrentState.Reason(player);
		fsm.CurrentState.Act(player);
	}
	
	/// <summary>
	/// Builds the transition graph: enter goes to idle or dying; idle and spawn go to each other
	/// (idle only to spawn), to leave or to dying; dying goes to dead. Dead and leave have no
	/// outgoing transitions.
	/// </summary>
	void MakeFSM()
	{
		EnterSceneState EN = new EnterSceneState(this);
        EN.AddTransition(FSMTransition.GotoIdle, StateID.IdleStateID);
        EN.AddTransition(FSMTransition.GotoDying, StateID.DyingStateID);
		
        IdleState ID = new IdleState(this);
        ID.AddTransition(FSMTransition.GotoSpawnObstacle, StateID.SpawnObstacleStateID);
        ID.AddTransition(FSMTransition.GotoLeaveScene, StateID.LeaveSceneStateID);
        ID.AddTransition(FSMTransition.GotoDying, StateID.DyingStateID);

        SpawnObstacleState SP = new SpawnObstacleState(this);
        SP.AddTransition(FSMTransition.GotoIdle, StateID.IdleStateID);
        SP.AddTransition(FSMTransition.GotoLeaveScene, StateID.LeaveSceneStateID);
        SP.AddTransition(FSMTransition.GotoDying, StateID.DyingStateID);

        DyingState DY = new DyingState(this);
        DY.AddTransition(FSMTransition.GotoDie, StateID.DeadStateID);

        DeadState DE = new DeadState(this);

        LeaveSceneState LE = new LeaveSceneState(this);
		
        fsm = new FSMSystem();
        fsm.AddState(EN);
        fsm.AddState(ID);
        fsm.AddState(SP);
        fsm.AddState(DY);
        fsm.AddState(DE);
        fsm.AddState(LE);
	}
	
	#region spawn
	/// <summary>
	/// Places a fire-hydrant obstacle on top of a ground point. For example, a hit at y = -2 with a
	/// collider half-height of 0.5 gives y = -2 + 0.5 + 0.56 = -0.94.
	/// </summary>
	public void SpawnObstacle( Vector3 position)
	{
		Vector3 tPos = position;
		
		GameObject mObj = Instantiate(ResourceCenter.Load("Prefabs/Obstacles/Taipei/Taipei1_1_FireHydrant_static_1")) as GameObject;
		ObstacleRoot root = mObj.GetComponentInChildren<ObstacleRoot>();
		if(root != null)
		{
			BoxCollider2D part = root.GetComponent<BoxCollider2D>();
			
			float extY = part.bounds.extents.y;
			tPos.y += extY;
			
			tPos.y += 0.56f;
		}
		SpriteRenderer tSprite = mObj.GetComponentInChildren<SpriteRenderer>();
		if(tSprite != null)
		{
			tSprite.sortingLayerName = "Foreground";
			tSprite.sortingOrder = 1;
		}
		
		// Without a current level root, the obstacle is neither parented nor moved, and it keeps
		// the prefab's position.
		if(LevelManager.Instance.CurrentLevelRoot != null)
		{
			LevelDesign tLevelD = LevelManager.Instance.CurrentLevelRoot.GetComponent<LevelDesign>();
			mObj.transform.parent = tLevelD.LevelObstacleRoot;
			mObj.transform.position = tPos;
		}
	}
	#endregion
	/// <summary>
	/// Plays the damage state on layer 0 from its start, while BigDamaged plays on layer 1.
	/// </summary>
	public void Damaged(int value)
	{
		if(animator)
		{
			animator.Play(damage_state, 0, 0);
		}
		
		if(npcData != null)
		{
			npcData.CurrentHP -= value;
			// The float casts avoid integer division. With HP 70 of 100, the check gets 0.7
			// instead of 0.
			BehaviourCheck(NPC.BehaviorTypes.HP, (float)npcData.CurrentHP/(float)npcData.MaxHP);
			
			if(npcData.CurrentHP <= 0)
			{
				SetTransition(FSMTransition.GotoDying);
			}
		}
	}
	public void BigDamaged(int value)
	{
		if(animator)
		{
			animator.Play(bigdamage_state,1,0);
		}
		
		if(npcData != null)
		{
			npcData.CurrentHP -= value;
			BehaviourCheck(NPC.BehaviorTypes.HP, (float)npcData.CurrentHP/(float)npcData.MaxHP);
			
			if(npcData.CurrentHP <= 0)
			{
				SetTransition(FSMTransition.GotoDying);
			}
		}
	}
	
	void OnTriggerEnter2D( Collider2D other )
	{
    	// Contacts from the ObstacleCreater layer are ignored before the callback is reached.
    	if(other.gameObject.layer == LayerMask.NameToLayer("ObstacleCreater"))
			return;
		
		if(TriggerEnterCallBack != null)
			TriggerEnterCallBack(this, other);
	}
	
	/// <summary>
	/// Scans Behaviors in order and acts only on the first entry whose type matches and whose
	/// ValueCheck passes. The entry is removed even if no LevelManager exists. The break keeps it
	/// to one per call and stops iteration after the list has shifted.
	/// </summary>
	public void BehaviourCheck(NPC.BehaviorTypes type, float value)
	{
		if(npcData != null)
		{
			for(int i = 0; i < npcData.Behaviors.Count; i++)
			{
				if(npcData.Behaviors[i].Type == type && npcData.Behaviors[i].ValueCheck(value))
				{
					if(LevelManager.Instance)
						LevelManager.Instance.SetLevelDifficulty(npcData.Behaviors[i].ActionID);
					
					npcData.Behaviors.RemoveAt(i);
					break;
				}
			}
		}
	}
}
