/*
 * Keeps one game-wide controller alive across scenes: it starts the app at the login scene, routes
 * scene changes, pause and back-key handling, and fronts a private PlayerData object through
 * read-only properties and forwarding methods. Start wires the store billing events, sets up a
 * background camera and letterboxing, and creates the PlayerData, so every member that reads
 * m_playerData needs Start to have run first. Choices that must outlive a session (selected
 * character and board, the item-use bitmask, the finished-run count, the last login time and
 * activity-mail flags) are kept in PlayerPrefs. Server time is estimated from a pair of login
 * timestamps. Ads are offered from the run count that LeaveRunScene raises, checked once the
 * StartScreen scene has loaded.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Collections;
using MiniJSON;
using Cynelor.Stage;
using SpeedRunning;
using SpeedRunning.Config;
using Facebook;
using UnityEngine.Advertisements;

public class GameManager : UnitySingleton<GameManager>
{
    //variables
    public string StartLevelName = "Difficulty_Starting_point";

	public string EndLevelName = "Difficulty_Starting_desti";

	public string TutorialLevelName = "Guide00";

    /// <summary>
    /// Display names of invited friends, loaded from the "invited-names" PlayerPrefs JSON by
    /// RefreshInvitedFriendNames and extended in memory by CacheInvitedName; nothing in this class
    /// writes that key back.
    /// </summary>
    private List<string> m_invitedFriendNames = new List<string>();
    /// <summary>
    /// Copied from the player data on every UpdatePlayerData call, so it is empty until the first
    /// update arrives.
    /// </summary>
    public string AccountGuid = string.Empty;

    public LevelControl MainLevelControl;
    PlayerData m_playerData;
    
    //Native Properties
    public bool KeyboardEnabled = false;

    public bool gameIsPause { get; protected set; }

    /// <summary>
    /// True while a level controller is assigned; Update uses it to choose between pausing the run
    /// and offering to quit the app.
    /// </summary>
    public bool gameIsPlaying { get { return MainLevelControl != null; } }

    public bool IsBindingAccountToFB = false;
    public bool IsFileUpdateFinished;

    private DateTime m_ServerLoginTime;
    private DateTime m_ClientLoginTime;

    LinkData linkUrls;

    /// <summary>
    /// These read linkUrls, which is only set by InitLinkUrls, so they need that call to have
    /// happened and to have found a row.
    /// </summary>
    public string GameNoticeUrl { get { return linkUrls.Link_URL_1; } }
    public string GameFAQUrl { get { return linkUrls.Link_URL_2; } }
    public string GameOfficialWebsite { get { return linkUrls.Link_URL_FB; } }


    /// <summary>
    /// Persisted run counter: LeaveRunScene raises it, UpdateGameCompleteCount resets it, and
    /// CheckAndShowAD reads it to decide when to offer an ad.
    /// </summary>
    public int GameCompleteCount
    {
        get
        {
            return PlayerPrefs.GetInt("GameCompleteCount", 0);
        }
        set
        {
            PlayerPrefs.SetInt("GameCompleteCount", value);
        }
    }

    public void InitLinkUrls()
    {
        List<object> datas = new List<object>(DataTableManager.GetAllDataOfOneType(EnumDataTables.LinkUrl));
        // Picks the LinkUrl row whose ID is 2; List.Find returns null when no row matches, which
        // leaves linkUrls null.
        linkUrls = (LinkData)datas.Find(data => (((LinkData)data).ID == 2));
    }


    //前一赛季玩家排名数据
    List<object> topGlobalPlayerScores = new List<object>();
    public List<object> TopGlobalPlayerScores { get { return topGlobalPlayerScores; } }

    /// <summary>
    /// Clears the current collections in place; because the Update methods below adopt the caller's
    /// collection rather than copying it, this also empties whatever the caller passed in.
    /// </summary>
    public void ClearGlobalRankingData()
    {
        topGlobalPlayerScores.Clear();
        myRankAndScore.Clear();
    }
    //玩家四周的用户名和排名
    Dictionary<string, object> myRankAndScore = new Dictionary<string, object>();
    public Dictionary<string, object> MyRankAndScore { get { return myRankAndScore; } }

    public void UpdateGlobalScores(List<object> newData)
    {
        topGlobalPlayerScores = newData;
    }

    public void UpdateMyRank(Dictionary<string, object> newData)
    {
        myRankAndScore = newData;
    }


    [SerializeField]
    Camera backGroundCamera;

    //methods
    void Start()
    {
        // IsBillingSupported stays false until one of these store events fires.
        Cynelor.Store.StoreEvents.OnBillingNotSupported += ()=> 
        {
            IsBillingSupported = false;
        };

        Cynelor.Store.StoreEvents.OnBillingSupported += () =>
        {
            IsBillingSupported = true;
        };

        // The fallback camera renders nothing (culling mask 0) at depth -10, so it only clears the
        // screen behind the other cameras; SetCamera skips it so it keeps covering the letterbox
        // bars.
        if (!backGroundCamera)
        {
            backGroundCamera = new GameObject("BackGroundCamera").AddComponent<Camera>();
            backGroundCamera.depth = -10;
            backGroundCamera.cullingMask = 0;
            backGroundCamera.backgroundColor = Color.clear;
        }

        DontDestroyOnLoad(backGroundCamera);

        // Re-applies the letterbox on every screen resize and once now, for the cameras that
        // already exist.
        UICamera.onScreenResize += SetCamera;
        SetCamera();

        DontDestroyOnLoad(this.gameObject);
        ChangeToScene("LoginScreen");
       
        // Gives ResourceCenter its first base path; CheckDataUpdate re-initializes it with another
        // path before downloading updates.
        ResourceCenter.InitialInstance("http://203.0.113.10/GameFiles/com.cynelor.speedrunning/android/");
        // The PlayerData is created here, so properties that read it must not be used before
        // Start.
        m_playerData = new PlayerData();
        m_invitedFriendNames = new List<string>();
        RefreshInvitedFriendNames();
    }
    public void RefreshInvitedFriendNames()
    {
        m_invitedFriendNames.Clear();
        string jsonNames = PlayerPrefs.GetString("invited-names");
        if (!string.IsNullOrEmpty(jsonNames))
        {
            // The stored value is a JSON array; each element is cast with as, so a non-string
            // element is added as null.
            var nameList = Json.Deserialize(jsonNames) as List<object>;
            foreach (var name in nameList)
            {
                m_invitedFriendNames.Add(name as string);
            }
        }
    }
    /// <summary>
    /// Multicast listeners for pause changes, managed through WatchGameIsPause and
    /// StopWatchGameIsPause and invoked by PauseGame.
    /// </summary>
    Action<bool> onPauseCallBack;
    void Update()
    {
        // Unity reports the Android back button as Escape. During a run, the first press pauses
        // and a press while paused asks before leaving the level; outside a run it asks before
        // quitting the app.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (gameIsPlaying)
            {
                if (!gameIsPause)
                    PauseGame(true);
                else
                {
                    SharedMsgUI.Instance.ShowMsg(DataTableManager.GetString(5237),
                        DataTableManager.GetString(5068),
                        DataTableManager.GetString(5067),
                        LeaveGameConfirm);
                }
            }
            else
            {
                SharedMsgUI.Instance.ShowMsg(DataTableManager.GetString(5237),
                DataTableManager.GetString(5068),
                DataTableManager.GetString(5067),
                QuitGameConfirm);
            }
        }
    }

    /// <summary>
    /// Saves each news mail's new flag keyed by its data ID so that IniActivityMail can restore it
    /// next launch, then flushes PlayerPrefs and shuts down the analytics and SDK sessions.
    /// </summary>
    void OnApplicationQuit()
    {
        Dictionary<ushort, bool> newMail = new Dictionary<ushort, bool>();
        foreach (var md in NewsMail.Select(md => new KeyValuePair<ushort, bool>(md.dataID, md.NewMail)).ToList())
        {
            // When several news mails share a data ID, only the first flag is kept, since a
            // dictionary key can appear once.
            if (!newMail.ContainsKey(md.Key))
            {
                newMail.Add(md.Key, md.Value);
            }
        }
        PlayerPrefs.SetString("activitymail", Json.Serialize(newMail));

        PlayerPrefs.Save();

        DCAgent.uploadNow();
        DCAccount.logout();
        LJSDK.Instance.Logout("logout");

        LJSDK.Instance.exit();
        LJSDK.Instance.releaseResource();
    }

    

    void OnLevelWasLoaded(int index)
    {
        SetCamera();

        // The ad check runs once, only after the StartScreen scene loads following a counted run,
        // and the flag is cleared before the check.
        if (checkADAfterLevelLoaded && Application.loadedLevelName == "StartScreen")
        {
            checkADAfterLevelLoaded = false;
            CheckAndShowAD();
        }
    }

    void SetCamera()
    {
        // Fits a 16:9 band into the screen. For 1920x1080, 1080/1920*16 = 9, so the ratio is 1 and
        // the offset 0. For 1920x1200, 1200/1920*16 = 10, so the ratio is 0.9 and the offset 0.05,
        // leaving bars at top and bottom. Wider screens clamp to 1 and fill the height.
        float ratio = Mathf.Min((9f / ((float)Screen.height / (float)Screen.width * 16f)) , 1);
        float Yoffset = (1 - ratio) * 0.5f;
        foreach (Camera camera in Camera.allCameras)
        {
            if (camera != backGroundCamera)
            {
                camera.rect = new Rect(0, Yoffset, 1, ratio);
            }
        }
    }

   


    #region ChangeScene

    public void EnterRunScene()
    {
        // Only sends the server request; no scene is loaded here.
        ServerRequest.Instance.EnterLevel();
    }

    public void ChangeToScene(string sceneName)
    {
        SceneManager.Instance.StartLoadingScene(sceneName);
    }

    public void LeaveRunScene()
    {
        ChangeToScene("StartScreen");
        // A nonzero "player-rank" in PlayerPrefs counts the run and arms the one-shot ad check
        // that OnLevelWasLoaded runs when StartScreen arrives.
        if (PlayerPrefs.GetInt("player-rank") != 0)
        {
            GameCompleteCount++;
            checkADAfterLevelLoaded = true;
        }
    }

    

    #endregion


    #region FileVersion

    /// <summary>
    /// One-shot flag set by LeaveRunScene and consumed in OnLevelWasLoaded.
    /// </summary>
    private bool checkADAfterLevelLoaded = false;

    public void StartCheckUpdate(int latestFileVersion)
    {
        StartCoroutine(CheckDataUpdate(latestFileVersion));
    }

    /// <summary>
    /// This is the only place IsFileVersionChecked becomes true. Cached resources are dropped
    /// before the data tables reload.
    /// </summary>
    public void FinishFileUpdate()
    {
        ResourceCenter.ClearAll();
        DataTableManager.Instance.ReloadAllData();
        IsFileVersionChecked = true;
    }

    private IEnumerator CheckDataUpdate(int latestFileVersion)
    {
        ResourceCenter.InitialInstance("http://203.0.113.11/GameFiles/com.cynelor.speedrunning_global/android/");
        ResourceCenter.StartUpdate();
        // Polls once per frame until the download ends; the new version is written to "fver" only
        // afterwards, so a run that never finishes keeps the old version number.
        while (ResourceCenter.IsUpdating)
            yield return new WaitForEndOfFrame();
        PlayerPrefs.SetInt("fver", latestFileVersion);
        FinishFileUpdate();
    }

    #endregion

    #region PlayerData

    public void UpdatePlayerData(Dictionary<String, object> data)
    {
        // Merges the server fields into PlayerData and then re-reads the GUID into AccountGuid.
        m_playerData.UpdateData(data);
        AccountGuid = m_playerData.GUID;
    }

    public string PlayerGUID
    {
        get
        {
            return m_playerData.GUID;
        }
    }


    public string FBID
    {
        get
        {
            return m_playerData.FBID;
        }
    }

    public string PlayerAccessToken
    {
        get
        {
            return m_playerData.PlayerAccessToken;
        }
    }

    public string PlayerQuickID
    {
        get
        {
            return m_playerData.QuickID;
        }
    }


    public uint Diamond
    {
        get
        {
            return m_playerData.Jewel;
        }
    }

    public uint Money
    {
        get
        {
            return m_playerData.GoldCoin;
        }
    }

    public uint GiftPoint
    {
        get
        {
            return m_playerData.GiftPoint;
        }
    }

    public byte Ap
    {
        get
        {
            return m_playerData.Ap;
        }
    }
    public DateTime APRestoreTime
    {
        get
        {
            // Returned in UTC, while SetAPRestoreTime stores its argument unchanged.
            return m_playerData.APFullTime.ToUniversalTime();
        }
    }

    public uint Exp
    {
        get
        {
            return m_playerData.Exp;
        }
    }

    public byte Level
    {
        get
        {
            return m_playerData.Level;
        }
    }

    public uint Score
    {
        get
        {
            return m_playerData.Score;
        }
    }

    public byte HpBonusLevel
    {
        get { return m_playerData.HpBonusLevel; }
    }

    public byte BallonBonusLevel
    {
        get { return m_playerData.BallonBonusLevel; }
    }

    public byte CoinBonusLevel
    {
        get { return m_playerData.CoinBonusLevel; }
    }

    public byte InviteReward
    {
        get { return m_playerData.InviteReward; }
    }

    public DateTime RankResetTime
    {
        get { return m_playerData.RankResetTime; }
    }

    public List<string> InvitedFriends
    {
        get { return m_playerData.InvitedFriends; }
    }

    public List<string> InvitedFriendNames
    {
        get { return m_invitedFriendNames; }
    }


    public Dictionary<string, MailData> MailBox
    {
        get { return m_playerData.MailBox; }
    }

    public Dictionary<string, DateTime> MailSendMark
    {
        get { return m_playerData.MailSendMark; }
    }

    public List<MailData> NewsMail
    {
        get { return m_playerData.NewsMail; }
    }
    
    public bool HasNewMail
    {
        get
        {
            // A null MailBox returns false at once, before news mail is looked at.
            if (m_playerData.MailBox == null)
                return false;
           
            // True if any mailbox entry is not deleted or any news mail is still flagged new.
            if (m_playerData.MailBox.Values.FirstOrDefault(md => md.IsDelete() == false) != null)
                return true;
            if (NewsMail.FirstOrDefault(md => md.NewMail == true) != null)
                return true;
            return false;
        }
    }

    public void CacheInvitedName(string name)
    {
        // Skips duplicates and keeps the name in memory only.
        if(!m_invitedFriendNames.Contains(name))
            m_invitedFriendNames.Add(name);
    }


    public byte TreasureBoxCapacity
    {
        get { return m_playerData.TreasureBoxCapacity; }
    }
    public byte TreasureUseSlot1
    {
        get { return m_playerData.TreasureUseSlot1; }
    }
    public byte TreasureUseSlot2
    {
        get { return m_playerData.TreasureUseSlot2; }
    }
    public byte TreasureUseSlot3
    {
        get { return m_playerData.TreasureUseSlot3; }
    }
    public ushort LastUseCharacter
    {
        get
        {
            return m_playerData.LastUseCharacter;
        }
    }

    public Character GetCharacter(ushort characterId)
    {
        return m_playerData.GetCharacter(characterId);
    }

    public Skateboard GetSkateboard(ushort skateboardId)
    {
        return m_playerData.GetSkateboard(skateboardId);
    }

    public Treasure GetTreasure(ushort treasureId)
    {
        return m_playerData.GetTreasure(treasureId);
    }

    public bool HasCharacter(ushort id)
    {
        return m_playerData.GetCharacter(id) != null;
    }
    public bool HasSkateboard(ushort id)
    {
        return m_playerData.GetSkateboard(id) != null;
    }
    public bool HasTreasure(ushort id)
    {
        return m_playerData.GetTreasure(id) != null;
    }

    public Character CurrentCharacter
    {
        get
        {
            return m_playerData.CurrentSelectCharacter;
        }
    }

    public Skateboard CurrentSkateboard
    {
        get
        {
            return m_playerData.CurrentSelectSkateboard;
        }
    }

    public Character CurrentRelayCharacter
    {
        get
        {
            return m_playerData.CurrentRelayCharacter;
        }
    }

    public Treasure GetCurrentEquipedTreasure(int index)
    {
        return m_playerData.GetEquipedTreasure(index);
    }
    /// <summary>
    /// There are always exactly three treasure slots, indices 0 to 2.
    /// </summary>
    public Treasure[] GetCurrentEquipedTreasures()
    {
        return new Treasure[]
        {
            GetCurrentEquipedTreasure(0),
            GetCurrentEquipedTreasure(1),
            GetCurrentEquipedTreasure(2),
        };
    }

    public ushort[] GetCurrentEquipedTreasureIDs()
    {
        return new ushort[]
        {
            m_playerData.GetEquipedTreasureID(0),
            m_playerData.GetEquipedTreasureID(1),
            m_playerData.GetEquipedTreasureID(2),
        };
    }
    public void SetEquipedTreasure(int slotIndex, ushort treasureID)
    {
        m_playerData.SetEquipedTreasure(slotIndex, treasureID);
    }

    public int FriendCount
    {
        get
        {
            return m_playerData.FriendCount;
        }
    }

    public int CharacterCount
    {
        get
        {
            return m_playerData.CharacterCount;
        }
    }

    public int SkateboardCount
    {
        get
        {
            return m_playerData.SkateboardCount;
        }
    }

    public int TreasureCount
    {
        get
        {
            return m_playerData.TreasureCount;
        }
    }

    public int FullCharacterCount
    {
        get
        {
            return m_playerData.FullCharacterCount;
        }
    }

    public int FullSkateboardCount
    {
        get
        {
            return m_playerData.FullSkateboardCount;
        }
    }

    public int FullTreasureCount
    {
        get
        {
            return m_playerData.FullTreasureCount;
        }
    }

    public int ADRewardCount
    {
        get
        {
            return m_playerData.ADRewardCount;
        }
    }

    public object GetPlayerDataValue(string key)
    {
        return m_playerData.GetValue(key);
    }

    public void WatchingValue(string key, Action<object> callBack)
    {
        m_playerData.WatchingValue(key, callBack);
    }

    public void StopWatchingValue(string key, Action<object> callBack)
    {
        m_playerData.StopWatchingValue(key, callBack);
    }

    public void InitRankData(Dictionary<string, object> friendScore)
    {
        m_playerData.InitRankData(friendScore);
    }

    public void UpdateMyRank()
    {
        m_playerData.UpdateMyRank();
    }

    public List<RankData> GetRankData()
    {
        // Without a Facebook login the ranking holds a single entry built from the player's own
        // GUID, score and last character, labelled "YOU"; otherwise it is the list PlayerData
        // keeps.
        if (!FB.IsLoggedIn)
        {
            RankData rankData = new RankData(m_playerData.GUID, "YOU", m_playerData.Score,
                "self", string.Empty, m_playerData.LastUseCharacter, true);
            return new List<RankData> { rankData };
        }
        else
            return m_playerData.RankDataList;
    }

    public PlayerData.RankCompareStruct CheckPlayerRank(uint newScore)
    {
        return m_playerData.CheckPlayerRank(newScore);
    }

    bool m_GotDailyReward;

    public bool GotDailyReward
    { 
        get 
        { 
            return m_GotDailyReward; 
        } 
    }

    public void InitDailyReward(bool hassent)
    {
        m_GotDailyReward = hassent;
    }

    public void InitServerLoginTime(DateTime logintime)
    {
        m_ServerLoginTime = logintime;
    }

    public void InitClientLoginTime(DateTime logintime)
    {
        m_ClientLoginTime = logintime;
    }

    public DateTime ServerNowTime
    {
        get
        {
            // Adds the local time elapsed since client login to the server login time. For
            // example, server login 10:00 with client login 09:58 local and now 10:03 local gives
            // 10:05, then converted to UTC. Both Init methods must have been called first.
            return (m_ServerLoginTime + (DateTime.Now - m_ClientLoginTime)).ToUniversalTime();
        }
    }
    public DateTime ServerLoginTime
    {
        get
        {
            return m_ServerLoginTime;
        }
    }
    public DateTime ClientLoginTime
    {
        get
        {
            return m_ClientLoginTime;
        }
    }

    public void SetAPRestoreTime(DateTime fulltime)
    {
        m_playerData.APFullTime = fulltime;
    }

    public void SelectCharacter(ushort characterId)
    {
        // Unowned IDs are ignored; owned ones are saved to PlayerPrefs as a decimal string and
        // applied to PlayerData.
        if (!HasCharacter(characterId))
            return;

        PlayerPrefs.SetString("character", characterId.ToString());
        m_playerData.SelectCharacter(characterId);
    }

    public void SelectRelayCharacter(ushort characterId)
    {
        // Unlike SelectCharacter there is no ownership check here, and the relay selection UI is
        // refreshed afterwards.
        PlayerPrefs.SetString("relaycharacter", characterId.ToString());
        m_playerData.SelectRelayCharacter(characterId);
        UIManager.Instance.ReflashUI(UIType.RelaySelectUI);
    }

    public void SelectSkateboard(ushort skateboardId)
    {
        if (!HasSkateboard(skateboardId))
            return;

        PlayerPrefs.SetString("skateboard", skateboardId.ToString());
        m_playerData.SelectSkateboard(skateboardId);
    }

    public int GetItemAmount(int index)
    {
        return m_playerData.GetItemAmount(index);
    }

    /// <summary>
    /// Bit i of "itemusing" marks item i as selected. Each selected item the player has none of
    /// must be bought, so prices add up in index order and any item the coins no longer cover is
    /// deselected.
    /// </summary>
    public void CheckItemUsingSetting()
    {
        int itemUsing = PlayerPrefs.GetInt("itemusing", 0);

        bool use;
        uint cost = 0;
        for (int i = 0; i < (int)ItemBuyIndex.ItemCount; i++)
        {
            // Example: 150 coins and two selected unowned items priced 100 and 80. Item 0 brings
            // the cost to 100, which fits; item 1 would need 180, so its bit is cleared.
            use = ((1 << i) & itemUsing) > 0;
            if (use && m_playerData.GetItemAmount(i) == 0)
            {
                if (m_playerData.GoldCoin >= cost + GameConfig.ItemPrice[i])
                {
                    cost += GameConfig.ItemPrice[i];
                }
                else
                {
                    itemUsing = ~(1 << i) & itemUsing;
                }
            }
        }
        PlayerPrefs.SetInt("itemusing", itemUsing);
    }

    public bool GetItemUsing(int index)
    {
        // Accepts one index past the bitmask range: index ItemCount is judged only by the amount
        // owned, not by a bit.
        if (index < 0 || index >= (int)ItemBuyIndex.ItemCount + 1)
            return false;
        if (index == (int) ItemBuyIndex.ItemCount)
        {
            //carrot
            return GetItemAmount(index) > 0;
        }
        else
        {
            int mark = PlayerPrefs.GetInt("itemusing", 0);
            return ((1 << index) & mark) > 0;
        }
    }

    /// <summary>
    /// Selecting succeeds only if the item is owned or the coins cover the cost of all current
    /// purchases plus its price; deselecting always succeeds. The return value is the resulting
    /// state read back through GetItemUsing.
    /// </summary>
    public bool SetItemUsing(int index, bool use)
    {
        if (index < 0 || index >= (int)ItemBuyIndex.ItemCount)
            return false;

        int mark = PlayerPrefs.GetInt("itemusing", 0);
        if (use)
        {
            if (((1 << index) & mark) == 0)
            {
                // GetTotalItemCost is taken before this bit is set, so the new item's price is
                // counted once, by the explicit addition.
                if (GetItemAmount(index) != 0 || Money >= GetTotalItemCost() + GameConfig.ItemPrice[index])
                {
                    mark = (1 << index) | mark;
                }
            }
        }
        else
        {
            mark = ~(1 << index) & mark;
        }

        PlayerPrefs.SetInt("itemusing", mark);
        return GetItemUsing(index);
    }

    /// <summary>
    /// Sums the prices of selected items whose owned amount is zero, meaning those that would have
    /// to be bought.
    /// </summary>
    public uint GetTotalItemCost()
    {
        uint ret = 0;
        for (int i = 0; i < (int)ItemBuyIndex.ItemCount; i++)
        {
            if (GetItemUsing(i) && GetItemAmount(i) == 0)
            {
                ret += GameConfig.ItemPrice[i];
            }
        }
        return ret;
    }

    #endregion


    #region Store
    public bool IsFileVersionChecked { get; private set; }
    public bool IsBillingSupported { get; private set; }

    /// <summary>
    /// A null character counts as locked and an owned one as unlocked. Otherwise the character
    /// stays locked while the relevant stat is below its condition value, and a condition type not
    /// handled here also counts as locked.
    /// </summary>
    public bool IsLockedCharacter(Character character)
    {
        if (character == null)
        {
            return true;
        }

        bool hasCharater = UnitySingleton<GameManager>.Instance.HasCharacter(character.ID);
        if (hasCharater)
        {
            return false;
        }

        uint characterConditionValue = character.HumanConditionsValue;
        switch (character.HumanCondition)
        {
            case HumanConditionType.None:
                return false;
            case HumanConditionType.Score:
                // These casts unbox the stored objects, so they only work while PlayerData keeps
                // Score as uint and the levels as byte; unboxing to any other type throws
                // InvalidCastException.
                return (uint)GetPlayerDataValue("Score") < characterConditionValue;
            case HumanConditionType.FriendNum:
                return FriendCount < characterConditionValue;
            case HumanConditionType.Level:
                return (byte)GetPlayerDataValue("Level") < characterConditionValue;
            case HumanConditionType.HpLv:
                return (byte)GetPlayerDataValue("HpBonusLevel") < characterConditionValue;
            case HumanConditionType.BallonLv:
                return (byte)GetPlayerDataValue("BallonBonusLevel") < characterConditionValue;
            case HumanConditionType.CoinLv:
                return (byte)GetPlayerDataValue("CoinBonusLevel") < characterConditionValue;
            case HumanConditionType.CharacterNum:
                return CharacterCount < characterConditionValue;
            case HumanConditionType.SkateboardNum:
                return SkateboardCount < characterConditionValue;
            case HumanConditionType.TreasureNum:
                return TreasureCount < characterConditionValue;
            case HumanConditionType.FullCharacterNum:
                return FullCharacterCount < characterConditionValue;
            case HumanConditionType.FullSkateboardNum:
                return FullSkateboardCount < characterConditionValue;
            case HumanConditionType.FullTreasureNum:
                return FullTreasureCount < characterConditionValue;
        }

        return true;
    }
    #endregion

    #region Activity

    /// <summary>
    /// Builds the news mail list. Saved activities still inside their time window come back with
    /// their saved new flag. Each of the fixed activity IDs not seen before is added as new if it
    /// started after the previous login and is active now. On a first launch the previous login is
    /// DateTime.MinValue, so any active activity qualifies.
    /// </summary>
    public void IniActivityMail()
    {
        DateTime FormerLoginTime = DateTime.MinValue;
        if (PlayerPrefs.HasKey("logintime"))
        {
            // The login time is stored as the string form of DateTime.ToBinary and read back with
            // FromBinary; the current UTC time replaces it right away.
            FormerLoginTime = DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString("logintime", "0")));
        }
        PlayerPrefs.SetString("logintime", DateTime.UtcNow.ToBinary().ToString());

        Dictionary<ushort, bool> pastActivity = new Dictionary<ushort, bool>();
        string jsonStr = PlayerPrefs.GetString("activitymail", string.Empty);
        Dictionary<string, object> json = null;
        if (!string.IsNullOrEmpty(jsonStr))
        {
            json = Json.Deserialize(jsonStr) as Dictionary<string, object>;
        }
        ushort key;
        if (json != null)
        {
            foreach (var kpv in json)
            {
                if (ushort.TryParse(kpv.Key, out key))
                {
                    if (!pastActivity.ContainsKey(key))
                    {
                        // The saved flags were written as JSON booleans by OnApplicationQuit, so
                        // each value unboxes as bool.
                        pastActivity.Add(key, (bool)kpv.Value);
                    }
                }
            }
        }
        MailData md;
        ActivityData ad;
        foreach (var activity in pastActivity)
        {
            ad = new ActivityData(activity.Key);
            if (DateTime.UtcNow >= ad.StartTimeUTC && DateTime.UtcNow <= ad.EndTimeUTC)
            {
                md = new MailData();
                md.MailType = MailData.MailTypes.News;
                md.dataID = activity.Key;
                md.NewMail = activity.Value;
                NewsMail.Add(md);
            }
        }

        foreach (ushort newActivityid in new ushort[] { 1, 3, 5 })
        {
            if (pastActivity.ContainsKey(newActivityid))
                continue;

            ad = new ActivityData(newActivityid);

            if (ad.StartTimeUTC >= FormerLoginTime && DateTime.UtcNow >= ad.StartTimeUTC && DateTime.UtcNow <= ad.EndTimeUTC)
            {
                md = new MailData();
                md.MailType = MailData.MailTypes.News;
                md.dataID = newActivityid;
                md.NewMail = true;
                NewsMail.Add(md);
            }
        }
    }
    #endregion

    #region game

    public void WatchGameIsPause(Action<bool> action)
    {
        // Removing before adding keeps a delegate from being registered twice.
        onPauseCallBack -= action;
        onPauseCallBack += action;
    }

    public void StopWatchGameIsPause(Action<bool> action)
    {
        onPauseCallBack -= action;
    }

    public void PauseGame(bool isPause)
    {
        gameIsPause = isPause;
        // Time scale 0 freezes time-based updates while paused; listeners are told afterwards.
        Time.timeScale = gameIsPause ? 0 : 1;

        if (onPauseCallBack != null)
            onPauseCallBack(isPause);
    }

    void LeaveGameConfirm( )
    {
        // Leaves the stage with a delay of 0 only if a level controller is present.
        if (MainLevelControl)
            MainLevelControl.LeaveStage(0f);
    }

    void QuitGameConfirm()
    {
        // Runs the same analytics and SDK shutdown as OnApplicationQuit, then asks the application
        // to quit.
        DCAgent.uploadNow();
        DCAccount.logout();
        LJSDK.Instance.Logout("logout");

        LJSDK.Instance.exit();
        LJSDK.Instance.releaseResource();
        Application.Quit();
    }

    #endregion

    #region UserInfo

    public ushort GetOrderStoreItemID(int SkillCategory)
    {
        // Only categories 0 to 3 are valid; others read as 0 here and are ignored by the setter.
        if (SkillCategory >= 0 && SkillCategory <= 3)
            return m_playerData.OrderStoreItems[SkillCategory];
        return 0;
    }

    public void SetOrderStoreItemID(int SkillCategory, ushort storeID)
    {
        if (SkillCategory >= 0 && SkillCategory <= 3)
            m_playerData.OrderStoreItems[SkillCategory] = storeID;
    }

    public void ShowUserInfo()
    {
        UIManager.Instance.ShowUserInfo(m_playerData.GetUserInfo());
    }

    public void ShowUserInfo(string GUID)
    {
        // The player's own card is built locally; any other GUID is fetched from the server.
        if (GUID == m_playerData.GUID)
            UIManager.Instance.ShowUserInfo(m_playerData.GetUserInfo());
        else
            ServerRequest.Instance.RequestUserInfo(GUID);
    }

    public void RefreshPlayerData()
    {
        if (m_playerData != null)
            m_playerData.RefreshData();
    }

    public void UpdateGameCompleteCount()
    {
        // Restarts the run count once three or more runs are recorded and ADRewardCount is 0.
        if (m_playerData.ADRewardCount == 0 && GameCompleteCount >= 3)
            GameCompleteCount = 0;
    }

    #endregion

    #region AD
    public void CheckAndShowAD()
    {
        ushort count_id = 7;
        ushort step_id = 9;
        ushort introduce_id = 10;
        // The constant IDs 7, 9 and 10 are read from the data tables as count_id, step_id and
        // introduce_id, matching the names used here.
        int maxCount = DataTableManager.GetConstantValue(count_id);

        if (ADPublisher.IsReady && ADRewardCount < maxCount)
        {
            int[] cycleSettings = new int[]
            {
                Mathf.Max(1, DataTableManager.GetConstantValue(step_id)),
                Mathf.Max(1, DataTableManager.GetConstantValue(introduce_id))
            };

            // An ad is offered at the step count and then every interval runs after it. With step
            // 3 and interval 2, that is at 3, 5, 7 and so on. Math.Max keeps both at least 1, so
            // the modulo never divides by zero.
            if (GameCompleteCount >= cycleSettings[0] && (GameCompleteCount - cycleSettings[0]) % cycleSettings[1] == 0)
            {
                UIManager.Instance.ShowUI(UIType.AdvertiseUI);
            }
        }
    }

    public void ShowRewardAD()
    {
        ADPublisher.ShowRewardedAD(RewardADFinished);
    }

    private void RewardADFinished(ShowResult result)
    {
        // Only a finished ad claims the reward from the server; skipped or failed results do
        // nothing.
        if (result == ShowResult.Finished)
        {
            ServerRequest.Instance.ADFinishedReward();
        }
    }

    #endregion
}
