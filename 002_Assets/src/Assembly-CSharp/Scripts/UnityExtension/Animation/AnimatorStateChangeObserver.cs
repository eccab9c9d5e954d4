/*
 * Polls every layer of the required Animator in LateUpdate and reports when the current state's
 * name hash differs from the last one seen. The report passes the layer index and the new state
 * info to the registered delegate. While that delegate runs, the static current points to the
 * reporting observer. Registering enables the component and unregistering the last delegate
 * disables it, which starts and stops the polling. The remaining methods are thin wrappers over
 * the Animator's state queries and Play.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimatorStateChangeObserver : MonoBehaviour
{
    public static AnimatorStateChangeObserver current;
    Action<int, AnimatorStateInfo> stateChangeDelegate;
    Animator animator;
    /// <summary>
    /// One last-seen name hash per animator layer, resized in Awake to the layer count.
    /// </summary>
    int[] currentState = new int[0];

    void Awake()
    {
        animator = GetComponent<Animator>();
        currentState = new int[animator.layerCount];
    }

    void LateUpdate()
    {
        if (animator.enabled)
        {
            for (int i = 0; i < animator.layerCount; i++)
            {
                var s = animator.GetCurrentAnimatorStateInfo(i);
                if (currentState[i] != s.nameHash)
                {
                    SendStateChange(i, s);
                    // Recorded after the report so the same state is not reported again on the
                    // next frame.
                    currentState[i] = s.nameHash;
                }
            }
        }
    }

    void OnEnable()
    {
        // OnEnable runs after Awake, so the animator is set. This reseeds the hashes so polling
        // does not compare against values left from before the component was disabled.
        CheckState();
    }

    void CheckState()
    {
        for (int i = 0; i < animator.layerCount; i++)
        {
            currentState[i] = animator.GetNextAnimatorStateInfo(i).nameHash;
        }
    }

    void SendStateChange(int layer, AnimatorStateInfo stateInfo)
    {
        // Handlers can read current to find the sender; it is null outside a report.
        current = this;
        if (stateChangeDelegate != null)
            stateChangeDelegate(layer, stateInfo);
        current = null;
    }

    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
    {
        return animator.GetCurrentAnimatorStateInfo(layerIndex);
    }

    public bool IsName(int layer, int nameHash)
    {
        // An inactive object answers false without querying its animator.
        if (!gameObject.activeInHierarchy)
            return false;

        return animator.GetCurrentAnimatorStateInfo(layer).nameHash == nameHash;
    }

    public bool IsName(int layer, string name)
    {
        if (!gameObject.activeInHierarchy)
            return false;

        return animator.GetCurrentAnimatorStateInfo(layer).IsName(name);
    }

    public bool IsTag(int layer, string tag)
    {
        if (!gameObject.activeInHierarchy)
            return false;

        return animator.GetCurrentAnimatorStateInfo(layer).IsTag(tag);
    }


    public void ChangeState(string stateName)
    {
        animator.Play(stateName);
    }

    public void ChangeState(string stateName, int layer)
    {
        animator.Play(stateName, layer);
    }
    public void ChangeState(string stateName, int layer, float normalizedTime)
    {
        animator.Play(stateName, layer, normalizedTime);
    }

    public void ChangeState(int nameHash)
    {
        animator.Play(nameHash);
    }
    public void ChangeState(int nameHash, int layer)
    {
        animator.Play(nameHash, layer);
    }
    public void ChangeState(int nameHash, int layer, float normalizedTime)
    {
        animator.Play(nameHash, layer, normalizedTime);
    }

    public void RegisterStateChangeDelegate(Action<int, AnimatorStateInfo> del)
    {
        stateChangeDelegate -= del;
        stateChangeDelegate += del;
        // Re-enabling the component resumes LateUpdate polling.
        this.enabled = true;
    }

    public void UnregisterStateChangeDelegate(Action<int, AnimatorStateInfo> del)
    {
        stateChangeDelegate -= del;
        // Once no delegates remain, the component is disabled so the per-frame polling stops.
        if (stateChangeDelegate == null && stateChangeDelegate == null)
            this.enabled = false;
    }
}
