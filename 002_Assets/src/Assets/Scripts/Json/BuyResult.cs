/*
 * Applies the server reply to a purchase, chosen by its type field: a character, a draw (type
 * skateboard, whose egg field names what was drawn), gold coins, or AP. Each branch reads the
 * balances first, applies the reply's new values through GameManager.UpdatePlayerData, and then
 * reports to DCCoin the difference between the old and new balances. Most draws then call
 * SummonAniPlayer.SetSummonResult, passing one of the After...Animation methods as the callback
 * that shows the reward. After the switch, including for unknown types, gift points are applied
 * again if present and the gift lottery UI is hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using SpeedRunning.Schema.Json.BuyResponseSchema;

public class BuyResult : IProcessJsonResult
{
    /// <summary>
    /// String table ids looked up through DataTableManager.GetString for the reward notices and the
    /// success message.
    /// </summary>
    const ushort CongratulationStringId = 5085;
    const ushort GetInfoStringId = 5279;
    const ushort SuccessStringId = 5309;
    const ushort MoneyStringId = 5158;
    const ushort DiamondStringId = 5159;
    const ushort ApStringId = 5311;
    /// <summary>
    /// Resource path of the sound played when a pet reward UI is shown.
    /// </summary>
    const string REWARD_SOUND_EFFECT = "Sound/sr_Gashapon_2";
    static Dictionary<string, int> objectsTokenMapping;
    /// <summary>
    /// Maps reward key names to ObjectType values stored as ints.
    /// </summary>
    static Dictionary<string, int> KeyValuePairs =
        new Dictionary<string, int> ()
        {
            { "key_character", (int)ObjectType.CHARACTER },
            { "key_skateboard", (int)ObjectType.SKATEBOARD},
            { "key_treasure", (int)ObjectType.TREASURE },
            { "key_goldcoin", (int)ObjectType.GOLDCOIN },
            { "key_jewel", (int)ObjectType.JEWEL },
            { "key_ap", (int)ObjectType.AP },
            { "key_randomeffect", (int)ObjectType.EFFECTITEM },
        };
    public void ProcessResult(JsonHelper jsonData)
    {
        object error = jsonData["error"];
        if (error != null)
        {            
            // An error that is not a string, or is empty, is ignored silently; only a non-empty
            // string is logged.
            if (!string.IsNullOrEmpty(error as string))
            {
                Debug.LogError(error as string);
            }
        }
        else
        {
            object objType = jsonData["type"];
            // A missing type skips everything below, including the gift point update and hiding
            // the gift lottery UI; an empty type returns at the same point.
            if (objType != null)
            {
                string type = (string)objType;
                if (string.IsNullOrEmpty(type))
                {
                    return;
                }
                switch (type)
                {
                    // Balances are read before the update so the spend can be computed after it,
                    // e.g. Money 500 before and 300 after reports a loss of 200 with a balance of
                    // 300.
                    case "character":
                        uint currentMoney = UnitySingleton<GameManager>.Instance.Money;
                        uint currentDiamond = UnitySingleton<GameManager>.Instance.Diamond;

                        // Characters arrives as JSON text and is parsed with MiniJSON before being
                        // applied; Jewel and GoldCoin are applied as given.
                        UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object>()
                        {
                            { "Characters", Json.Deserialize(jsonData["Characters"] as string) },
                            { "Jewel", jsonData["Jewel"] },
                            { "GoldCoin", jsonData["GoldCoin"] },
                        });
                        // Each check runs before subtracting because the balances are uint, and a
                        // subtraction with after greater than before would wrap; no report is made
                        // when the balance did not drop.
                        if (currentMoney > UnitySingleton<GameManager>.Instance.Money)
                        {
                            DCCoin.lost("BuyCharacterType", "GoldCoinToken", currentMoney - UnitySingleton<GameManager>.Instance.Money, UnitySingleton<GameManager>.Instance.Money);
                            Debug.Log("LostMoney_BuyCharacterType");
                        }

                        // Jewels are checked separately from gold, so one purchase can report both
                        // losses.
                        if (currentDiamond > UnitySingleton<GameManager>.Instance.Diamond)
                        {
                            DCCoin.lost("BuyCharacterType", "JewelToken", currentDiamond - UnitySingleton<GameManager>.Instance.Diamond, UnitySingleton<GameManager>.Instance.Diamond);
                            Debug.Log("LostDiamond_BuyCharacterType");                            
                        }
                        break;
                    // A draw result, where egg names what was drawn and new carries the drawn id
                    // or amount; an egg outside these cases updates nothing in this switch.
                    case "skateboard":
                        string objKey = jsonData["egg"] as string;
                        switch (objKey)
                        {
                            case "skateboard":

                                // Applies the skateboard list and also Treasures along with both
                                // balances, then reports any jewel spend before starting the
                                // summon animation.
                                uint diamondBeforeSBD = UnitySingleton<GameManager>.Instance.Diamond;

                                UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object>()
                                {
                                    { "SkateBoards", Json.Deserialize(jsonData["SkateBoards"] as string) },
                                    { "Jewel", jsonData["Jewel"] },
                                    { "GoldCoin", jsonData["GoldCoin"] },
                                    { "Treasures", Json.Deserialize(jsonData["Treasures"] as string) },
                                });
                                if (diamondBeforeSBD > UnitySingleton<GameManager>.Instance.Diamond)
                                {
                                    DCCoin.lost("BuySkateboardResultSkateboardType", "JewelToken", diamondBeforeSBD - UnitySingleton<GameManager>.Instance.Diamond, UnitySingleton<GameManager>.Instance.Diamond);
                                    Debug.Log("LostDiamond_BuySkateboardResultSkateboardType");
                                }
                                // The raw new value goes to SetSummonResult together with
                                // AfterGetPetAnimation, which reads its argument as text and
                                // parses it as a ushort.
                                SummonAniPlayer.Instance.SetSummonResult(objKey, jsonData["new"], AfterGetPetAnimation);                                                                
                                break;
                            case "treasure":

                                uint diamondBeforeTreasure = UnitySingleton<GameManager>.Instance.Diamond;

                                UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object>()
                                {
                                    { "Treasures", Json.Deserialize(jsonData["Treasures"] as string) },
                                    { "Jewel", jsonData["Jewel"] },
                                    { "GoldCoin", jsonData["GoldCoin"] },
                                });

                                // A treasure draw applies only Treasures and the balances; any
                                // jewel drop is reported before the treasure lookup.
                                if (diamondBeforeTreasure > UnitySingleton<GameManager>.Instance.Diamond)
                                {
                                    DCCoin.lost("BuySkateboardResultTreasureType", "JewelToken", diamondBeforeTreasure - UnitySingleton<GameManager>.Instance.Diamond, UnitySingleton<GameManager>.Instance.Diamond);
                                    Debug.Log("LostDiamond_BuySkateboardResultTreasureType");
                                }
                                // new is converted to a treasure id and looked up among owned
                                // treasures after the update, so if the treasure is not found, no
                                // animation starts.
                                ushort id = (ushort)System.Convert.ToUInt32(jsonData["new"]);
                                Treasure t = UnitySingleton<GameManager>.Instance.GetTreasure(id);
                                if (t != null)
                                {
                                    // t.ID is passed as a ushort, which AfterGetTreasureAnimation
                                    // converts with Convert.ToUInt32 rather than parsing it as
                                    // text.
                                    SummonAniPlayer.Instance.SetSummonResult(objKey, t.ID, AfterGetTreasureAnimation);
                                }                                
                                break;
                            // A drawn character skips the summon animation and opens the character
                            // upgrade UI directly with the owned character.
                            case "char":

                                uint diamondBeforeChar = UnitySingleton<GameManager>.Instance.Diamond;

                                UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object>()
                                {
                                    { "Characters", Json.Deserialize(jsonData["Characters"] as string) },
                                    { "Jewel", jsonData["Jewel"] },
                                    { "GoldCoin", jsonData["GoldCoin"] },
                                    { "Treasures", Json.Deserialize(jsonData["Treasures"] as string) },                                    
                                });
                                if (diamondBeforeChar > UnitySingleton<GameManager>.Instance.Diamond)
                                {
                                    DCCoin.lost("BuySkateboardResultCharacterType", "JewelToken", diamondBeforeChar - UnitySingleton<GameManager>.Instance.Diamond, UnitySingleton<GameManager>.Instance.Diamond);
                                    Debug.Log("LostDiamond_BuySkateboardResultCharacterType");
                                }
                                ushort charID;
                                // TryParse on the text form of new means an id that does not parse
                                // shows no UI instead of throwing.
                                if (ushort.TryParse(jsonData["new"].ToString(), out charID))
                                {
                                    UnitySingleton<UIManager>.Instance.CharacterUpgradeUI.ShowData(
                                        UnitySingleton<GameManager>.Instance.GetCharacter(charID));
                                }
                                break;
                            // Jewels can both be spent on the draw and be won by it, so the net
                            // change is reported as either a gain or a loss, e.g. 100 before, 50
                            // spent and 80 won leaves 130 and reports a gain of 30.
                            case "jewel":

                                uint diamondBeforeJewel = UnitySingleton<GameManager>.Instance.Diamond;

                                UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object>()
                                {
                                    { "Jewel", jsonData["Jewel"] },
                                    { "GoldCoin", jsonData["GoldCoin"] },
                                });

                                if (diamondBeforeJewel < UnitySingleton<GameManager>.Instance.Diamond)
                                {
                                    DCCoin.gain("BuySkateboardResultJewelType", "JewelToken", UnitySingleton<GameManager>.Instance.Diamond - diamondBeforeJewel, UnitySingleton<GameManager>.Instance.Diamond);
                                    Debug.Log("GainDiamond_BuySkateboardResultJewelType");                                    
                                }
                                if (diamondBeforeJewel > UnitySingleton<GameManager>.Instance.Diamond)
                                {
                                    DCCoin.lost("BuySkateboardResultJewelType", "JewelToken", diamondBeforeJewel - UnitySingleton<GameManager>.Instance.Diamond, UnitySingleton<GameManager>.Instance.Diamond);
                                    Debug.Log("LostDiamond_BuySkateboardResultJewelType");
                                }

                                SummonAniPlayer.Instance.SetSummonResult(objKey, jsonData["new"], AfterGetJewelAnimation);
                                break;
                            // Gold is checked only for a rise and jewels only for a drop, e.g.
                            // gold going from 1000 to 1500 reports a gain of 500 with a balance of
                            // 1500.
                            case "goldcoin":

                                uint moneyBeforeGoldCoin = UnitySingleton<GameManager>.Instance.Money;
                                uint diamondBeforeGoldCoin = UnitySingleton<GameManager>.Instance.Diamond;

                                UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object>()
                                {
                                    { "Jewel", jsonData["Jewel"] },
                                    { "GoldCoin", jsonData["GoldCoin"] },
                                });

                                if (moneyBeforeGoldCoin < UnitySingleton<GameManager>.Instance.Money)
                                {
                                    DCCoin.gain("BuySkateboardResultGoldCoin", "GoldCoinToken", UnitySingleton<GameManager>.Instance.Money - moneyBeforeGoldCoin, UnitySingleton<GameManager>.Instance.Money);
                                    Debug.Log("GaintMoney_BuySkateboardResultGoldCoin");                                    
                                }
                                if (diamondBeforeGoldCoin > UnitySingleton<GameManager>.Instance.Diamond)
                                {
                                    DCCoin.lost("BuySkateboardResultGoldCoin", "JewelToken", diamondBeforeGoldCoin - UnitySingleton<GameManager>.Instance.Diamond, UnitySingleton<GameManager>.Instance.Diamond);
                                    Debug.Log("LostDiamond_BuySkateboardResultGoldCoin");
                                }

                                SummonAniPlayer.Instance.SetSummonResult(objKey, jsonData["new"], AfterGetGoldCoinAnimation);
                                break;
                            // Applies AP and its full time along with both balances; only a jewel
                            // drop is reported.
                            case "ap":

                                uint diamondBeforeAP = UnitySingleton<GameManager>.Instance.Diamond;

                                UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object>()
                                {
                                    { "Ap", jsonData["Ap"] },
                                    { "ApFullTime", jsonData["ApFullTime"] },
                                    { "Jewel", jsonData["Jewel"] },
                                    { "GoldCoin", jsonData["GoldCoin"] },
                                });

                                if (diamondBeforeAP > UnitySingleton<GameManager>.Instance.Diamond)
                                {
                                    DCCoin.lost("BuySkateboardResultApType", "JewelToken", diamondBeforeAP - UnitySingleton<GameManager>.Instance.Diamond, UnitySingleton<GameManager>.Instance.Diamond);
                                    Debug.Log("LostDiamond_BuySkateboardResultApType");
                                }

                                // new is the AP amount, which AfterGetApAnimation parses as ushort
                                // text.
                                SummonAniPlayer.Instance.SetSummonResult(objKey, jsonData["new"], AfterGetApAnimation);
                                break;

                            default:
                                break;
                        }
                        break;
                    // Gift points are part of this update, and a gold rise and a jewel drop are
                    // each reported on their own.
                    case "coin":
                        uint moneyBeforeCoin = UnitySingleton<GameManager>.Instance.Money;
                        uint diamondBeforeCoin = UnitySingleton<GameManager>.Instance.Diamond;                        

                        UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object>()
                        {                                                        
                            { "Jewel", jsonData["Jewel"] },
                            { "GoldCoin", jsonData["GoldCoin"] },
                            { "GiftPoint", jsonData["GiftPoint"] },
                        });

                        if (moneyBeforeCoin < UnitySingleton<GameManager>.Instance.Money)
                        {
                            DCCoin.gain("BuyCoinType", "GoldCoinToken", UnitySingleton<GameManager>.Instance.Money - moneyBeforeCoin, UnitySingleton<GameManager>.Instance.Money);
                            Debug.Log("GaintMoney_BuyCoinType");
                        }
                        if (diamondBeforeCoin > UnitySingleton<GameManager>.Instance.Diamond)
                        {
                            DCCoin.lost("BuyCoinType", "JewelToken", diamondBeforeCoin - UnitySingleton<GameManager>.Instance.Diamond, UnitySingleton<GameManager>.Instance.Diamond);
                            Debug.Log("LostDiamond_BuyCoinType");
                        }

                        // Any open message is closed before the success message is shown with a
                        // duration argument of 2f.
                        SharedMsgUI.Instance.Closed();
                        SharedMsgUI.Instance.ShowMsg(DataTableManager.GetString(BuyResult.SuccessStringId), 2f);
                        break;
                    // GoldCoin is not part of this update, so only a jewel drop is reported.
                    case "ap":
                        uint diamond = UnitySingleton<GameManager>.Instance.Diamond;

                        UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object>()
                        {
                            { "Jewel", jsonData["Jewel"] },
                            { "Ap", jsonData["Ap"] },
                            { "ApFullTime", jsonData["ApFullTime"] },
                            { "GiftPoint", jsonData["GiftPoint"] },
                        });
                        if (diamond > UnitySingleton<GameManager>.Instance.Diamond)
                        {
                            DCCoin.lost("BuyHeartType", "JewelToken", diamond - UnitySingleton<GameManager>.Instance.Diamond, UnitySingleton<GameManager>.Instance.Diamond);
                            Debug.Log("LostDiamond_BuyHeartType");
                        }

                        SharedMsgUI.Instance.Closed();
                        SharedMsgUI.Instance.ShowMsg(DataTableManager.GetString(BuyResult.SuccessStringId), 2f);
                        break;

                    default:
                        break;
                }
                
                // Gift points are applied again whenever present, which covers the draw branches
                // that leave them out of their own update.
                object gp = jsonData["GiftPoint"];
                if (gp != null)
                {
                    UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object>()
                        {
                            { "GiftPoint", gp },
                        });
                }                
                // Runs for every non-empty type, even one that matched no case.
                UnitySingleton<UIManager>.Instance.HideUI(UIType.GiftLottery);
            }
        }
    }
    /// <summary>
    /// Receives the treasure id and shows a notification titled Treasure with the treasure's
    /// rarity, icon and name, always with a count of 1.
    /// </summary>
    void AfterGetTreasureAnimation(object args)
    {
        Treasure t = UnitySingleton<GameManager>.Instance.GetTreasure(
            (ushort)System.Convert.ToUInt32(args));
        if (t != null)
        {
            int newCount = 1;
            string item = DataTableManager.GetString(t.TreasureNAME) + " X " + newCount;
            RewardNotifyManager.Instance.Show("Treasure",
                RewardNotifyUI.IconType.Treasure,
                t.Rare,
                t.Icon,
                item, null);
        }
    }
    /// <summary>
    /// args must be the skateboard id as text; an owned skateboard at level 1 opens the new pet UI
    /// and any higher level opens the upgrade UI, each with the reward sound.
    /// </summary>
    void AfterGetPetAnimation(object args)
    {        
        Skateboard s = UnitySingleton<GameManager>.Instance.GetSkateboard(ushort.Parse(args as string));
        if (s != null)
        {                        
            if (s.Level == 1)
            {                
                // Nothing is shown when the UI object lacks the expected component.
                GetNetPetUI getNewPetUI = UnitySingleton<UIManager>.Instance.GetNewPetUI.GetComponent<GetNetPetUI>();
                if (getNewPetUI != null)
                {
                    getNewPetUI.SetSkateboard(s);
                    AudioController.PlaySE2D(ResourceCenter.Load(REWARD_SOUND_EFFECT) as AudioClip); 
                    UnitySingleton<UIManager>.Instance.ShowUI(UIType.GetNewPetUI);
                }
            }
            else
            {
                GetUpgradePetUI getUpgradePetUI = UnitySingleton<UIManager>.Instance.GetUpgradePetUI.GetComponent<GetUpgradePetUI>();
                if (getUpgradePetUI != null)
                {
                    getUpgradePetUI.SetSkateboard(s);
                    AudioController.PlaySE2D(ResourceCenter.Load(REWARD_SOUND_EFFECT) as AudioClip); 
                    UnitySingleton<UIManager>.Instance.ShowUI(UIType.GetUpgradePetUI);
                }
            }
        }
    }
    /// <summary>
    /// args is the gold amount as text; it is parsed as uint and passed as the second format
    /// argument after the gold name into the GetInfoStringId template.
    /// </summary>
    void AfterGetGoldCoinAnimation(object args)
    {
        string goldCoinStr = DataTableManager.GetString(BuyResult.MoneyStringId);
        string item = string.Format(DataTableManager.GetString(BuyResult.GetInfoStringId), goldCoinStr, uint.Parse(args as string));
        RewardNotifyManager.Instance.Show(DataTableManager.GetString(BuyResult.CongratulationStringId), 
            RewardNotifyUI.IconType.Gift,
            0,
            "store_coin_05",
            item, null);
    }
    /// <summary>
    /// Same as the gold notice, but with the diamond name and a jewel store icon; args is parsed as
    /// uint text.
    /// </summary>
    void AfterGetJewelAnimation(object args)
    {
        string diamondStr = DataTableManager.GetString(BuyResult.DiamondStringId);
        string item = string.Format(DataTableManager.GetString(BuyResult.GetInfoStringId), diamondStr, uint.Parse(args as string));
        RewardNotifyManager.Instance.Show(DataTableManager.GetString(BuyResult.CongratulationStringId), 
            RewardNotifyUI.IconType.Gift,
            0,
            "store_jewel_07",
            item, null);
    }
    /// <summary>
    /// Same pattern for AP, but the amount is parsed as ushort, so it must fit in 0 to 65535.
    /// </summary>
    void AfterGetApAnimation(object args)
    {
        string apStr = DataTableManager.GetString(BuyResult.ApStringId);
        string item = string.Format(DataTableManager.GetString(BuyResult.GetInfoStringId), apStr,  ushort.Parse(args as string));
        RewardNotifyManager.Instance.Show(DataTableManager.GetString(BuyResult.CongratulationStringId), 
            RewardNotifyUI.IconType.Gift,
            0,
            "store_hp_01-19",
            item, null);
    }
}
