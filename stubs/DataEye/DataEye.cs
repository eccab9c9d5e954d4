// Stands in for the DataEye analytics SDK (DCAgent, DCAccount, DCCoin, DCVirtualCurrency): logs each call.
using UnityEngine;

public class DCAgent
{
    static readonly DCAgent s_Instance = new DCAgent();

    public static DCAgent getInstance()
    {
        return s_Instance;
    }

    public void initWithAppIdAndChannelId(string appId, string channelId)
    {
        Debug.Log(string.Format("[DataEye] init app {0} channel {1}", appId, channelId));
    }

    public static void uploadNow()
    {
        Debug.Log("[DataEye] upload");
    }
}

public class DCAccount
{
    public static void login(string accountId)
    {
        Debug.Log("[DataEye] login " + accountId);
    }

    public static void logout()
    {
        Debug.Log("[DataEye] logout");
    }
}

public class DCCoin
{
    public static void gain(string reason, string coinType, uint gain, uint total)
    {
        Debug.Log(string.Format("[DataEye] coin gain {0} {1} +{2} = {3}", reason, coinType, gain, total));
    }

    public static void lost(string reason, string coinType, uint lost, uint total)
    {
        Debug.Log(string.Format("[DataEye] coin lost {0} {1} -{2} = {3}", reason, coinType, lost, total));
    }
}

public class DCVirtualCurrency
{
    public static void paymentSuccess(string orderId, string iapId, double currencyAmount, string currencyType, string paymentType)
    {
        Debug.Log(string.Format("[DataEye] payment {0} item {1} {2} {3} via {4}", orderId, iapId, currencyAmount, currencyType, paymentType));
    }
}
