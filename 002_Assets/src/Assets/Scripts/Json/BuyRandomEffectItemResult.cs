/*
 * Applies the reply to buying a random effect item: on success it copies the new gold balance and
 * the newEffect value into player data, then redraws the main UI; an error is only logged.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuyRandomEffectItemResult : IProcessJsonResult
{
    #region IProcessJsonResult 成員
    public void ProcessResult(JsonHelper jsonData)
    {
        object error = jsonData["error"];
        if (error == null)
        {
            // The reply's newEffect field is stored under the RandomEffectItems key.
            Dictionary<string, object> result = 
                new Dictionary<string, object>() 
            {
                { "GoldCoin", jsonData["GoldCoin"] },	                                
                { "RandomEffectItems", jsonData["newEffect"]},                
            };           
            UnitySingleton<GameManager>.Instance.UpdatePlayerData(result);
            UnitySingleton<UIManager>.Instance.ReflashUI(UIType.Main);
        }
        else
        {
            Debug.Log(error);
        }
    }

    #endregion

}
