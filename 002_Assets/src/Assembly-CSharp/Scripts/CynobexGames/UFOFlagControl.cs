/*
 * Pauses the serialized flag Animator, or re-enables it and replays "Flag" from time zero.
 */
using UnityEngine;

public class UFOFlagControl : MonoBehaviour {
	[SerializeField]
	Animator flagAnimator;
	
	void Start () {
	
	}
	
	void Update () {
	
	}
	
	public void StopAnim()
	{
		flagAnimator.enabled = false;
	}
	
	public void StartAnim()
	{
		flagAnimator.enabled = true;
		flagAnimator.Play("Flag", -1, 0f);
	}
}
