/*
 * 接收單一郵件。
 * 
 * 回傳
 * Error
 * GiftPoint (server)
 * Ap (server)
 * ApFullTime (server)
 * mailguid
 * sendmark
 * 
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Applies the reply to taking one mail. It updates GiftPoint, Ap and ApFullTime, marks the mail
/// named by "mailguid" as deleted, and stores "sendmark" as the latest send time for that mail's
/// sender.
/// </summary>
public class ReceiveMailResult : IProcessJsonResult 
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
                    { "ApFullTime", jsonData["fulltime"] } 
                });

            // Update MailBox
            string mid = (string)jsonData["mailguid"];
            // Convert.ChangeType turns the "sendmark" value into a DateTime before the mailbox is
            // looked up.
            System.DateTime sendmark = (System.DateTime)System.Convert.ChangeType(jsonData["sendmark"], typeof(System.DateTime));
            MailData mail;
            if (UnitySingleton<GameManager>.Instance.MailBox.TryGetValue(mid, out mail))
            {
                // The entry is only flagged and stays in MailBox.
                mail.delete = true;

                // Inserting or overwriting keeps exactly one send mark per sender id. An unknown
                // mail id skips both steps, but the screens below still redraw.
                if (UnitySingleton<GameManager>.Instance.MailSendMark.ContainsKey(mail.sender_fbid))
                {
                    UnitySingleton<GameManager>.Instance.MailSendMark[mail.sender_fbid] = sendmark;
                }
                else
                {
                    UnitySingleton<GameManager>.Instance.MailSendMark.Add(mail.sender_fbid, sendmark);
                }
            }
            UnitySingleton<UIManager>.Instance.ReflashUI(UIType.MailBox);
            UnitySingleton<UIManager>.Instance.ReflashUI(UIType.Main);
        }
        else
        {
            Debug.LogError(objError);
        }
    }

    #endregion

    public ReceiveMailResult()
    {
    }
}
