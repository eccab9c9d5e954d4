/*
 * 收取所有郵件。
 * 
 * 回傳
 * Error
 * GiftPoint (server)
 * Ap (server)
 * ApFullTime (server)
 * sendmark
 * mailbox
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// Applies the reply to taking every mail at once. On success it writes GiftPoint, Ap, ApFullTime,
/// the mailbox and the send marks into GameManager in one call, shows a confirmation, and redraws
/// the mailbox and main screens.
/// </summary>
public class ReceiveAllMailResult : IProcessJsonResult
{
    #region IProcessJsonResult members

    public void ProcessResult(JsonHelper jsonData)
    {
        object objError = jsonData["error"];

        if (objError == null)
        {
            // Update Player Data
            UnitySingleton<GameManager>.Instance.UpdatePlayerData(
            new Dictionary<string, object>
                    { 
                        { "GiftPoint", jsonData["GiftPoint"] }, 
                        { "Ap", jsonData["Ap"] }, 
                        { "ApFullTime", jsonData["fulltime"] } ,
                        { "MailBox", Json.Deserialize(jsonData["mailbox"] as string)},
                        { "MailSendMark", Json.Deserialize(jsonData["sendmark"] as string)}
            });

            SharedMsgUI.Instance.ShowMsg(DataTableManager.GetString(5228), "OK", null);

            UnitySingleton<UIManager>.Instance.ReflashUI(UIType.MailBox);
            UnitySingleton<UIManager>.Instance.ReflashUI(UIType.Main);
        }
        else
        {
            // Any error object is logged, including a non-string one.
            Debug.LogError(objError);
        }
    }

    #endregion
}
