/*
 * Applies the reply to an attribute upgrade. It releases the shared request lock, then maps "kind"
 * 0, 1 or 2 to the player-data key of the bonus level being raised. It stores the new level with
 * the new gold balance, redraws the main screen and shows a short message.
 */
using UnityEngine;
using System.Collections.Generic;

// Strengthen Attribute Result
public class StrengthenAttributeResult : IProcessJsonResult 
{
	#region IProcessJsonResult members

	public void ProcessResult(JsonHelper jsonData)
	{
		object objError = jsonData["error"];
		
		// The lock is released before the error check, so a failed or malformed reply still allows
		// the next request.
		ServerRequest.StrengthenAttributeLock = false;
		
		if (objError == null)
		{
			string bonusLevelKey = string.Empty;
            // Convert.ToByte accepts the number in whatever numeric or string form the JSON
            // decoder produced.
            byte kind = System.Convert.ToByte(jsonData["kind"]);			
			
			switch (kind)
			{
			case 0:
				bonusLevelKey = "HpBonusLevel";
				break;
			case 1:
                bonusLevelKey = "BallonBonusLevel";				
				break;
			case 2:
				bonusLevelKey = "CoinBonusLevel";				
				break;
			// Any other kind logs and returns without touching player data or the UI.
			default:
				Debug.LogError("Kind Error");
				return;
			}
			
			// Update Player Data
			UnitySingleton <GameManager>.Instance.UpdatePlayerData(
				new Dictionary<string, object>
					{{ "GoldCoin", jsonData["GoldCoin"] },
					 { bonusLevelKey, jsonData["level"] }});
			// Update UI
			UnitySingleton<UIManager>.Instance.ReflashUI( UIType.Main );
			SharedMsgUI.Instance.ShowMsg (DataTableManager.GetString (5064), 1f, true);
		}
		else
		{
            // Errors here use Debug.Log rather than LogError.
            Debug.Log (objError);
		}
	}

	#endregion
}
