using UnityEngine;

/// <summary>
/// Tweens the NumberUI on the same object from one value to another.
/// </summary>
public class TweenNumberUI : UITweener
{
    public int from;
    public int to;

    private NumberUI numberUI;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        if (numberUI == null)
        {
            numberUI = GetComponent<NumberUI>();
        }
        if (numberUI != null)
        {
            numberUI.Value = Mathf.RoundToInt(Mathf.Lerp(from, to, factor));
        }
    }
}
