// Stands in for the LJSDK channel SDK (channel account and payment): logs the calls; a payment never completes,
// so OnPayed answers unpaid.
using System;
using UnityEngine;

public class LJSDK
{
    static readonly LJSDK s_Instance = new LJSDK();

    public static Action<bool, string> OnPayed;

    public static LJSDK Instance
    {
        get { return s_Instance; }
    }

    public void pay(int price, string productName, int count, string callBackInfo, string callBackUrl)
    {
        Debug.Log(string.Format("[LJSDK] pay {0} x{1} for {2} ({3}, {4}): unpaid", productName, count, price, callBackInfo, callBackUrl));
        if (OnPayed != null)
            OnPayed(false, "unpaid: no payment channel");
    }

    public void setExtData(string id, string roleId, string roleName, int roleLevel, int zoneId, string zoneName, int balance, int vip, string partyName)
    {
        Debug.Log(string.Format("[LJSDK] extdata {0} role {1} {2} lv {3} zone {4} {5}", id, roleId, roleName, roleLevel, zoneId, zoneName));
    }

    public void Logout(string customParams)
    {
        Debug.Log("[LJSDK] logout " + customParams);
    }

    public void exit()
    {
        Debug.Log("[LJSDK] exit");
    }

    public void releaseResource()
    {
        Debug.Log("[LJSDK] release");
    }
}
