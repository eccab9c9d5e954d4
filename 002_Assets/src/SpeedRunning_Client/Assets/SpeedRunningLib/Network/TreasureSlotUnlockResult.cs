/*
 * 回傳
 * Error : null for no error
 * result : true for sucess, false for fail
 * unlockslot
 */
using System;
using System.Collections.Generic;
using UnityEngine;
 
// Treasure slot unlock result
public class TreasureSlotUnlockResult : IProcessJsonResult 
{    
    const ushort CongratulationStringId = 5085;
    const ushort GetInfoStringId = 5279;
	
	#region IProcessJsonResult members
	
	/// <summary>
	/// Applies the reply to a treasure slot unlock. On success it sets that slot's player-data
	/// flag, opens the matching panel, applies any new gold and jewel balances, reports spending
	/// and shows a message.
	/// </summary>
	public void ProcessResult(JsonHelper jsonData)
	{
		object objError = jsonData["error"];

        if (objError != null) {
            // A null, empty or non-string error is not logged.
            if (!string.IsNullOrEmpty(objError as string)) {
                Debug.LogError(objError as string);
            }
        }
        else {            
            // Nothing changes unless "unlockslot" is present and "result" is true. A missing
            // result counts as failure.
            object unlocklot = jsonData["unlockslot"];
            if (unlocklot != null) {
                object result = jsonData["result"];
                bool isSuccess = result != null ? (bool) result : false;
                if (!isSuccess) return;

                uint slotId = Convert.ToUInt32(unlocklot);
                // Only slots 1 to 3 exist. Any other id returns before any state or UI change.
                if (slotId != 1 && slotId != 2 && slotId != 3) {
                    return;
                }

                TreasureUI ui = UnitySingleton<UIManager>.Instance.TreasureUI.GetComponent<TreasureUI>();

                // Each slot has its own flag and panel: 1 is left, 2 is center and 3 is right.
                switch (slotId) {
                    case 1:
                        UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object> { { "TreasureUseSlot1", 1 } });
                        ui.LeftPanelUnlock();
                        break;
                    case 2:
                        UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object> { { "TreasureUseSlot2", 1 } });
                        ui.CenterPanelUnlock();
                        break;
                    case 3:
                        UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object> { { "TreasureUseSlot3", 1 } });
                        ui.RightPanelUnlock();
                        break;
                }

                object goldCoin = jsonData["GoldCoin"];
                object jewel = jsonData["Jewel"];
                // Balances are captured before the new values are applied so that the amount spent
                // can be reported. For example, Money going from 500 to 300 reports a loss of 200
                // with 300 left.
                uint oldMoney = UnitySingleton<GameManager>.Instance.Money;
                uint oldDiamond = UnitySingleton<GameManager>.Instance.Diamond;

                // Each currency is updated only when the reply includes it. A missing field leaves
                // that balance as it was and reports no loss.
                if (goldCoin != null) {
                    UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object> { { "GoldCoin", jsonData["GoldCoin"] } });
                }
                if (jewel != null) {
                    UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object> { { "Jewel", jsonData["Jewel"] } });
                }

                // Only decreases are reported. The unsigned subtraction runs only when the old
                // value is larger, so it cannot wrap.
                if (oldMoney > UnitySingleton<GameManager>.Instance.Money) {
                    DCCoin.lost("TreasureSlotUnlock", "GoldCoinToken", oldMoney - UnitySingleton<GameManager>.Instance.Money, UnitySingleton<GameManager>.Instance.Money);
                    Debug.Log("LostMoney_TreasureSlotUnlock");
                }

                if (oldDiamond > UnitySingleton<GameManager>.Instance.Diamond) {
                    DCCoin.lost("TreasureSlotUnlock", "JewelToken", oldDiamond - UnitySingleton<GameManager>.Instance.Diamond, UnitySingleton<GameManager>.Instance.Diamond);
                    Debug.Log("LostDiamond_TreasureSlotUnlock");
                }

                SharedMsgUI.Instance.ShowMsg(DataTableManager.GetString(5385), 1f, true);
            }
        }
	}
	
	#endregion
}
