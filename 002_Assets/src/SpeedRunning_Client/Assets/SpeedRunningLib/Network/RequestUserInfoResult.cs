/*
 * 回傳
 * Error
 * id
 * fbid
 * name
 * level
 * race_records
 * roundfinished_records
 * kpi
 * equipitems
 */
using UnityEngine;

// Query fb friends information
public class RequestUserInfoResult : IProcessJsonResult
{
    #region IProcessJsonResult members

    public void ProcessResult(JsonHelper jsonData)
    {
        object objError = jsonData["error"];

        if (objError == null)
        {
            // Update Player Data
            UserInfoData userdata = new UserInfoData();
            // toObject is given the full response dictionary, not a nested object.
            userdata = Util.toObject<UserInfoData>(userdata, jsonData.ContentDictionary);

            UnitySingleton<ServerRequest>.Instance.CachUserInfo(userdata);

            UnitySingleton<UIManager>.Instance.ShowUserInfo(userdata);
        }
        else
        {
            Debug.LogError(objError);
        }
    }

    #endregion

    public RequestUserInfoResult()
    {
    }
}
