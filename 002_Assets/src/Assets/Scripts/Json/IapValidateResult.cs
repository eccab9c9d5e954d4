/*
 * Handles the server's check of an in-app purchase. An error arrives as a dictionary holding a
 * platform and an error id, which are logged before the open message is closed. On success it
 * shows a success message, applies the new jewel balance and looks up the store row by the reply's
 * id. It then shows a gift notice when that row carries a gift treasure, and reports the payment
 * and any jewel gain.
 */
using UnityEngine;
using System.Collections.Generic;
using SpeedRunning.Schema.Json.StoreValidateSchema;

public class IapValidateResult : IProcessJsonResult
{
    const ushort IapGiftStringId = 5279;
    const ushort SuccessStringId = 5309;
    const ushort ConfirmStringId = 5068;

    #region IProcessJsonResult 成員
    public void ProcessResult(JsonHelper jsonData)
    {
        object error = jsonData["error"];
        if (error != null)
        {            
            JsonHelper h = new JsonHelper(error as Dictionary<string, object>);
            string platform = System.Convert.ToString(h["platform"]);
            
            string errorid = System.Convert.ToString(h["errorid"]);
            Debug.Log(string.Format("<color=cyan>{0}</color> platform got error <color=red>{1}</color>", platform, errorid));
            SharedMsgUI.Instance.Closed();

        }
        else
        {
            //=================== show message after purchasing ==================== 
            SharedMsgUI.Instance.ShowMsg(DataTableManager.GetString(SuccessStringId), 2f);
            SharedMsgUI.Instance.Closed();

            //=================== update jewel and diamond text ==================== 
            uint currentDiamond = UnitySingleton<GameManager>.Instance.Diamond;
            // The jewel balance was read just before this update, so the gain reported at the end
            // is the difference; the reply keys here are lower-case jewel, id and orderID.
            UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object>()
                        {
                            { "Jewel", jsonData["jewel"] },
                        });

            ushort storeId = System.Convert.ToUInt16(jsonData["id"]);
            StoreData storeData = DataTableManager.GetData(EnumDataTables.Store, storeId) as StoreData;

            string orderId = System.Convert.ToString(jsonData["orderID"]);

            // A GiftitemID of 0 skips the gift notice; otherwise it is shown only when the
            // treasure row also resolves, with the treasure name and GiftitemNumber filled into
            // the template and a confirm button.
            if (storeData != null && storeData.GiftitemID != 0)
            {
                TreasureData t = DataTableManager.GetData(EnumDataTables.Treasure, storeData.GiftitemID) as TreasureData;
                if (t != null)
                {
                    string msg = string.Format(DataTableManager.GetString(IapGiftStringId),
                        DataTableManager.GetString(t.TreasureNAME),
                        storeData.GiftitemNumber);
                    SharedMsgUI.Instance.ShowMsg(msg, DataTableManager.GetString(ConfirmStringId), null);
                }
            }

            // The payment is reported only with a non-empty order id and a known store row, using
            // that row's CNY price.
            if (!string.IsNullOrEmpty(orderId) && storeData != null)
            {
                //GA
                DCVirtualCurrency.paymentSuccess(orderId, storeData.ID.ToString(), storeData.CNYPrice, "CNY", "支付宝");
            }

            //GA
            if (currentDiamond < UnitySingleton<GameManager>.Instance.Diamond)
            {
                DCCoin.gain("Payment", "JewelToken", UnitySingleton<GameManager>.Instance.Diamond - currentDiamond, UnitySingleton<GameManager>.Instance.Diamond);
                Debug.Log("GainDiamond_Payment");
            }
        }
    }

    #endregion
}
