// Replacement for NGUI's UIPlayTween: plays the tweeners on its target, then runs onFinished and optionally disables the target.
using System.Collections.Generic;
using AnimationOrTween;
using UnityEngine;

public class UIPlayTween : MonoBehaviour
{
	public bool includeChildren = false;
	public DisableCondition disableWhenFinished = DisableCondition.DoNotDisable;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	UITweener[] mTweens;
	int mActive;
	bool mForward;

	public void Play(bool forward)
	{
		// Always plays this object's tweens; NGUI's UIPlayTween uses its tweenTarget, falling back
		// to this object only when that is unset.
		GameObject go = gameObject;
		if (!go.activeSelf) go.SetActive(true);
		mForward = forward;
		mTweens = includeChildren ? go.GetComponentsInChildren<UITweener>(true) : go.GetComponents<UITweener>();
		mActive = 0;

		if (mTweens.Length == 0)
		{
			Finish(go);
			return;
		}
		foreach (UITweener tw in mTweens)
		{
			++mActive;
			EventDelegate.Add(tw.onFinished, OnFinished, true);
		}
		foreach (UITweener tw in mTweens)
		{
			if (!tw.enabled) tw.Rewind(forward);
			tw.Play(forward);
		}
	}

	void OnFinished()
	{
		if (--mActive == 0) Finish(gameObject);
	}

	void Finish(GameObject go)
	{
		EventDelegate.Execute(onFinished);
		if ((mForward && disableWhenFinished == DisableCondition.DisableAfterForward) ||
			(!mForward && disableWhenFinished == DisableCondition.DisableAfterReverse))
			go.SetActive(false);
	}
}
