using System;
using System.Collections;
using UnityEngine;

// Plays the gacha (summon) animation for a draw, then hands the drawn value to the caller.
public class SummonAniPlayer : MonoBehaviour
{
	public const float AnimationTime = 2f;

	public string Kind;
	public object Value;

	public static SummonAniPlayer Instance
	{
		get { return UnitySingleton<UIManager>.Instance.Panel("SummonAniPlayer", typeof(SummonAniPlayer), true).GetComponent<SummonAniPlayer>(); }
	}

	public void SetSummonResult(string kind, object value, Action<object> onFinished)
	{
		Kind = kind;
		Value = value;
		StartCoroutine(Play(value, onFinished));
	}

	IEnumerator Play(object value, Action<object> onFinished)
	{
		yield return new WaitForSeconds(AnimationTime);
		if (onFinished != null)
			onFinished(value);
	}
}
