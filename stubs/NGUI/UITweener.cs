// Replacement for NGUI's UITweener: runs a factor from 0 to 1 (or back) over `duration` in Update, samples it, then runs onFinished.
using System.Collections.Generic;
using UnityEngine;

namespace AnimationOrTween
{
	public enum DisableCondition { DisableAfterReverse = -1, DoNotDisable = 0, DisableAfterForward = 1 }
}

public abstract class UITweener : MonoBehaviour
{
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float mFactor;
	float mAmountPerDelta = 1f;

	public void PlayForward() { Play(true); }

	public void Play(bool forward)
	{
		float amount = Mathf.Abs(mAmountPerDelta);
		mAmountPerDelta = forward ? amount : -amount;
		enabled = true;
		Update();
	}

	// Back to the start of the given direction (an idle tween played again by UIPlayTween starts over).
	internal void Rewind(bool forward)
	{
		float amount = Mathf.Abs(mAmountPerDelta);
		mAmountPerDelta = forward ? amount : -amount;
		ResetToBeginning();
	}

	public void ResetToBeginning()
	{
		mFactor = mAmountPerDelta < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	void Update()
	{
		mAmountPerDelta = (duration > 0f ? 1f / duration : 1000f) * Mathf.Sign(mAmountPerDelta);
		mFactor += mAmountPerDelta * Time.deltaTime;

		if (mFactor > 1f || mFactor < 0f)
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
		else Sample(mFactor, false);
	}

	public void Sample(float factor, bool isFinished)
	{
		OnUpdate(Mathf.Clamp01(factor), isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);
}
