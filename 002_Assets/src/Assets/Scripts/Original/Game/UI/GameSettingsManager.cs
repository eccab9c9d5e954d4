using UnityEngine;

/// <summary>
/// User settings of the game, kept in PlayerPrefs.
/// </summary>
public static class GameSettingsManager
{
    private const string LeftRightControlKey = "LeftRightControlOn";

    /// <summary>
    /// Mirrors the on-screen race controls (jump on the left, slide on the right).
    /// </summary>
    public static bool LeftRightControlOn
    {
        get { return PlayerPrefs.GetInt(LeftRightControlKey, 0) == 1; }
        set
        {
            PlayerPrefs.SetInt(LeftRightControlKey, value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }
}
