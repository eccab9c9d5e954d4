/*
 * Applies the server's replies to player-data updates, chosen by their "type" field: level
 * completion, character, skateboard and treasure upgrades, treasure box expansion, and treasure
 * sales. Each branch stores the server's new values in GameManager through UpdatePlayerData. It
 * compares Money and Diamond before and after to report gains or losses through DCCoin, then
 * refreshes the matching UI or shows a message. An error reply hides the level-complete screen and
 * drops the cached level result from PlayerPrefs. After a level completion, a pending share
 * request either posts to Facebook or offers to link the account.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using Facebook;

// Update Player Data Result Operator
public class UpdatePlayerDataResult : IProcessJsonResult
{
    private static Dictionary<string, int> rankDict;


    #region IProcessJsonResult members

    public void ProcessResult(JsonHelper jsonData)
    {
        object objError = jsonData["error"];

        // A null or empty error string falls through with no effect, because the else branch below
        // is not taken either.
        if (objError != null)
        {
            if (!string.IsNullOrEmpty(objError as string))
            {
                Debug.LogError(objError as string);
                // there must be something wrong while updating player data, the score won't be correct
                UnitySingleton<UIManager>.Instance.HideUI(UIType.LevelComplete);
                // These are the same five keys that the successful level-complete update deletes,
                // so both outcomes leave no cached result behind.
                PlayerPrefs.DeleteKey("player-cachedresult");
                PlayerPrefs.DeleteKey("player-rank");
                PlayerPrefs.DeleteKey("player-score");
                PlayerPrefs.DeleteKey("player-gainedexp");
                PlayerPrefs.DeleteKey("player-collectedcoins");
            }
        }
        else
        {
            // Replies with no type or an empty type do nothing. An unrecognised type matches no
            // case and changes nothing.
            object objType = jsonData["type"];
            if (objType != null)
            {
                string strType = (string)objType;

                if (string.IsNullOrEmpty(strType))
                {
                    return;
                }

                object objResult = jsonData["result"];
                // A missing "result" counts as false. Only the level-complete and treasure-upgrade
                // branches check it; the other branches apply their data regardless.
                bool bResult = objResult != null ? (bool)objResult : false;
                
                switch (strType)
                {
                    // On success this applies items first, then score, experience, gold, level,
                    // jewel and the four rank values, clears the cached result and hides the
                    // screen. The share handling after the if runs whatever the result was.
                    case "levelcompleteupdate":
                        if( bResult )
                        {
                            // Update Player Data
                            UnitySingleton<GameManager>.Instance.UpdatePlayerData(
                                new Dictionary<string, object>
                                { 
                                    { "Items", Json.Deserialize(jsonData["Items"] as string) },
                                } );

                            object objScore = jsonData["score"];
                            object goldCoin = jsonData["GoldCoin"];
                            object objExp = jsonData["exp"];
                            object objLevel = jsonData["level"];
                            uint newScore = 0;

                            // Without a "score" field only the items are applied. Level,
                            // currencies and ranks keep their old values, and the cached result
                            // stays in PlayerPrefs.
                            if (objScore != null)
                            {
                                newScore = System.Convert.ToUInt32(objScore);
                                
                                // The new level is compared before UpdatePlayerData runs, so
                                // GameManager.Level still holds the old level. For example, old 4
                                // and new 5 shows the level-up screen going from 4 to 5.
                                byte newLvl = System.Convert.ToByte(objLevel);                                
                                if (newLvl > UnitySingleton<GameManager>.Instance.Level)
                                {
                                    Debug.Log("Level Up!!!" );
                                    UnitySingleton<UIManager>.Instance.ShowUI( UIType.AccountLevelUp );
                                    // ShowUI is called first. The panel's data is filled only if
                                    // UIManager then holds an AccountLevelUpUI instance.
                                    if( UnitySingleton<UIManager>.Instance.AccountLevelUpUI)
                                    {
                                        UnitySingleton<UIManager>.Instance.AccountLevelUpUI.UpdateDate( UnitySingleton<GameManager>.Instance.Level, newLvl );
                                    }
                                    // The level-up is also reported to LJSDK with the account guid
                                    // and the player quick id.
                                    LJSDK.Instance.setExtData("levelUp", UnitySingleton<GameManager>.Instance.AccountGuid, UnitySingleton<GameManager>.Instance.PlayerQuickID, 1, 1, "SpeedRunning2", 0, 1, "1");
                                }

                                // Balances are captured before the update so that gains can be
                                // measured after it.
                                uint oldMoney = UnitySingleton<GameManager>.Instance.Money;
                                uint oldDiamond = UnitySingleton<GameManager>.Instance.Diamond;

                                UnitySingleton<GameManager>.Instance.UpdatePlayerData(
                                    new Dictionary<string, object> { 
                                        { "Score", newScore },
                                        { "Exp", objExp },
                                        { "GoldCoin" , goldCoin },
                                        { "Level", objLevel },
                                        { "Jewel", jsonData["Jewel"] },
                                        { "FirstRank", jsonData["firstrank"] },
                                        { "SecondRank", jsonData["secondrank"] },
                                        { "ThirdRank", jsonData["thirdrank"] },
                                        { "FourthRank", jsonData["fourthrank"] }
                                    });

                                // Only increases are reported in this branch. For example, Money
                                // going from 1200 to 1450 reports a gain of 250 with a balance of
                                // 1450.
                                if (oldMoney < UnitySingleton<GameManager>.Instance.Money)
                                {
                                    DCCoin.gain("LevelCompleteType", "GoldCoinToken", UnitySingleton<GameManager>.Instance.Money - oldMoney, UnitySingleton<GameManager>.Instance.Money);
                                    Debug.Log("GainMoney_LevelCompleteType");
                                }
                                                                
                                if (oldDiamond < UnitySingleton<GameManager>.Instance.Diamond) {
                                    DCCoin.gain("LevelCompleteType", "JewelToken", UnitySingleton<GameManager>.Instance.Diamond - oldDiamond, UnitySingleton<GameManager>.Instance.Diamond);
                                    Debug.Log("GainDiamond_LevelCompleteType");
                                }

                                // Clearing happens only after the server's values are applied. Any
                                // earlier return or missing score leaves the keys in place.
                                PlayerPrefs.DeleteKey("player-cachedresult");
                                PlayerPrefs.DeleteKey("player-rank");
                                PlayerPrefs.DeleteKey("player-score");
                                PlayerPrefs.DeleteKey("player-gainedexp");
                                PlayerPrefs.DeleteKey("player-collectedcoins");

                                UnitySingleton<UIManager>.Instance.HideUI(UIType.LevelComplete);

                                // The rank is refreshed from GameManager after the new score has
                                // been stored.
                                UnitySingleton<GameManager>.Instance.UpdateMyRank();
                            }
                        }

                        // The flag is reset before acting, so one click leads to one share
                        // attempt. The posted score is whatever GameManager.Score holds, which is
                        // the new score only if the update above was applied.
                        if (LevelCompleteUI.ShareButtonClicked) {
                            LevelCompleteUI.ShareButtonClicked = false;

                            if (FB.IsLoggedIn) {
                                string msg = "I score " + UnitySingleton<GameManager>.Instance.Score.ToString() + " in Petboard Go!! Can you beat it?";
                                // The feed post uses the official website from GameManager and
                                // fixed text built around the current score.
                                FB.Feed(string.Empty, UnitySingleton<GameManager>.Instance.GameOfficialWebsite,
                                    "Checkout my Petboard Go greatness!",
                                    "Petboard Go!!",
                                    msg,
                                    "http://203.0.113.10/Web/SpeedRunning/artwork.png", string.Empty, string.Empty, string.Empty, string.Empty, null, null);
                            }
                            else {
                                string msg = "Do you want to connect your account to facebook?";
                                // The prompt's title is empty. LoginFB is passed as the first
                                // callback and null as the second.
                                SharedMsgUI.Instance.ShowMsg(string.Empty, 
                                                             msg, 
                                                             DataTableManager.GetString(5068),
                                                             DataTableManager.GetString(5067),
                                                             new EventDelegate.Callback(LoginFB),
                                                             null);                               
                            }
                        }
                        break;
                    // The character upgrade does not check "result". It applies characters,
                    // treasures, gold and jewel from the reply, then reports any drop in either
                    // currency.
                    case "levelupchar":
                        uint oldCharLvUpMoney = UnitySingleton<GameManager>.Instance.Money;
                        uint oldCharLvUpDiamond = UnitySingleton<GameManager>.Instance.Diamond;

                        UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object> { 
                            { "Characters", Json.Deserialize(jsonData["Characters"] as string) }, 
                            { "Treasures", Json.Deserialize(jsonData["Treasures"] as string) },
                            { "GoldCoin", jsonData["GoldCoin"] },
                            { "Jewel", jsonData["Jewel"] }
                        });

                        if (oldCharLvUpMoney > UnitySingleton<GameManager>.Instance.Money)
                        {
                            DCCoin.lost("LevelUpCharacterType", "GoldCoinToken", oldCharLvUpMoney - UnitySingleton<GameManager>.Instance.Money, UnitySingleton<GameManager>.Instance.Money);
                            Debug.Log("LostMoney_LevelUpCharacterType");
                        }

                        if (oldCharLvUpDiamond > UnitySingleton<GameManager>.Instance.Diamond)
                        {
                            DCCoin.lost("LevelUpCharacterType", "JewelToken", oldCharLvUpDiamond - UnitySingleton<GameManager>.Instance.Diamond, UnitySingleton<GameManager>.Instance.Diamond);
                            Debug.Log("LostDiamond_LevelUpCharacterType");
                        }

                        ushort charId;
                        // The upgrade screen is filled only when "levelupcharid" parses as a
                        // ushort.
                        if (ushort.TryParse(jsonData["levelupcharid"].ToString(), out charId))
                        {                            
                            UnitySingleton<UIManager>.Instance.CharacterUpgradeUI.ShowData(UnitySingleton<GameManager>.Instance.GetCharacter(charId));
                        }  
                        break;
                    // The skateboard upgrade applies boards, gold and treasures, but not jewel, so
                    // only a gold loss is tracked.
                    case "levelupskateboard":
                        uint oldSkateboardLvUpMoney = UnitySingleton<GameManager>.Instance.Money;
                        UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object> 
                        { 
                            { "SkateBoards", Json.Deserialize(jsonData["SkateBoards"] as string) }, 
                            { "GoldCoin", jsonData["GoldCoin"] }, 
                            { "Treasures", Json.Deserialize(jsonData["Treasures"] as string) }
                        });

                        if (oldSkateboardLvUpMoney > UnitySingleton<GameManager>.Instance.Money)
                        {
                            DCCoin.lost("LevelUpSkateboardType", "GoldCoinToken", oldSkateboardLvUpMoney - UnitySingleton<GameManager>.Instance.Money, UnitySingleton<GameManager>.Instance.Money);
                            Debug.Log("LostMoney_LevelUpSkateboardType");
                        }

                        ushort skateboardId = 0;
                        // If the id is missing, skateboardId stays 0. A failed parse also leaves
                        // 0, since TryParse sets the out value to zero. In both cases ShowData
                        // still receives GetSkateboard(0).
                        if (jsonData.ContentDictionary.ContainsKey("levelupskateboardid"))
                        {
                            ushort.TryParse(jsonData["levelupskateboardid"].ToString(), out skateboardId);
                        }                                                                       
                        UnitySingleton<UIManager>.Instance.CharacterUpgradeUI.ShowData(UnitySingleton<GameManager>.Instance.GetSkateboard(skateboardId));
                        break;
                    case "leveluptreasure":
                        // On success this applies the treasures, then each currency present in the
                        // reply, reports losses and redraws the upgraded treasure's icon. On
                        // failure it shows a separate message and changes nothing.
                        if (bResult)
                        {                                                       
                            // Update Player Data
                            UnitySingleton<GameManager>.Instance.UpdatePlayerData(
                                new Dictionary<string, object>
                                { 
                                    { "Treasures", Json.Deserialize(jsonData["Treasures"] as string) },
                                } );

                            object goldCoin = jsonData["GoldCoin"];
                            object jewel = jsonData["Jewel"];
                            // Balances are captured after the treasures change but before the
                            // currencies change, so only currency changes are measured.
                            uint oldMoney = UnitySingleton<GameManager>.Instance.Money;
                            uint oldDiamond = UnitySingleton<GameManager>.Instance.Diamond;

                            if (goldCoin != null)
                            {
                                UnitySingleton<GameManager>.Instance.UpdatePlayerData(
                                    new Dictionary<string, object>
                                { 
                                    { "GoldCoin", jsonData["GoldCoin"] },
                                } );
                            }

                            if (jewel != null)
                            {
                                UnitySingleton<GameManager>.Instance.UpdatePlayerData(
                                    new Dictionary<string, object>
                                { 
                                    { "Jewel", jsonData["Jewel"] },
                                } );
                            }

                            if (oldMoney > UnitySingleton<GameManager>.Instance.Money)
                            {
                                DCCoin.lost("LevelUpTreasureType", "GoldCoinToken", oldMoney - UnitySingleton<GameManager>.Instance.Money, UnitySingleton<GameManager>.Instance.Money);
                                Debug.Log("LostMoney_LevelUpTreasureType");
                            }

                            if (oldDiamond > UnitySingleton<GameManager>.Instance.Diamond)
                            {
                                DCCoin.lost("LevelUpTreasureType", "JewelToken", oldDiamond - UnitySingleton<GameManager>.Instance.Diamond, UnitySingleton<GameManager>.Instance.Diamond);
                                Debug.Log("LostDiamond_LevelUpTreasureType");
                            }                                                        

                            SharedMsgUI.Instance.ShowMsg(DataTableManager.GetString(5391), 1f, true);

                            object obtreasureid = jsonData["upgradetreasureid"];
                            // The id goes through uint and is then cast to the ushort that
                            // GetTreasure takes.
                            Treasure treasureData = UnitySingleton<GameManager>.Instance.GetTreasure((ushort)System.Convert.ToUInt32(obtreasureid));    // 轉型
                            TreasureUpgradeUI ui = UnitySingleton<UIManager>.Instance.TreasureUpgradeUI.GetComponent<TreasureUpgradeUI>();
                            ui.RefreshIconUI(treasureData);                            
                        }
                        else
                        {                                                        
                            SharedMsgUI.Instance.ShowMsg(DataTableManager.GetString(5392), 1f, true);
                        }
                        break;
                    // Expanding the box applies the new capacity and jewel balance, and reports a
                    // jewel drop.
                    case "expandtreasurebox":
                        uint oldExpandBoxDiamond = UnitySingleton<GameManager>.Instance.Diamond;
                        UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object> { 
                            { "TreasureBoxCapacity", jsonData["TreasureBoxCapacity"] }, 
                            { "Jewel", jsonData["Jewel"] } 
                        });

                        if (oldExpandBoxDiamond > UnitySingleton<GameManager>.Instance.Diamond)
                        {
                            DCCoin.lost("ExpandTreasureBoxType", "JewelToken", oldExpandBoxDiamond - UnitySingleton<GameManager>.Instance.Diamond, UnitySingleton<GameManager>.Instance.Diamond);
                            Debug.Log("LostDiamond_ExpandTreasureBoxType");
                        }

                        SharedMsgUI.Instance.ShowMsg(DataTableManager.GetString(5388), 1f, true);
                        break;
                    // A sale applies the new treasures and gold, reports any gold gain, then
                    // redraws both the treasure box and every treasure panel.
                    case "selltreasure":
                        uint oldSellMoney = UnitySingleton<GameManager>.Instance.Money;
                        UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object> { { "Treasures", Json.Deserialize(jsonData["Treasures"] as string) }, { "GoldCoin", jsonData["GoldCoin"] } });
                        if (oldSellMoney < UnitySingleton<GameManager>.Instance.Money)
                        {
                            DCCoin.gain("SellTreasureType", "GoldCoinToken", UnitySingleton<GameManager>.Instance.Money - oldSellMoney, UnitySingleton<GameManager>.Instance.Money);
                            Debug.Log("GainMoney_SellTreasureType");
                        }

                        SharedMsgUI.Instance.ShowMsg(DataTableManager.GetString(5388), 1f, true);

                        TreasureBoxUI box = UnitySingleton<UIManager>.Instance.TreasureBoxUI.GetComponent<TreasureBoxUI>();
                        box.RefreshTreasureBox();

                        TreasureUI treasureUI = UnitySingleton<UIManager>.Instance.TreasureUI.GetComponent<TreasureUI>();
                        treasureUI.RefreshAllPanels();
                        break;
                }
            }
        }
	}
	
	#endregion

    /// <summary>
    /// Sets IsBindingAccountToFB even when already logged in. A Facebook login with these
    /// permissions starts only when not logged in, and its result goes to FBManager's
    /// LoginCallback.
    /// </summary>
    void LoginFB() {        
        UnitySingleton<GameManager>.Instance.IsBindingAccountToFB = true;
        if (!FB.IsLoggedIn) {            
            FB.Login("public_profile,user_friends,email,publish_actions", UnitySingleton<FBManager>.Instance.LoginCallback);            
        }
    }
}
