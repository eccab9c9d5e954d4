/*
 * Error
 * transactionid
 * amount
 * storeid
 * callbackurl
 */
using UnityEngine;
 
// U Point start purchase response
public class UPointStartPurchaseResponse : IProcessJsonResult 
{	
	#region IProcessJsonResult members
	
	/// <summary>
	/// Starts a payment. On success it reads the transaction id, amount, store id and callback URL,
	/// then passes them with StoreSettings.UPointSecretToken to UPointSDK.BuyItem. An empty
	/// transaction id stops the purchase.
	/// </summary>
	public void ProcessResult(JsonHelper jsonData)
	{
		object objError = jsonData["error"];

        if (objError != null) {
            if (!string.IsNullOrEmpty(objError as string)) {
                Debug.LogError(objError as string);
            }
        }
        else {
            // Every field is turned into text with ToString, so a numeric amount reaches BuyItem
            // as a string.
            string transactionID = jsonData["transactionid"].ToString();            
            if (!string.IsNullOrEmpty(transactionID)) {
                string amount = jsonData["amount"].ToString();
                string skuID = jsonData["storeid"].ToString();
                string callbackUrl = jsonData["callbackurl"].ToString();
                
                Cynelor.Store.UPointSDK.BuyItem(Cynelor.Store.StoreSettings.UPointSecretToken, transactionID, amount, skuID, callbackUrl);
            }
        }
	}
	
	#endregion
}
