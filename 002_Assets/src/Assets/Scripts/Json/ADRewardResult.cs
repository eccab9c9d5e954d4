/*
 * Applies a reward reply: with no error, the whole reply dictionary is handed to
 * GameManager.UpdatePlayerData; otherwise the error is logged.
 */
using UnityEngine;

public class ADRewardResult : IProcessJsonResult
{
    #region IProcessJsonResult Members

    public void ProcessResult(JsonHelper jsonData)
    {
        object error = jsonData["error"];
        if (error == null)
        {
            UnitySingleton<GameManager>.Instance.UpdatePlayerData(jsonData.ContentDictionary);
        }
        else
        {
            Debug.LogError(error);
        }
    }

    #endregion
}
