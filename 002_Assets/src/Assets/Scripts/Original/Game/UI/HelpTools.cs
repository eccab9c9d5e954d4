using UnityEngine;

/// <summary>
/// Small helpers for NGUI widgets and components.
/// </summary>
public static class HelpTools
{
    /// <summary>
    /// Plays the tween again from its start.
    /// </summary>
    public static void ReplayTween(UITweener tweener)
    {
        tweener.ResetToBeginning();
        tweener.PlayForward();
    }

    public static T GetComponentInChildren<T>(Component root, bool includeInactive) where T : Component
    {
        return root.gameObject.GetComponentInChildren<T>(includeInactive);
    }
}
