/*
 * Handles the reply to entering a level: it marks the enter request finished, then on success
 * clears the temporary cost display, applies the gold and jewel balances, raises the use counts of
 * the current character, skateboard and equipped treasures, and runs EnterLevelResultCallBack.
 */
using UnityEngine;
using System.Collections.Generic; 
using SpeedRunning.Schema.Json.EnterSchema;

public class EnterLevelResult : IProcessJsonResult
{
    /// <summary>
    /// Invoked only on a successful reply and reset to null after every reply, so each assignment
    /// runs at most once.
    /// </summary>
    public static System.Action EnterLevelResultCallBack;

    #region IProcessJsonResult 成員
    public void ProcessResult(JsonHelper jsonData)
    {
        // Runs before the error check, so the request is marked finished even when the server
        // returns an error.
        UnitySingleton<ServerRequest>.Instance.FinishEnterLevel();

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
            UnitySingleton<UIManager>.Instance.ClearTempCostDisplay();

            UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object>()
            {
                { "GoldCoin", jsonData["GoldCoin"] },
                { "Jewel", jsonData["Jewel"] },
            });
            // Any exception while counting is swallowed, so the balances stay applied and the
            // callback below still runs.
            try
            {
                UnitySingleton<GameManager>.Instance.CurrentCharacter.UsedCount++;
                UnitySingleton<GameManager>.Instance.CurrentSkateboard.UsedCount++;
                foreach (var t in UnitySingleton<GameManager>.Instance.GetCurrentEquipedTreasures())
                {
                    if (t != null)
                    {
                        t.UsedCount++;
                    }
                }
            }
            catch 
            {                
            }

            if (EnterLevelResultCallBack != null)
            {
                EnterLevelResultCallBack();
            }
        }
        EnterLevelResultCallBack = null;
    }
    #endregion

}
