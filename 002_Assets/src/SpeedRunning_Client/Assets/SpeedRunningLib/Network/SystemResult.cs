/* {"st":"0","pl":{"message":"OS sign error"}} */

using Facebook;
using SpeedRunning.Schema.Json.SystemResponseSchema;
using System;
using UnityEngine;

public class SystemResult : IProcessJsonResult {
    static EventDelegate.Callback s_OnOk;
    static EventDelegate.Callback s_OnCancel;

    public void ProcessResult(JsonHelper jsonData) {
        var result = Convert.ToInt32(jsonData["st"]);
        // A code that SysType does not define is dropped without any message.
        if (!Enum.IsDefined(typeof(SysType), result)) return;

        SysType systemResponse = (SysType)result;
        // The message table is indexed by code plus one in the row for the current language
        // setting. For example, code 0 reads entry 1.
        string msg = StringIdConst.PreDefinedMsgs[StringData.LanguageSettingIndex][result + 1];
        string okLabel = "OK";
        EventDelegate.Callback onOk = null;
        switch (systemResponse) {
            case SysType.AppVerTooOld:
                // Pressing OK opens an external store page in the browser or store app.
                onOk = delegate() {
                    Application.OpenURL( "https://play.google.com/store/apps/details?id=com.example.speedrunning.global" );
                };
                break;
            case SysType.FileVerTooOld:
                // "fv" is read only when OK is pressed, so the closure keeps jsonData alive until
                // then.
                onOk = delegate() {                   
                    int fileVer = Convert.ToInt32(jsonData["fv"]);
                    UnitySingleton<GameManager>.Instance.StartCheckUpdate(fileVer);
                };
                break;
            case SysType.TokenExpired:
                onOk = delegate() {
                    // Deleting the saved token forces a new login. The scene change and Facebook
                    // init are skipped when the login screen is already shown.
                    PlayerPrefs.DeleteKey("token-access");
                    if (UnitySingleton<SceneManager>.Instance.CurrentSceneName != "LoginScreen") {
                        UnitySingleton<GameManager>.Instance.ChangeToScene("LoginScreen");
                        UnitySingleton<FBManager>.Instance.Init();
                    }
                };
                break;
            default:
                break;
        }

        // Every defined code shows a message. onOk stays null for codes that have no action.
        SharedMsgUI.Instance.AddMsgToMainThread( msg, okLabel, onOk);
    }	
}
