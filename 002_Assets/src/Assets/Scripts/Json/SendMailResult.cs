/*
 * Applies the reply to sending mail: on success it updates gift points, records the reply's
 * sendmark time for the receiver in MailSendMark, and refreshes the main UI; an error is logged.
 */
using UnityEngine;
using System.Collections.Generic;
using SpeedRunning.Schema.Json.SendMailSchema;

public class SendMailResult : IProcessJsonResult
{
    #region IProcessJsonResult Members

    public void ProcessResult(JsonHelper jsonData)
    {
        object error = jsonData["error"];
        if (error == null)
        {
            UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object>()
            {                
                { "GiftPoint", jsonData["GiftPoint"]},	                                
            });

            string receiver = (string)jsonData["receiver"];

            System.DateTime dt = (System.DateTime)System.Convert.ChangeType(jsonData["sendmark"], typeof(System.DateTime));
            // The key check makes a repeat send to the same receiver overwrite its mark rather
            // than add a second entry.
            if (UnitySingleton<GameManager>.Instance.MailSendMark.ContainsKey(receiver))
            {
                UnitySingleton<GameManager>.Instance.MailSendMark[receiver] = dt;
            }
            else
            {
                UnitySingleton<GameManager>.Instance.MailSendMark.Add(receiver, dt);
            }
            UnitySingleton<UIManager>.Instance.ReflashUI(UIType.Main);
        }
        else
        {
            Debug.LogError(error);
        }
    }

    #endregion
}
