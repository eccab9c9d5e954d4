using System.Collections.Generic;
using UnityEngine;

// The jewel shop: lists the store's market items once their prices are known.
public class JewelShopUI : MonoBehaviour
{
	public List<string> Prices = new List<string>();

	public void OnMarketItemsRefreshFinished(string message)
	{
		Prices.Clear();
		foreach (var item in Cynelor.Store.StoreInfo.MarketItems)
			Prices.Add(item.ProductID + " " + item.MarketPriceAndCurrency);
	}
}
