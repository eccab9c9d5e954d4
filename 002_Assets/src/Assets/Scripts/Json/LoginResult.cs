/*
 * Processes the login reply. An error carries an errid, and a known LoginError id shows a
 * localized message whose callback can restart guest or Facebook login. On success it starts
 * resource updating, records the server time and daily reward state, and initialises activity
 * mail. It then stores the user record and tokens and loads the player's rank. Finally it either
 * starts the tutorial for a new user or moves to the StartScreen scene.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using SpeedRunning.Schema.Json.LoginResponseSchema;

public class LoginResult : IProcessJsonResult
{
    static EventDelegate.Callback gotoStartScreenScene;
    static EventDelegate.Callback startGuestLogin;

    #region IProcessJsonResult Members

    public void ProcessResult(JsonHelper jsonData)
    {
        var error = jsonData["error"];
        if (error != null)
        {
            JsonHelper e = new JsonHelper(error);
            int errId = System.Convert.ToInt32(e["errid"]);

            if (System.Enum.IsDefined(typeof(LoginError), errId))
            {
                // The message table is indexed by language and then directly by errId, so each
                // LoginError value must also be a valid message index.
                string message = StringIdConst.PreDefinedMsgs[StringData.LanguageSettingIndex][errId];
                string confirmText = "OK";
                EventDelegate.Callback callback = null;
                // An invalid guid gets a callback that clears both stored tokens and then starts a
                // guest login; an invalid Facebook token gets one that retries Facebook login; any
                // other id shows the message with no callback.
                switch ((LoginError)errId)
                {
                    case LoginError.GuidInvalid:
                        callback = () =>
                        {
                            PlayerPrefs.SetString("token-guest", string.Empty);
                            PlayerPrefs.SetString("token-access", string.Empty);
                            UnitySingleton<ServerRequest>.Instance.GuestLogin();
                        };
                        break;
                    case LoginError.FbTokenInvalid:
                        callback = () =>
                        {
                            UnitySingleton<ServerRequest>.Instance.FBLogin();
                        };
                        break;
                    default:
                        break;
                }                

                SharedMsgUI.Instance.AddMsgToMainThread(message, confirmText, callback);
            }
        }
        else
        {
            // Resource updating is started and the file update marked finished before any field of
            // the reply is applied.
            ResourceCenter.InitialInstance("http://203.0.113.10/GameFiles/com.example.speedrunning_global/android/");
            ResourceCenter.StartUpdate();
            UnitySingleton<GameManager>.Instance.FinishFileUpdate();

            object serverTime = jsonData["time"];
            if (serverTime != null)
            {
                System.DateTime st;
                // If parsing fails, st is left as DateTime.MinValue and is still passed on.
                System.DateTime.TryParse(serverTime as string, out st);
                UnitySingleton<GameManager>.Instance.InitServerLoginTime(st);
            }
            
            object dailyReward = jsonData["dailyreward"];
            if (dailyReward != null)
            {
                UnitySingleton<GameManager>.Instance.InitDailyReward((bool)dailyReward);
            }

            // 初始化 活动时间 
            UnitySingleton<GameManager>.Instance.IniActivityMail();

            object users = jsonData["user"];
            if (users != null)
            {
                JsonHelper user = new JsonHelper(Json.Deserialize(users as string));

                string guid = (string)user["Guid"];
                string fbId = (string)user["FbId"];
                object accessToken = user["AccessToken"];

                // An empty FbId is treated as a guest account, whose guid is saved under
                // token-guest before the user record is applied; otherwise the record is applied
                // and rank and game-complete count are refreshed too.
                if (string.IsNullOrEmpty(fbId))
                {
                    if (guid != null)
                    {
                        PlayerPrefs.SetString("token-guest", guid);
                        UnitySingleton<GameManager>.Instance.UpdatePlayerData(user.ContentDictionary);
                        Debug.Log("Guest login success!");
                    }
                }
                else
                {
                    Debug.Log("FB login success with id: " + fbId);
                    UnitySingleton<GameManager>.Instance.UpdatePlayerData(user.ContentDictionary);
                    UnitySingleton<GameManager>.Instance.UpdateMyRank();
                    UnitySingleton<GameManager>.Instance.UpdateGameCompleteCount();
                }
                // The access token is stored whenever it is present, for either kind of account.
                if (accessToken != null)
                {
                    PlayerPrefs.SetString("token-access", accessToken as string);
                }

                DCAgent.getInstance().initWithAppIdAndChannelId("YOUR_DATAEYE_APP_ID", "channelId");
                DCAccount.login(guid);
                DCAgent.uploadNow();
            }

            object myData = jsonData["myrank"];
            if (myData != null)
            {
                // myrank is JSON text for a list; only its first entry is used, and an empty list
                // or one that does not parse is ignored.
                List<object> myObj = Json.Deserialize(myData as string) as List<object>;
                
                if (myObj != null && myObj.Count > 0)
                {
                    Dictionary<string, object> dataDict = myObj[0] as Dictionary<string, object>;
                    UnitySingleton<GameManager>.Instance.UpdateMyRank(dataDict);
                }
            }

            //tutorial
            object isNewUser = jsonData["newuser"];
            // A missing newuser field counts as false, which sends the player to StartScreen.
            bool needsTutorial = isNewUser == null ? false : (bool)isNewUser;
            int tutorialFinishedLocal = PlayerPrefs.GetInt("tutorial_done");            

            if (needsTutorial)
            {
                UnitySingleton<TutorialManager>.Instance.StartTutorial();

                //GA
                LJSDK.Instance.setExtData("createRole",
                                                UnitySingleton<GameManager>.Instance.AccountGuid,
                                                UnitySingleton<GameManager>.Instance.PlayerQuickID,
                                                1,
                                                1,
                                                "SpeedRunning2",
                                                0,
                                                1,
                                                "1");
            }
            else
            {
                UnitySingleton<GameManager>.Instance.ChangeToScene("StartScreen");
            }
        }
    }

    #endregion
}
