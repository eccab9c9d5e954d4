/*
 * Applies a reply that sets the player's level, gold, jewels, AP, gift points and AP full time in
 * one UpdatePlayerData call, then logs a success message; a non-empty string error is logged
 * instead.
 */
using UnityEngine;
using System.Collections.Generic;

public class GoldenFingerResult : IProcessJsonResult
{
    #region IProcessJsonResult Members

    public void ProcessResult(JsonHelper jsonData)
    {
        object error = jsonData["error"];
        if (error != null)
        {
            if (!string.IsNullOrEmpty(error as string))
            {
                Debug.LogError(error as string);
            }
        }
        else
        {
            // The reply uses lower-case keys, so each one is copied under the capitalised key used
            // for player data, e.g. gp becomes GiftPoint.
            UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object>()
            {
                { "Level", jsonData["level"] },
                { "GoldCoin", jsonData["goldcoin"] },
                { "Jewel", jsonData["jewel"] },
                { "Ap", jsonData["ap"] },
                { "GiftPoint", jsonData["gp"] },
                { "ApFullTime", jsonData["apfulltime"] },
            });
            Debug.Log("設定成功");
        }
    }

    #endregion
}
