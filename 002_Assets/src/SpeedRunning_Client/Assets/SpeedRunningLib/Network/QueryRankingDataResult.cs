/*
 * Handles the ranking query reply. With no error it decodes the "playerscores" text into a list
 * for GameManager's global scores and takes the first entry of "myrank" as the player's own rank.
 * It then refreshes the global ranking page. An error reply only logs the error, and only when it
 * is a non-empty string.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

// Query global and friends ranking data result
public class QueryRankingDataResult : IProcessJsonResult
{
    #region IProcessJsonResult members

    public void ProcessResult(JsonHelper jsonData)
    {
        object objError = jsonData["error"];

        if (objError == null)
        {
            // Update Player Data
            object objRankData = jsonData["playerscores"];
            object objMyRank = jsonData["myrank"];

            if (objRankData != null)
            {
                // The fields hold JSON text nested inside the reply, so they are decoded a second
                // time. Anything that is not an array becomes null and is skipped.
                List<object> scoreList = Json.Deserialize(objRankData as string) as List<object>;
                if (scoreList != null)
                {
                    UnitySingleton<GameManager>.Instance.UpdateGlobalScores(scoreList);
                }
            }
            if (objMyRank != null)
            {
                List<object> myRankList = Json.Deserialize(objMyRank as string) as List<object>;
                if (myRankList != null && myRankList.Count > 0)
                {
                    // Only the first entry is used. If it is not a JSON object, myRank is null and
                    // is passed on as such.
                    Dictionary<string, object> myRank = myRankList[0] as Dictionary<string, object>;
                    UnitySingleton<GameManager>.Instance.UpdateMyRank(myRank);
                }
            }

            // The page refreshes even when both fields were missing, so it then shows the data
            // already held.
            GlobalRankingUI ui = UnitySingleton<UIManager>.Instance.GlobalRankingUI.GetComponent<GlobalRankingUI>();
            ui.RefreshRankPage();
        }
        else
        {
            if (!string.IsNullOrEmpty(objError as string))
            {
                Debug.LogError(objError as string);
            }
        }
    }

    #endregion

    public QueryRankingDataResult()
    {
    }
}
