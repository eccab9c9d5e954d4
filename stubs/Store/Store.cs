// Stands in for the app-store billing and UPoint payment plugin (Cynelor.Store): billing is not supported and a
// purchase stays unpaid; only a test's own SetBillingSupported call says otherwise.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cynelor.Store
{
    public static class StoreEvents
    {
        static bool s_BillingSupported;
        static Action s_OnBillingSupported;
        static Action s_OnBillingNotSupported;

        // A listener hears the store's current answer as soon as it subscribes.
        public static event Action OnBillingSupported
        {
            add { s_OnBillingSupported += value; if (s_BillingSupported) value(); }
            remove { s_OnBillingSupported -= value; }
        }

        public static event Action OnBillingNotSupported
        {
            add { s_OnBillingNotSupported += value; if (!s_BillingSupported) value(); }
            remove { s_OnBillingNotSupported -= value; }
        }

        public static void SetBillingSupported(bool supported)
        {
            s_BillingSupported = supported;
            Action handlers = supported ? s_OnBillingSupported : s_OnBillingNotSupported;
            if (handlers != null)
                handlers();
        }
    }

    public class MarketItem
    {
        public string ProductID;
        public string MarketPriceAndCurrency;
    }

    public static class StoreInfo
    {
        public static List<MarketItem> MarketItems = new List<MarketItem>();
    }

    public static class StoreSettings
    {
        public static string UPointSecretToken = string.Empty;
    }

    public static class UPointSDK
    {
        // No payment channel here: the purchase is not paid.
        public static bool BuyItem(string secretToken, string transactionId, string amount, string skuId, string callbackUrl)
        {
            Debug.Log(string.Format("[UPoint] BuyItem {0} sku {1} amount {2}: unpaid", transactionId, skuId, amount));
            return false;
        }
    }
}
