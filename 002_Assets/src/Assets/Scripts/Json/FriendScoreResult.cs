/*
 * Loads friend rankings: on success the friends field, which holds JSON text, is parsed with
 * MiniJSON into a dictionary and passed to GameManager.InitRankData; a non-empty string error is
 * logged instead.
 */
using UnityEngine;
using MiniJSON;
using System.Collections.Generic;

public class FriendScoreResult : IProcessJsonResult 
{
    #region IProcessJsonResult Members

    public void ProcessResult(JsonHelper jsonData)
    {
        var error = jsonData["error"];
        if (error != null)
        {
            if (!string.IsNullOrEmpty(error as string))
            {
                Debug.LogError(error as string);
            }
        }
        else
        {
            object f = jsonData["friends"];
            if (f != null)
            {
                Dictionary<string,object> friendScores = Json.Deserialize(f as string) as Dictionary<string,object>;
                UnitySingleton<GameManager>.Instance.InitRankData(friendScores);
            }
        }
    }

    #endregion
}
