/*
 * Drives a reusable skill effect. StartPlay activates the object, and by default every SkillObject
 * beneath it, and arms a per-frame update that waits for an end time. Once that time passes, the
 * update fires the Animator's "End" trigger, waits out the ending state, then deactivates the
 * object; StopPlay forces that ending early. Start wires every child 2D collider to
 * PlayerTriggerEnter, which applies CarrySkill once per play to the player whose ID matches
 * TargetPlayerID. LateUpdate can keep the effect at a fixed horizontal offset from a target while
 * the target exists.
 */
using UnityEngine;
using System;

public class SkillObject : MonoBehaviour
{
	/// <summary>
	/// Trigger parameter fired once when the effect's time runs out, so the Animator can move into
	/// its ending state.
	/// </summary>
	protected const string TRIGGER_PARAM_END = "End";

    private float SkillEffectEndTime;
    /// <summary>
    /// Hash of the state that was current when End was fired; 0 means End has not yet been fired in
    /// this ending sequence.
    /// </summary>
    private int SkillEffectStateHash;
    /// <summary>
    /// Set once the ending state's length has been scheduled; the next expiry then deactivates the
    /// object.
    /// </summary>
    private bool SkillEndEffect;
    /// <summary>
    /// Delegate run each Update; StartPlay keeps at most one SkillEffectUpdate subscribed to it.
    /// </summary>
    private Action updateFunction;
    protected Animator anim;

    /// <summary>
    /// When true, LateUpdate keeps x at Target.x + RelativeX and leaves y and z alone; tracking
    /// switches itself off once Target is destroyed or cleared.
    /// </summary>
    public bool TrackingTarget;
    public GameObject Target;
    public float RelativeX;
	public Skill CarrySkill;
	public int TargetPlayerID;

    protected virtual void Start()
    {
		anim = GetComponent<Animator>();
		if(anim)
		{
			anim.logWarnings = false;
		}
		// Includes inactive children, and reuses a receiver already on a collider instead of
		// adding a second one.
		foreach(Collider2D c in GetComponentsInChildren<Collider2D>(true))
		{
            TriggerEnter2DReceiver receiver = c.GetComponent<TriggerEnter2DReceiver>();
			if(!receiver)
			{
				receiver = c.gameObject.AddComponent<TriggerEnter2DReceiver>();
			}
            receiver.callBack = PlayerTriggerEnter;
		}
    }

    protected virtual void Update()
    {
        if (updateFunction != null)
        {
            updateFunction();
        }
    }

    private void LateUpdate()
    {
        if (TrackingTarget)
        {
            if (Target)
            {
                transform.position = new Vector3(Target.transform.position.x + RelativeX, transform.position.y, transform.position.z);
            }
            else
            {
                TrackingTarget = false;
            }
        }
    }

    /// <summary>
    /// Two passes run after the end time. The first fires End and records the current state hash.
    /// The next compares that hash: if the state is unchanged but a transition is under way, the
    /// end time moves out by the next state's length; if the state already changed, it moves out by
    /// the current state's length; if neither applies, the object is deactivated at once. When that
    /// new end time passes, the object is deactivated. For example, an ending clip of 0.8 s keeps
    /// the effect alive about 0.8 s after End.
    /// </summary>
    private void SkillEffectUpdate()
    {
        if (Time.time > SkillEffectEndTime)
        {
            if (anim)
            {
                if (!SkillEndEffect)
                {
                    if (SkillEffectStateHash == 0)
                    {
                        anim.SetTrigger(TRIGGER_PARAM_END);
                        SkillEffectStateHash = anim.GetCurrentAnimatorStateInfo(0).nameHash;
                    }
                    else
                    {
                        SkillEndEffect = true;
                        if (SkillEffectStateHash == anim.GetCurrentAnimatorStateInfo(0).nameHash)
                        {
                            if (anim.GetNextAnimatorStateInfo(0).nameHash != 0)
                            {
                                SkillEffectEndTime = Time.time + anim.GetNextAnimatorStateInfo(0).length;
                            }
                            else
                            {
                                SkillEffectStateHash = 0;
                                gameObject.SetActive(false);
                                updateFunction -= SkillEffectUpdate;
                            }
                        }
                        else
                        {
                            SkillEffectEndTime = Time.time + anim.GetCurrentAnimatorStateInfo(0).length;
                        }
                    }
                }
                else
                {
                    SkillEffectStateHash = 0;
                    gameObject.SetActive(false);
                    updateFunction -= SkillEffectUpdate;
                }
            }
            else
            {
                // Without an Animator there is nothing to wait for, so expiry deactivates the
                // object immediately.
                gameObject.SetActive(false);
                updateFunction -= SkillEffectUpdate;
            }
        }
    }

    public virtual void StartPlay()
    {
        // Infinite time means the effect stays up until StopPlay zeroes the end time.
        StartPlay(float.PositiveInfinity, true);
    }

    public virtual void StartPlay(bool includeChild)
    {
        StartPlay(float.PositiveInfinity, includeChild);
    }

    public virtual void StartPlay(float time)
    {
        StartPlay(time, true);
    }

    public virtual void StartPlay(float time, bool includeChild) 
    {
        gameObject.SetActive(true);
        // Remove-then-add means a restart never leaves two SkillEffectUpdate subscriptions.
        updateFunction -= SkillEffectUpdate;
        updateFunction += SkillEffectUpdate;
        SkillEffectEndTime = Time.time + time;
        if (includeChild)
        {
            // GetComponentsInChildren also returns this component, so this object is restarted
            // once more with includeChild false; passing false stops the recursion after one
            // level.
            var skillObjects = GetComponentsInChildren<SkillObject>(true);
            foreach (var skillObject in skillObjects)
            {
                skillObject.StartPlay(time, false);
            }
        }

		// Reset on every play so a replayed effect can hit again and run its ending sequence from
		// the start.
		isHit = false;
		SkillEndEffect = false;
    }

    public void StopPlay()
    {
        // An end time of 0 makes the next Update begin the ending sequence; clearing Target also
        // stops tracking in LateUpdate.
        SkillEffectEndTime = 0.0f;
        Target = null;
    }
	
	private bool isHit;
	private void PlayerTriggerEnter(TriggerEnter2DReceiver triggerReceiver, Collider2D other)
	{
		// Only the first matching hit per play counts, even if the effect has several colliders.
		if(isHit)
		{
			return;
		}
		PlayerControl player = other.GetComponent<PlayerControl>();
		// Players other than TargetPlayerID are ignored and don't use up the hit.
		if(player && player.ID == TargetPlayerID)
		{
			player.HitBySkill(CarrySkill);
			isHit = true;
		}
	}
}
