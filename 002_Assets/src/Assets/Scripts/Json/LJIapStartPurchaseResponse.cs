/*
 * Starts a payment through LJSDK once the server has opened a purchase. It reads the store id and
 * callback URL from the reply, looks up the store row, and calls LJSDK pay with the price, the
 * goods amount and an order string made of the player GUID and the store id.
 */
using System;
using SpeedRunning.Schema.Json.IapSchema; 

public class LJIapStartPurchaseResponse : IProcessJsonResult
{
    static System.Action<bool, string> OnTransactionPending;

    public void ProcessResult(JsonHelper jsonData)
    {
        object error = jsonData["error"];
        if (error != null)
        {
            if (!string.IsNullOrEmpty(error as string))
            {
                UnityEngine.Debug.LogError(error as string);
            }
        }
        else
        {
            ushort storeId = 0;
            // A store id that fails to parse stays 0, which returns below without paying.
            ushort.TryParse(jsonData["storeid"].ToString(), out storeId);
            string cbUrl = jsonData["cburl"].ToString();

            if (storeId == 0)
            {
                return;
            }

            StoreData storeData = DataTableManager.GetData(EnumDataTables.Store, storeId) as StoreData;
            if (storeData.ID == storeId)
            {
                // The CNY price is scaled by 100 and rounded rather than truncated, e.g. 6 becomes
                // 600 and 0.99 becomes 99.
                int price = (int)Math.Round(storeData.CNYPrice * 100);
                // The payment handler logs the result message, removes itself so it runs once, and
                // closes the open message.
                LJSDK.OnPayed = (isSucess, msg) =>
                {
                    UnityEngine.Debug.LogWarning(msg);
                    LJSDK.OnPayed = null;
                    SharedMsgUI.Instance.Closed();
                };
                UnityEngine.Debug.LogWarning(string.Format("Price: {0}, Amount: {1}", price, storeData.Goods));
                LJSDK.Instance.pay(price, "Jewel", (int)storeData.Goods, UnitySingleton<GameManager>.Instance.PlayerGUID + ":" + storeId, cbUrl);
            }
        }
    }
}
