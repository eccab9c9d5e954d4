/*
 * Error
 * productprice
 */
using System.Collections.Generic;
using UnityEngine;
// Query U Point price Result
public class UPointQueryPriceResult : IProcessJsonResult 
{
	#region IProcessJsonResult members
	
	/// <summary>
	/// Handles the price list reply. It decodes "productprice" as a JSON array and rebuilds
	/// StoreInfo.MarketItems with one item per entry, using store_id as the product id and
	/// price_ind as the shown price. It then tells the jewel shop the refresh is done and opens it.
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
            object objProductPrice = jsonData["productprice"];
            if (objProductPrice != null) {
                List<object> priceList = MiniJSON.Json.Deserialize(objProductPrice as string) as List<object>;
                if (priceList != null) {
                    // The list is cleared before it is filled, so it holds only this reply's
                    // items. A missing or non-array field leaves the old list untouched and the
                    // shop closed.
                    Cynelor.Store.StoreInfo.MarketItems.Clear();
                    for (int i = 0; i < priceList.Count; i++) {
                        Dictionary<string, object> skuInfo = priceList[i] as Dictionary<string, object>;
                        int price = System.Convert.ToInt32(skuInfo["price_ind"]);
                        Cynelor.Store.MarketItem marketItem = new Cynelor.Store.MarketItem();
                        marketItem.ProductID = skuInfo["store_id"].ToString();
                        // The price is shown as a whole number after a dollar sign, for example
                        // price_ind 30 becomes "$30".
                        marketItem.MarketPriceAndCurrency = "$" + price;
                        Cynelor.Store.StoreInfo.MarketItems.Add(marketItem);
                    }
                        // These steps run even for an empty array, so the shop opens with no
                        // items.
                        JewelShopUI shopUI = UnitySingleton<UIManager>.Instance.DiamondShopUI.GetComponent<JewelShopUI>();
                        shopUI.OnMarketItemsRefreshFinished(string.Empty);
                        OpenCloseUICmd cmd = new OpenCloseUICmd(true, UIType.JewelShop);
                        cmd.Do();
                }
            }
        }
	}
	
	#endregion
}
