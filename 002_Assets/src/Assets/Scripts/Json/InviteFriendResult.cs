/*
 * Applies the reply to inviting a friend. A result field of false stops processing; otherwise the
 * invited-friends list, the reward entries, a gift notification and the claimed-reward count are
 * applied in that order, each only when its field is present. Reward entries go through the
 * private UpdatePlayerData, which renames each reply key to a player data key, one entry per call.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class InviteFriendResult : IProcessJsonResult
{
    const ushort CongratulationStringId = 5085;
    const ushort MoneyStringId = 5158;
    const ushort DiamondStringId = 5159;
    const ushort ApStringId = 5311;

    /// <summary>
    /// Numbers the reward keys the same way as the FriendGifttype cases in ProcessResult, e.g.
    /// key_jewel is 5.
    /// </summary>
    static Dictionary<string, int> KeyToValue =
        new Dictionary<string, int>()
        {
			{ "key_skateboard", 1 },
			{ "key_treasure", 2 },
			{ "key_character", 3 },
			{ "key_goldcoin", 4 },
			{ "key_jewel", 5 },
			{ "key_ap", 6 },
        };
    #region IProcessJsonResult Members

    public void ProcessResult(JsonHelper jsonData)
    {
        object error = jsonData["error"];
        if (error != null)
        {
            if (!string.IsNullOrEmpty(error as string))
            {
                Debug.LogError(error as string);
            }
        }
        else
        {            
            object result = jsonData["result"];
            // A missing result field does not stop processing; only a value that is present and
            // false returns early.
            if (result != null && !(bool)result)
            {
                return;
            }

            //update invitedflag
            object resultInvitedFlag = jsonData["invitedfriendslist"];
            if (resultInvitedFlag != null)
            {
                // The field holds JSON text for a list; it replaces InvitedFriends and disables
                // the invite button that was last clicked, if there is one.
                List<object> payload = Json.Deserialize(resultInvitedFlag as string) as List<object>;
                    UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object>()
                    {                
                        { "InvitedFriends", payload },
                    });
                
                if (FriendInviteDisplayer.CurrentClickedButton != null)
                {
                    FriendInviteDisplayer.CurrentClickedButton.isEnabled = false;
                }
                Debug.Log("invited firends: " + payload[0]);
            }

            //update reward
            object rewardList = jsonData["rewardlist"];
            if (rewardList != null)
            {                
                // rewardlist is JSON text for a dictionary of reward key to value, e.g.
                // {"key_goldcoin": 1200}; each pair becomes its own UpdatePlayerData call.
                Dictionary<string, object> rewards = Json.Deserialize(rewardList as string) as Dictionary<string, object>;
                foreach (var content in rewards)
                {	//遍歷傳回來的資料，進行相對應的奬勵更新
                    UpdatePlayerData(content.Key, content.Value);
                }

                Debug.Log("reward items : " + rewards.Count);
                
            }

            //show notification
            object rewardid = jsonData["rewardid"];            
            if (rewardid != null)
            {   
                int friendGiftID = System.Convert.ToInt32(rewardid);
                // A negative id skips the notification; otherwise the FriendGift row decides which
                // name and icon are shown.
                if (friendGiftID > -1)
                {
                    FriendGiftData fgData = DataTableManager.GetData(EnumDataTables.FriendGift, friendGiftID) as FriendGiftData;

					string reward = string.Empty;
					
					// Types 1 to 3 take the gifted item's name from its own table, 4 to 6 use a
					// fixed currency string, and 0 or an unlisted type leaves the name empty, e.g.
					// type 5 with FriendGiftNumber 50 shows the jewel string followed by " X 50".
					switch (fgData.FriendGifttype)
					{
						case 0: // none
							break;
						case 1: // skateboard
                            SkateboardData sData = DataTableManager.GetData(EnumDataTables.Skateboard, fgData.FriendGiftID) as SkateboardData;
                            reward = DataTableManager.GetString(sData.SkateboardNAME);
							break;
						case 2: // treasure
                            TreasureData tData = DataTableManager.GetData(EnumDataTables.Treasure, fgData.FriendGiftID) as TreasureData;
                            reward = DataTableManager.GetString(tData.TreasureNAME);
							break;
						case 3: // character
							CharacterData cData = DataTableManager.GetData(EnumDataTables.Character, fgData.FriendGiftID) as CharacterData;
							reward = DataTableManager.GetString(cData.HumanNAME);
							break;
						case 4: // goldcoin
							reward = DataTableManager.GetString(MoneyStringId);
							break;
						case 5: // jewel
							reward = DataTableManager.GetString(DiamondStringId);
							break;
						case 6: // ap
							reward = DataTableManager.GetString(ApStringId);
							break;
					}

					string item = reward + " X " + fgData.FriendGiftNumber;

					RewardNotifyManager.Instance.Show(
						DataTableManager.GetString(CongratulationStringId),
						RewardNotifyUI.IconType.Gift, 
						0, 
						fgData.IconID, // icon
						item,
						null);
                }
            }

            object takeCount = jsonData["rewardgot"];
            if (takeCount != null)
            {
                // rewardgot is stored as the InviteReward count.
                int value = System.Convert.ToInt32(takeCount);
                UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object>(){ 
                    { "InviteReward", value } 
                });
            }
        }
    }    
    #endregion

    void UpdatePlayerData(string key, object value)
    {
        // Maps a reward key to its player data key, e.g. key_ap to Ap; a key outside the switch
        // leaves targetKey as string.Empty, and the value is still sent under that key.
        string targetKey = string.Empty;
        switch (key)
        {  
			case "key_skateboard":
                targetKey = "SkateBoards";
				break;
			case "key_treasure":
                targetKey = "Treasures";
				break;
			case "key_character":
                targetKey = "Characters";
				break;
            case "key_goldcoin":
                targetKey = "GoldCoin";
                break;
            case "key_jewel":
                targetKey = "Jewel";
                break;
            case "key_ap":
                targetKey = "Ap";
                break;
            case "key_giftpoint":
                targetKey = "GiftPoint";
                break;
		}
        UnitySingleton<GameManager>.Instance.UpdatePlayerData(new Dictionary<string, object> ()
        {
            { targetKey, value},
        });
    }
}
