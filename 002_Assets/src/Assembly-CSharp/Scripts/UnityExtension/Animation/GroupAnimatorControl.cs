/*
 * Forwards Play and the parameter setters to a list of Animators. Awake fills the list from this
 * object and its children, including inactive ones. Later calls can replace the list, add to it or
 * remove from it, for each GameObject given. Every forward skips null or destroyed entries.
 * Animators handled here have logWarnings turned off.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// custom class to play more animatiors, auto find child, or manually set animators
/// </summary>
public class GroupAnimatorControl : MonoBehaviour {
	private Animator anim = null;
	private List<Animator> anims = null;
	void Awake () {
        IniAnimatorFromChild();
	}
	// initialize Animators by list
	public void IniAnimator(List<Animator> animators)
	{
		// The caller's list is stored by reference, so later changes to it by the caller are seen
		// here.
		anims = animators;
        foreach (var i in anims)
        {
            if(i)
                i.logWarnings = false;
        }
	}
	// initialize Animators by finding child objects with Animator component
	public void IniAnimatorFromChild()
	{
        // Passing true includes inactive children. GetComponentsInChildren also returns an
        // Animator on this object itself.
        anims = new List<Animator>(GetComponentsInChildren<Animator>(true));
        foreach (var i in anims)
        {
            if (i)
                i.logWarnings = false;
        }
	}
	// add all Animator from given gameobject
	public void AddAnimator(GameObject go)
	{
		if(!go)
			return;
		
		// Without the true flag only active animators are found. The Contains check keeps the list
		// free of duplicates.
		Animator[] animator_list = go.GetComponentsInChildren<Animator>();
		foreach(Animator animator_component in animator_list)
		{
			if(!anims.Contains(animator_component))
			{
				anims.Add(animator_component);
                animator_component.logWarnings = false;
			}
		}
	}
	// remove all Animator from given gameobject
	public void RemoveAnimator(GameObject go)
	{
		if(!go)
			return;
	
		Animator[] animator_list = go.GetComponentsInChildren<Animator>();
		foreach(Animator animator_component in animator_list)
		{
			// Remove does nothing for animators not in the list. Inactive ones under go are not
			// found, so they stay in the list.
			anims.Remove(animator_component);
		}
	}
// wrapper for Animator interface
	public void Play(string stateName)
	{
		if (anim != null)
			anim.Play(stateName);
		
		if (anims != null)
		{
			foreach (Animator subanim in anims)
			{
				// Unity's overloaded null comparison also skips animators whose objects were
				// destroyed after being listed.
				if (subanim != null)
					subanim.Play(stateName);
			}
		}
	}
    
#region Parameters
	/// <summary>
	/// Each setter below uses the same pattern as Play. The int overloads expect hashes such as
	/// those from Animator.StringToHash.
	/// </summary>
	public void SetBool(string param, bool value)
	{
		if (anim != null)
			anim.SetBool(param, value);
		
		if (anims != null)
		{
			foreach (Animator subanim in anims)
			{
				if (subanim != null)
					subanim.SetBool(param, value);
			}
		}
	}
	
	public void SetBool(int paramHash, bool value)
	{
		if (anim != null)
			anim.SetBool(paramHash, value);
		
		if (anims != null)
		{
			foreach (Animator subanim in anims)
			{
				if (subanim != null)
					subanim.SetBool(paramHash, value);
			}
		}
	}
	

	public void SetTrigger(string param)
	{
		if (anim != null)
			anim.SetTrigger(param);
		
		if (anims != null)
		{
			foreach (Animator subanim in anims)
			{
				if (subanim != null)
					subanim.SetTrigger(param);
			}
		}
	}
	
	public void SetTrigger(int paramHash)
	{
		if (anim != null)
			anim.SetTrigger(paramHash);
		
		if (anims != null)
		{
			foreach (Animator subanim in anims)
			{
				if (subanim != null)
					subanim.SetTrigger(paramHash);
			}
		}
	}

	public void SetInteger(string param, int value)
	{
		if (anim != null)
			anim.SetInteger(param, value);
		
		if (anims != null)
		{
			foreach (Animator subanim in anims)
			{
				if (subanim != null)
					subanim.SetInteger(param, value);
			}
		}
	}
	
	public void SetInteger(int paramHash, int value)
	{
		if (anim != null)
			anim.SetInteger(paramHash, value);
		
		if (anims != null)
		{
			foreach (Animator subanim in anims)
			{
				if (subanim != null)
					subanim.SetInteger(paramHash, value);
			}
		}
	}
	
	public void SetFloat(string param, float value)
	{
		if (anim != null)
			anim.SetFloat(param, value);
		
		if (anims != null)
		{
			foreach (Animator subanim in anims)
			{
				if (subanim != null)
					subanim.SetFloat(param, value);
			}
		}
	}
	
	public void SetFloat(int paramHash, float value)
	{
		if (anim != null)
			anim.SetFloat(paramHash, value);
		
		if (anims != null)
		{
			foreach (Animator subanim in anims)
			{
				if (subanim != null)
					subanim.SetFloat(paramHash, value);
			}
		}
	}
#endregion
}
