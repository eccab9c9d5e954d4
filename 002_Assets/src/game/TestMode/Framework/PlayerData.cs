/*
 * Keeps one player's profile in memory for the test mode. Server data comes in as loosely typed
 * key/value pairs through UpdateData or SetDataValue, is converted into a private
 * PlayerDataHolder, and is read back through typed properties or GetValue. Each SetDataValue call,
 * and each change of the selected character, relay character or skateboard, notifies callbacks
 * registered per key with WatchingValue. The selected character, relay character, skateboard and
 * equipped treasure slots are persisted in PlayerPrefs and resolved lazily against the owned
 * lists. Friend rankings are built from a score dictionary, kept sorted by score, and given
 * 1-based ranks.
 */
using SpeedRunning.Config;
using SpeedRunning.Framework;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class PlayerData 
{
	#region KEYNAME

	/// <summary>
	/// These keys are used with PlayerPrefs, so the choices they hold live on the device and are
	/// not part of m_data; the character, relay character and skateboard keys are also passed as
	/// change-notification keys.
	/// </summary>
	public const string KEY_CURRENTCHARACTER	= "character";
	public const string KEY_RELAYCHARACTER	= "relaycharacter";
	public const string KEY_CURRENTSKATEBOARD	= "skateboard";
  public const string Key_LOCALITEMUSING = "itemusing";

	/// <summary>
	/// PlayerPrefs keys for the three equipped-treasure slots; slot index 0, 1 and 2 map to these
	/// in that order, and each stores a treasure ID as an int.
	/// </summary>
	public const string KEY_TREASURE1 = "treasure1";
	public const string KEY_TREASURE2 = "treasure2";
	public const string KEY_TREASURE3 = "treasure3";

	//GD
	public const string KEY_ISTEST			= "IsTest";
	public const string KEY_GUID				= "Guid";
	public const string KEY_FBID				= "FbId";
	public const string KEY_ACCESSTOKEN		= "AccessToken";
	public const string KEY_JEWEL				= "Jewel";
	public const string KEY_COIN				= "GoldCoin";
	public const string KEY_AP				= "Ap";
    public const string KEY_AP_RECOVER_TIME     = "ApFullTime";
	public const string KEY_EXP				= "Exp";
	/// <summary>
	/// The value "Level" is also the field name GetIdLevelDatas reads for the level of every
	/// ID/level entry.
	/// </summary>
	public const string KEY_LV				= "Level";
	public const string KEY_SCORE			= "Score";
	public const string KEY_UPGRADE_POINT		= "UpgradePoint";
	public const string KEY_HPBONUSLEVEL		= "HpBonusLevel";
	public const string KEY_BALOONBONUSLEVEL	= "BallonBonusLevel";
	public const string KEY_COINBONUSLEVEL	= "CoinBonusLevel";
	public const string KEY_CHARACTER		= "Characters";
	public const string KEY_SKATEBOARD		= "SkateBoards";
	public const string KEY_ITEM				= "Items";
    public const string KEY_RANDOMEFFECTITEM = "RandomEffectItems";
	public const string KEY_TREASURE			= "Treasures";
	public const string KEY_DAILYREWARDTIME	= "DailyRewardTime";
	public const string KEY_INVITEDFRIENDS	= "InvitedFriends";
    public const string KEY_INVITEREWARD     = "InviteReward";
	public const string KEY_RANKRESTTIME		= "RankRestTime";
    public const string KEY_GIFTPOINT        = "GiftPoint";
    public const string KEY_MAILBOX          = "MailBox";
    public const string KEY_MAILSENDMARK     = "MailSendMark";
    public const string KEY_ACTIVITYMAIL = "activitymail";
    public const string KEY_LOGINTIME   = "logintime";
    public const string KEY_TREASUREBOX_CAPACITY       = "TreasureBoxCapacity";
    public const string KEY_TREASUREUSE_SLOT1       = "TreasureUseSlot1";
    public const string KEY_TREASUREUSE_SLOT2       = "TreasureUseSlot2";
    public const string KEY_TREASUREUSE_SLOT3       = "TreasureUseSlot3";

    public const string KEY_LASTUSECHARACTER  = "LastPlayCharacter";
    public const string KEY_QUICKID = "QuickId";
    public const string KEY_FIRSTRANK  = "FirstRank";
    public const string KEY_SECONDRANK  = "SecondRank";
    public const string KEY_THIRDRANK  = "ThirdRank";
    public const string KEY_FOURTHRANK  = "FourthRank";
    public const string KEY_HISTORYHIGHRANK = "HistoryHighRank";

    public const string KEY_PLAYERNAME = "PlayerName";
    public const string KEY_ADREWARD = "ADRewardCount";
    #endregion

    /// <summary>
    /// Holds every server-backed value. It is a struct field, so assignments such as m_data.Jewel =
    /// ... change it in place; copying it into a local and editing the copy would not update the
    /// player.
    /// </summary>
    private PlayerDataHolder m_data;

    /// <summary>
    /// Caches the lazily resolved selection; the CurrentSelectCharacter getter reloads it from
    /// PlayerPrefs while it is null or has ID 0.
    /// </summary>
    private Character _currentSelectCharacter;
    public List<MailData> NewsMail = new List<MailData>();
    private Skateboard _currentSelectSkateboard;
    private Character _currentRelayCharacter;

    public List<RankData> RankDataList = new List<RankData>();
    public Dictionary<string, bool> GiftSendMark = new Dictionary<string, bool>();
    /// <summary>
    /// One multicast delegate per key, built by WatchingValue and invoked by SendValueChange.
    /// </summary>
    private Dictionary<string, Action<object>> valueChangeCallBack;

    /// <summary>
    /// Starts with empty character, skateboard and treasure lists, so the lookups and counts work
    /// before any server data arrives. Items and InvitedFriends stay null until their keys are set.
    /// </summary>
    public PlayerData()
    {
        m_data = new PlayerDataHolder();
        m_data.Characters = new List<Character>();
        m_data.SkateBoards = new List<Skateboard>();
        m_data.Treasures = new List<Treasure>();
        valueChangeCallBack = new Dictionary<string, Action<object>>();

        // Starting values used until UpdateData overwrites them.
        m_data.Exp = 2000;
        m_data.Level = 2;
        m_data.Jewel = 50;
        m_data.GoldCoin = 1000;
        m_data.Ap = 4;
        // TimeSpan(4, 0, 0, 0) is four days and TimeSpan(0, 3, 0) is three minutes, both counted
        // from local time.
        m_data.RankResetTime = System.DateTime.Now + new TimeSpan(4, 0, 0, 0);
        m_data.ApFullTime = System.DateTime.Now + new TimeSpan(0, 3, 0);

        m_data.MailBox = new Dictionary<string, MailData>();
        m_data.MailSendMark = new Dictionary<string, DateTime>();

        // The method has an empty body, so RankDataList is still empty after construction.
        IniTestRankData();
    }

    #region Public_Properties
    public string GUID { get { return m_data.Guid; } }
    public string FBID {  get { return m_data.FbId; } }
    public string QuickID { get { return m_data.QuickId; } }
	public string PlayerAccessToken {  get { return m_data.PlayerAccessToken; } }
    public uint Jewel { get { return m_data.Jewel; } }
    public uint GoldCoin { get { return m_data.GoldCoin; } }
    public uint GiftPoint {get { return m_data.GiftPoint; } }
    public byte Ap { get { return m_data.Ap; } }
    public DateTime RankResetTime { get { return m_data.RankResetTime; } }
    public uint Exp { get { return m_data.Exp; } }
    public byte Level { get { return m_data.Level; } }
    public uint Score { get { return m_data.Score; } }
    public byte HpBonusLevel { get {  return m_data.HpBonusLevel; } }
    public byte BallonBonusLevel { get { return m_data.BallonBonusLevel; } }
    public byte CoinBonusLevel { get { return m_data.CoinBonusLevel; } }
    public byte InviteReward {get {return m_data.InviteReward;}}
    /// <summary>
    /// The only writable property; it sets the holder field directly and sends no change
    /// notification.
    /// </summary>
    public DateTime APFullTime { get { return m_data.ApFullTime; } set { m_data.ApFullTime = value; } }

    /// <summary>
    /// These collections are returned by reference, so callers see later in-place changes.
    /// SetDataValue clears MailBox and the old InvitedFriends list in place, but replaces
    /// MailSendMark with a new dictionary.
    /// </summary>
    public List<string> InvitedFriends { get { return m_data.InvitedFriends; } }
    public Dictionary<string,MailData> MailBox{get { return m_data.MailBox; }}
    public Dictionary<string,DateTime> MailSendMark { get { return m_data.MailSendMark; } }
    public byte TreasureBoxCapacity {get { return m_data.TreasureBoxCapacity; }}
    public byte TreasureUseSlot1 { get { return m_data.TreasureUseSlot1; } }
    public byte TreasureUseSlot2 { get { return m_data.TreasureUseSlot2; } }
    public byte TreasureUseSlot3 { get { return m_data.TreasureUseSlot3; } }

    public ushort LastUseCharacter { get { return m_data.LastUseCharacter; } }

    public int ADRewardCount { get { return m_data.ADRewardCount; } }
    #endregion 


   
    #region Public_Function
    /// <summary>
    /// Resolves the selected character from PlayerPrefs on first use, falling back first to
    /// character 1 and then to the first owned one. It returns null only when no characters are
    /// owned.
    /// </summary>
    public Character CurrentSelectCharacter
    {
        get
        {
            if (_currentSelectCharacter == null || _currentSelectCharacter.ID == 0)
            {
                // A stored value that fails to parse leaves id at 0. GetCharacter(0) normally
                // finds nothing, so the getter falls through to character 1.
                string storeCharacter = PlayerPrefs.GetString(KEY_CURRENTCHARACTER, "1");
                ushort id;
                ushort.TryParse(storeCharacter, out id);
                _currentSelectCharacter = GetCharacter(id) ?? GetCharacter(1);
                if (_currentSelectCharacter == null && m_data.Characters.Count > 0)
                {
                    _currentSelectCharacter = m_data.Characters[0];
                }
            }
            return _currentSelectCharacter;
        }
        // Picking the current relay character as the main one moves the relay to another owned
        // character first, so the two never share one instance. The notification reads the getter
        // back, so a null assignment sends whatever the getter re-resolves.
        private set
        {
            _currentSelectCharacter = value;
            if (_currentSelectCharacter != null)
            {
                if (_currentSelectCharacter == CurrentRelayCharacter)
                {
                    ResetRelayCharacter();
                }

                PlayerPrefs.SetString(KEY_CURRENTCHARACTER,
                    _currentSelectCharacter.ID.ToString());
            }
            SendValueChange(KEY_CURRENTCHARACTER, CurrentSelectCharacter);
        }
    }

    /// <summary>
    /// Unknown IDs are ignored. Watchers of KEY_CURRENTCHARACTER are called twice here: once by the
    /// setter and once by SetDataValue, which has no case for this key and only notifies.
    /// </summary>
    public void SelectCharacter(ushort characterId)
    {
        var character = GetCharacter(characterId);
        if (character == null)
        {
            return;
        }

        CurrentSelectCharacter = character;
        SetDataValue(KEY_CURRENTCHARACTER, character);
    }

    /// <summary>
    /// Same lazy resolution as CurrentSelectCharacter: stored ID, then skateboard 1, then the first
    /// owned skateboard.
    /// </summary>
    public Skateboard CurrentSelectSkateboard
    {
        get
        {
            if (_currentSelectSkateboard == null || _currentSelectSkateboard.ID == 0)
            {
                string storeSkateboard = PlayerPrefs.GetString(KEY_CURRENTSKATEBOARD, "1");
                ushort id;
                ushort.TryParse(storeSkateboard, out id);
                _currentSelectSkateboard = GetSkateboard(id) ?? GetSkateboard(1);
                if (_currentSelectSkateboard == null && m_data.SkateBoards.Count > 0)
                {
                    _currentSelectSkateboard = m_data.SkateBoards[0];
                }
            }
            return _currentSelectSkateboard;
        }

        // Persists the ID only for a non-null value, then notifies with the value the getter
        // returns.
        private set
        {
            _currentSelectSkateboard = value;
            if (_currentSelectSkateboard != null)
            {
                PlayerPrefs.SetString(KEY_CURRENTSKATEBOARD, _currentSelectSkateboard.ID.ToString());
            }
            SendValueChange(KEY_CURRENTSKATEBOARD, CurrentSelectSkateboard);
        }
    }

    /// <summary>
    /// Ignores IDs the player does not own. Like SelectCharacter, it notifies watchers twice.
    /// </summary>
    public void SelectSkateboard(ushort skateboardId)
    {
        var skateboard = GetSkateboard(skateboardId);
        if (skateboard == null)
        {
            return;
        }

        CurrentSelectSkateboard = skateboard;
        SetDataValue(KEY_CURRENTSKATEBOARD, skateboard);
    }

    /// <summary>
    /// Unlike the main selection, this defaults to stored ID 2, and an ID of 0 is not treated as
    /// empty. If the stored ID is not owned, ResetRelayCharacter picks another character, which
    /// only works once _currentSelectCharacter is already set; otherwise null is returned.
    /// </summary>
    public Character CurrentRelayCharacter
    {
        get
        {
            if (_currentRelayCharacter == null)
            {
                string storeCharacter = PlayerPrefs.GetString(KEY_RELAYCHARACTER, "2");
                ushort id;
                ushort.TryParse(storeCharacter, out id);
                _currentRelayCharacter = GetCharacter(id);
                if (_currentRelayCharacter == null)
                {
                    ResetRelayCharacter();
                }
            }
            return _currentRelayCharacter;
        }
        // Going through this setter persists the ID, but only for non-null values, and notifies
        // watchers.
        private set
        {
            _currentRelayCharacter = value;
            if (_currentRelayCharacter != null)
            {
                PlayerPrefs.SetString(KEY_RELAYCHARACTER, _currentRelayCharacter.ID.ToString());
            }
            SendValueChange(KEY_RELAYCHARACTER, CurrentRelayCharacter);
        }
    }

    /// <summary>
    /// Rejects the main character's own ID. An unowned ID sets the cache to null, and the setter's
    /// notification then re-reads the previously stored relay from PlayerPrefs, so the old relay
    /// comes back.
    /// </summary>
    public void SelectRelayCharacter(ushort characterId)
    {
        if(CurrentSelectCharacter == null || CurrentSelectCharacter.ID == characterId)
        {
            return;
        }
        CurrentRelayCharacter = GetCharacter(characterId);
    }

    /// <summary>
    /// Scans from the end of the owned list and takes the first character whose ID differs from the
    /// main one. With characters 1, 2, 3 and main 3, it picks 2. With only one owned character
    /// nothing changes.
    /// </summary>
    private void ResetRelayCharacter()
    {
        if (_currentSelectCharacter != null)
        {
            for (int i = m_data.Characters.Count - 1; i >= 0; i--)
            {
                if (m_data.Characters[i].ID != _currentSelectCharacter.ID)
                {
                    CurrentRelayCharacter = m_data.Characters[i];
                    break;
                }
            }
        }
    }
    
	/// <summary>
	/// Slots outside 0–2 return null. An empty slot is stored as 0, so it resolves to null unless a
	/// treasure with ID 0 is owned.
	/// </summary>
	public Treasure GetEquipedTreasure( int slotIndex)
	{
		switch (slotIndex)
		{
			case 0:
                return GetTreasure((ushort)PlayerPrefs.GetInt(KEY_TREASURE1, 0));
			case 1:
                return GetTreasure((ushort)PlayerPrefs.GetInt(KEY_TREASURE2, 0));
			case 2:
                return GetTreasure((ushort)PlayerPrefs.GetInt(KEY_TREASURE3, 0));
		}

		return null;
	}

	/// <summary>
	/// Returns the raw stored ID without checking ownership; an unset or out-of-range slot gives 0.
	/// </summary>
	public ushort GetEquipedTreasureID(int slotIndex) 
	{
		switch (slotIndex) 
		{
		case 0:
			return (ushort)PlayerPrefs.GetInt(KEY_TREASURE1, 0);
		case 1:
			return (ushort)PlayerPrefs.GetInt(KEY_TREASURE2, 0); 	
		case 2:
			return (ushort)PlayerPrefs.GetInt(KEY_TREASURE3, 0);
		}
		
		return 0;
	}

	/// <summary>
	/// Only owned treasures are stored, and an out-of-range slot is ignored. Nothing stops the same
	/// treasure from being placed in more than one slot.
	/// </summary>
	public void SetEquipedTreasure(int slotIndex, ushort treasureID)
	{
	    if (GetTreasure(treasureID) != null)
	    {
            switch (slotIndex)
            {
                case 0:
                    PlayerPrefs.SetInt(KEY_TREASURE1, treasureID);
                    break;
                case 1:
                    PlayerPrefs.SetInt(KEY_TREASURE2, treasureID);
                    break;
                case 2:
                    PlayerPrefs.SetInt(KEY_TREASURE3, treasureID);
                    break;
            }
	    }
	}

    /// <summary>
    /// Turns a deserialized list of dictionaries into IdLevelData. It returns null for null or
    /// non-list input, and skips list entries that are not dictionaries. Every entry needs "Id" and
    /// "Level"; a missing key throws. "UseCount" is optional and defaults to 0.
    /// </summary>
    public static List<IdLevelData> GetIdLevelDatas(object idLevelDataObjects)
    {
        if (idLevelDataObjects == null)
        {
            return null;
        }

        List<IdLevelData> datas = null;

        var idLevelDatas = idLevelDataObjects as List<object>;
        if (idLevelDatas != null)
        {
            datas = new List<IdLevelData>(idLevelDatas.Count);
            for (int i = 0; i < idLevelDatas.Count; i++)
            {
                var data = idLevelDatas[i] as Dictionary<string, object>;
                if (data != null)
                {
                    // Id and Level are converted to byte, so values above 255 throw an
                    // OverflowException instead of wrapping.
                    datas.Add(new IdLevelData()
                    {
                        Id = Convert.ToByte(data["Id"]), 
                        Level = Convert.ToByte(data[KEY_LV]),
                        UseCount = data.ContainsKey("UseCount") ? Convert.ToInt32(data["UseCount"]) : 0
                    });
                }
            }
        }
        return datas;
    }

    /// <summary>
    /// Applies pairs in the dictionary's enumeration order, and each pair notifies its watchers
    /// separately. KEY_RANDOMEFFECTITEM only takes effect if KEY_ITEM was applied before it.
    /// </summary>
    public void UpdateData(Dictionary<string, object> newData)
    {
        foreach (var pair in newData)
        {
            SetDataValue(pair.Key, pair.Value);
        }


    }

    /// <summary>
    /// Converts one server value into the holder and then always notifies watchers with the raw,
    /// unconverted value, even for keys with no case here. The direct casts throw if the runtime
    /// type differs, for example a long sent for KEY_ISTEST.
    /// </summary>
    public void SetDataValue(string key, object value)
    {
        switch (key)
        {
            case KEY_ISTEST:
                m_data.IsTest = (bool) value;
                break;
            case KEY_GUID:
                m_data.Guid = (string) value;
                break;
            case KEY_FBID:
                m_data.FbId = (string) value;
                break;
			case KEY_ACCESSTOKEN:
				m_data.PlayerAccessToken = (string)value;
				break;
            case KEY_QUICKID:
                m_data.QuickId = (string)value;
                break;
            case KEY_JEWEL:
                m_data.Jewel = Convert.ToUInt32(value);
                break;
            case KEY_COIN:
                m_data.GoldCoin = Convert.ToUInt32(value);
                break;
            case KEY_GIFTPOINT:
                m_data.GiftPoint = Convert.ToUInt32(value);
                break;
            case KEY_AP:
                m_data.Ap = Convert.ToByte(value);
                break;
            case KEY_AP_RECOVER_TIME:
                // A non-string value or unparseable text makes TryParse fail, and TryParse then
                // sets the field to DateTime.MinValue rather than keeping the old time.
                DateTime.TryParse(value as string, out m_data.ApFullTime);
                break;
            case KEY_EXP:
                m_data.Exp = Convert.ToUInt32(value);
                break;
            case KEY_LV:
                m_data.Level = Convert.ToByte(value);
                break;
            case KEY_SCORE:
                m_data.Score = Convert.ToUInt32(value);
                break;
            case KEY_HPBONUSLEVEL:
                m_data.HpBonusLevel = Convert.ToByte(value);
                break;
            case KEY_BALOONBONUSLEVEL:
                m_data.BallonBonusLevel = Convert.ToByte(value);
                break;
            case KEY_COINBONUSLEVEL:
                m_data.CoinBonusLevel = Convert.ToByte(value);
                break;
            case KEY_INVITEREWARD:
                m_data.InviteReward = Convert.ToByte(value);
                break;
            // Rebuilds the owned list only when the value parses. An entry is kept only when the
            // constructed Character's ID equals the requested ID.
            case KEY_CHARACTER:
                var characterDatas = GetIdLevelDatas(value);
                if (characterDatas != null)
                {
                    m_data.Characters = new List<Character>(characterDatas.Count);
                    foreach (var data in characterDatas)
                    {
                        var character = new Character((ushort)data.Id, data.Level);
                        character.UsedCount = data.UseCount;
                        if (character.ID == data.Id)
                        {
                            m_data.Characters.Add(character);
                        }
                    }
                }

                // The cached selection may still be an instance from the old list. Re-selecting by
                // ID swaps in the rebuilt list's instance, and does nothing if that ID is no
                // longer owned.
                if (CurrentSelectCharacter != null)
                {
                    SelectCharacter(CurrentSelectCharacter.ID);
                }
                // If the relay now matches the main character, ResetRelayCharacter chooses another
                // one; otherwise it is re-selected so it also refers to the new list's instance.
                if (CurrentRelayCharacter != null)
                {
                    if(CurrentSelectCharacter.ID != CurrentRelayCharacter.ID)
                    {
                        SelectRelayCharacter(CurrentRelayCharacter.ID);
                    }
                    else
                    {
                        ResetRelayCharacter();
                    }
                }
                break;
            case KEY_SKATEBOARD:
                var skateBoardDatas = GetIdLevelDatas(value);
                if (skateBoardDatas != null)
                {
                    m_data.SkateBoards = new List<Skateboard>(skateBoardDatas.Count);
                    foreach (var data in skateBoardDatas)
                    {
                        var skateBoard = new Skateboard((ushort)data.Id, data.Level);
                        skateBoard.UsedCount = data.UseCount;
                        if (skateBoard.ID == data.Id)
                        {
                            m_data.SkateBoards.Add(skateBoard);
                        }
                    }
                }
                // Re-selects by ID so the cached skateboard points into the rebuilt list when it
                // is still owned.
                if (CurrentSelectSkateboard != null)
                {
                    SelectSkateboard(CurrentSelectSkateboard.ID);
                }
                break;
            // Items is a fixed-size table indexed by item ID, where the entry's Level field
            // carries the amount. It is allocated once with ItemType.Max zeros and is not cleared,
            // so IDs missing from a later update keep their previous amounts.
            case KEY_ITEM:
                var itemDatas = GetIdLevelDatas(value);
                if (itemDatas != null)
                {
                    if (m_data.Items == null)
                    {
                        m_data.Items = new List<byte>((int)ItemType.Max);
                        m_data.Items.AddRange(new byte[(int)ItemType.Max]);
                    }

                    for (int i = 0; i < itemDatas.Count; i++)
                    {
                        if (itemDatas[i].Id >= 0 && itemDatas[i].Id < 100)
                        {
                            m_data.Items[(int) itemDatas[i].Id] = itemDatas[i].Level;
                        }
                    }
                }
                break;
                // This value lands in the BonusChange slot of Items. It is dropped when Items has
                // not been allocated yet.
                case KEY_RANDOMEFFECTITEM:
                    if (m_data.Items != null && m_data.Items.Count >= (int)ItemType.Max)
                    {
                        m_data.Items[(int)ItemType.BonusChange] = Convert.ToByte(value);
                    }
                    break;
            // Unlike characters and skateboards, treasures are added without an ID check, and no
            // equipped-slot reconciliation follows.
            case KEY_TREASURE:
                var treasureDatas = GetIdLevelDatas(value);
                if (treasureDatas != null)
                {
                    m_data.Treasures = new List<Treasure>(treasureDatas.Count);
                    foreach (var data in treasureDatas)
                    {
                        var treasure = new Treasure((ushort) data.Id, data.Level);
                        treasure.UsedCount = data.UseCount;
                        m_data.Treasures.Add(treasure);
                    }
                }
                break;
            case KEY_RANKRESTTIME:
                DateTime.TryParse(value as string, out m_data.RankResetTime);
                break;
            // Copies each entry's string form into a new list. The previous list is cleared first,
            // so anyone still holding it through InvitedFriends sees it empty.
            case KEY_INVITEDFRIENDS:
                var invitedFriends = value as List<object>;
                List<string> stringList = new List<string>();
                for (int i = 0; i < invitedFriends.Count; i++)
                {
                    stringList.Add(invitedFriends[i].ToString());
                }

                if (m_data.InvitedFriends != null)
                {
                    m_data.InvitedFriends.Clear();
                }
                m_data.InvitedFriends = stringList;
                break;
            // Keeps the same dictionary instance and empties it, so references taken from MailBox
            // stay current. A non-list value leaves the mailbox empty. Two mails with the same
            // mailguid make Add throw.
            case KEY_MAILBOX:
                if (m_data.MailBox == null)
                {
                    m_data.MailBox = new Dictionary<string ,MailData>();
                }
                else
                {
                    m_data.MailBox.Clear();
                }
                var mailBox = value as List<object>;
                if (mailBox == null)
                {
                    break;
                }
                foreach (var mailData in mailBox)
                {
                    if (mailData is Dictionary<string, object>)
                    {
                        MailData data = DataUtility.CreateObject<MailData>(mailData as Dictionary<string, object>);
                        m_data.MailBox.Add(data.mailguid,data);
                    }
                }
                break;
            // Replaces the whole dictionary, so a non-dictionary value leaves no send marks. Each
            // value is converted with Convert.ChangeType, which parses strings into DateTime.
            case KEY_MAILSENDMARK:
                m_data.MailSendMark = new Dictionary<string,DateTime>();
                var mailsendmark =  value as Dictionary<string,object>;
                if(mailsendmark == null)
                {
                    break;
                }
                foreach (KeyValuePair<string,object> kvp in mailsendmark)
                {
                    if(!m_data.MailSendMark.ContainsKey(kvp.Key))
                    {
                        m_data.MailSendMark.Add(kvp.Key,(DateTime)Convert.ChangeType(kvp.Value,typeof(DateTime)));
                    }
                }
                break;
            case KEY_TREASUREBOX_CAPACITY:
                m_data.TreasureBoxCapacity = Convert.ToByte(value);
                break;
            case KEY_TREASUREUSE_SLOT1:
                m_data.TreasureUseSlot1 =  Convert.ToByte(value);
                break;
            case KEY_TREASUREUSE_SLOT2:
                m_data.TreasureUseSlot2 = Convert.ToByte(value);
                break;
            case KEY_TREASUREUSE_SLOT3: 
                m_data.TreasureUseSlot3 = Convert.ToByte(value);
                break;
            case KEY_LASTUSECHARACTER:
                m_data.LastUseCharacter = Convert.ToUInt16(value);
                break;
            case KEY_FIRSTRANK:
                m_data.FirstRank = Convert.ToUInt32(value);
                break;
            case KEY_SECONDRANK:
                m_data.SecondRank = Convert.ToUInt32(value);
                break;
            case KEY_THIRDRANK:
                m_data.ThirdRank = Convert.ToUInt32(value);
                break;
            case KEY_FOURTHRANK:
                m_data.FourthRank = Convert.ToUInt32(value);
                break;
            case KEY_HISTORYHIGHRANK:
                m_data.HistoryHighRank = Convert.ToUInt32(value);
                break;
            case KEY_PLAYERNAME:
                m_data.PlayerName = (string)value;
                break;
            case KEY_ADREWARD:
                m_data.ADRewardCount = Convert.ToInt32(value);
                break;
        }
        SendValueChange(key, value);
    }

    /// <summary>
    /// A key that has no watchers, or whose delegate has been fully unsubscribed to null, is
    /// skipped silently.
    /// </summary>
    private void SendValueChange(string key, object value)
    {
        Action<object> action;
        if (valueChangeCallBack.TryGetValue(key, out action) && action != null)
        {
            action(value);
        }
    }

    /// <summary>
    /// Returns a boxed copy for value fields, and the live list for characters, skateboards, items
    /// and treasures. Keys without a case, including the mail and rank-count keys, return null.
    /// </summary>
    public object GetValue(string key)
    {
        object value = null;
        switch (key)
        {
            case KEY_ISTEST:
                value = m_data.IsTest;
                break;
            case KEY_GUID:
                value = m_data.Guid;
                break;
            case KEY_FBID:
                value = m_data.FbId;
                break;
			case KEY_ACCESSTOKEN:
				value = m_data.PlayerAccessToken;
				break;
            case KEY_QUICKID:
                value = m_data.QuickId;
                break;
            case KEY_JEWEL:
                value = m_data.Jewel;
                break;
            case KEY_COIN:
                value = m_data.GoldCoin;
                break;
            case KEY_AP:
                value = m_data.Ap;
                break;
            case KEY_AP_RECOVER_TIME:
                value = m_data.ApFullTime;
                break;
            case KEY_EXP:
                value = m_data.Exp;
                break;
            case KEY_LV:
                value = m_data.Level;
                break;
            case KEY_SCORE:
                value = m_data.Score;
                break;
            case KEY_HPBONUSLEVEL:
                value = m_data.HpBonusLevel;
                break;
            case KEY_BALOONBONUSLEVEL:
                value = m_data.BallonBonusLevel;
                break;
            case KEY_COINBONUSLEVEL:
                value = m_data.CoinBonusLevel;
                break;
            case KEY_INVITEREWARD:
                value = m_data.InviteReward;
                break;
            case KEY_CHARACTER:
                value = m_data.Characters;
                break;
            case KEY_SKATEBOARD:
                value = m_data.SkateBoards;
                break;
            case KEY_ITEM:
                value = m_data.Items;
                break;
            case KEY_TREASURE:
                value = m_data.Treasures;
                break;
            case KEY_RANKRESTTIME:
                value = m_data.RankResetTime;
                break;
            case KEY_GIFTPOINT:
                value = m_data.GiftPoint;
                break;
            case KEY_LASTUSECHARACTER:
                value = m_data.LastUseCharacter;
                break;
        }
        return value;
    }

    /// <summary>
    /// Removing before adding keeps the same delegate from being registered twice on one key, so
    /// repeated calls do not cause repeated notifications.
    /// </summary>
    public void WatchingValue(string key, Action<object> callBack)
    {
        if (valueChangeCallBack.ContainsKey(key))
        {
			valueChangeCallBack[key] -= callBack;
            valueChangeCallBack[key] += callBack;
        }
        else
        {
            valueChangeCallBack.Add(key, callBack);
        }
    }

    /// <summary>
    /// The key stays in the dictionary even when its delegate becomes null; SendValueChange checks
    /// for that.
    /// </summary>
    public void StopWatchingValue(string key, Action<object> callBack)
    {
        if (valueChangeCallBack.ContainsKey(key))
        {
            valueChangeCallBack[key] -= callBack;
        }
    }

    private void IniTestRankData()
    {
    }

    /// <summary>
    /// Each key of friendScore is a friend's Facebook ID, and each value is a dictionary that must
    /// contain "score", "lastusecharacter" and "fguid"; a missing entry throws. Names and image
    /// URLs come from FBManager.
    /// </summary>
    public void InitRankData(Dictionary<string, object> friendScore)
    {
        RankDataList.Clear();
        foreach (var kvp in friendScore)
        {
            string name = UnitySingleton<FBManager>.Instance.GetFriendName(kvp.Key);
            string imgUrl = UnitySingleton<FBManager>.Instance.GetFriendImgUrl(kvp.Key);
            var kvData = kvp.Value as Dictionary<string, object>;
            uint score = Convert.ToUInt32(kvData["score"]);
            ushort characterId = Convert.ToUInt16(kvData["lastusecharacter"]);
            string guid = kvData["fguid"].ToString();
            RankDataList.Add(new RankData(guid, name,
                score, imgUrl, kvp.Key, characterId,true));
        }
        // Sorts by score, highest first, then numbers the list from 1. Scores 300, 500, 500 become
        // 500, 500, 300 with ranks 1, 2, 3. List.Sort is not stable, so the order between equal
        // scores is not fixed.
        RankDataList.Sort((RankData r, RankData r2) => { return r2.Score.CompareTo(r.Score); });
        for (uint i = 0; i < RankDataList.Count; i++)
        {
            RankDataList[(int)i].Rank = i + 1;
        }
    }

    /// <summary>
    /// Finds the player's own row by Facebook user ID and either updates its score from GameManager
    /// or adds a row with "self" as its image. The list is then re-sorted and every rank
    /// renumbered.
    /// </summary>
    public void UpdateMyRank()
    {
        var myRankData = RankDataList.Find((RankData data) =>
        {
            return data.Fbid == UnitySingleton<FBManager>.Instance.UserID;
        });
        if (myRankData == null)
        {//first in 

            RankDataList.Add(new RankData(GUID, UnitySingleton<FBManager>.Instance.Username,
                UnitySingleton<GameManager>.Instance.Score, "self", UnitySingleton<FBManager>.Instance.UserID, UnitySingleton<GameManager>.Instance.LastUseCharacter,true));
        }
        else
        {
            myRankData.Score = UnitySingleton<GameManager>.Instance.Score;
        }

        RankDataList.Sort((RankData r, RankData r2) => { return r2.Score.CompareTo(r.Score); });
        for (uint i = 0; i < RankDataList.Count; i++)
        {
            RankDataList[(int)i].Rank = i + 1;
        }
    }

    //calculate new rank before to post ,otherwise will do cognition
    public RankCompareStruct CheckPlayerRank(uint newScore)
    {//the highester rank is 1
        // Sorting here does not renumber, so oldRank is the Rank stored by the last InitRankData
        // or UpdateMyRank call, and 0 if the player has no row.
        RankDataList.Sort((RankData r, RankData r2) => { return r2.Score.CompareTo(r.Score); });
        uint newRank = 0;
        uint oldRank = 0;

        //search oldrank
        var record = RankDataList.Find((RankData data) => { return data.Fbid == UnitySingleton<FBManager>.Instance.UserID; });
        if(record!=null)
        {
            oldRank = record.Rank;
        }

        //calculate newRank
        for (uint i = 0; i < RankDataList.Count; i++)
        {
            if (newScore >= RankDataList[(int)i].Score)
            {
                newRank = i + 1;
                break;
            }
        }
        // A score below everyone gets the last existing position, Count, not Count + 1: with
        // scores 900, 600, 300 and newScore 100 the result is 3. An empty list gives 0.
        if (newRank == 0)
        {//no one is up player
            newRank = (uint)RankDataList.Count;
        }


        return new RankCompareStruct(){NewRank = newRank,OldRank = oldRank};
    }

	 /// <summary>
	 /// Linear search over the owned list; returns null when the ID is not owned. GetSkateboard and
	 /// GetTreasure below work the same way.
	 /// </summary>
	 public Character GetCharacter(ushort characterId)
    {
        return m_data.Characters.FirstOrDefault(delegate(Character character)
        {
            return character.ID == characterId;
        });
    }

    public Skateboard GetSkateboard(ushort skateboardId)
    {
        return m_data.SkateBoards.FirstOrDefault(delegate(Skateboard skateboard)
        {
            return skateboard.ID == skateboardId;
        });
    }

    public Treasure GetTreasure(ushort treasureId)
    {
        return m_data.Treasures.FirstOrDefault(delegate(Treasure treasure)
        {
            return treasure.ID == treasureId;
        });
    }

    public int FriendCount { get { return 0; } }
    public int CharacterCount { get { return m_data.Characters.Count; } }
    public int SkateboardCount { get { return m_data.SkateBoards.Count; } }
    public int TreasureCount { get { return m_data.Treasures.Count; } }
    /// <summary>
    /// Counts owned characters whose level equals GameConfig.MaxCharacterLevel exactly. The two
    /// properties below do the same for skateboards and treasures with their own maximums.
    /// </summary>
    public int FullCharacterCount
    {
        get
        {
            return
                m_data.Characters.Count(character => character.Level == GameConfig.MaxCharacterLevel);
        }
    }
    public int FullSkateboardCount
    {
        get
        {
            return
                m_data.SkateBoards.Count(skateboard => skateboard.Level == GameConfig.MaxSkateBoardLevel);
        }
    }
    public int FullTreasureCount
    {
        get
        {
            return
                m_data.Treasures.Count(treasure => treasure.Level == GameConfig.MaxTreasureLevel);
        }
    }

    /// <summary>
    /// Four IDs starting at 0. The property hands out this same array, so callers read and change
    /// its contents in place.
    /// </summary>
    private ushort[] _orderStoreItems = new ushort[4] { 0, 0, 0, 0 };
    public ushort[] OrderStoreItems { get { return _orderStoreItems; } }

    /// <summary>
    /// Returns 0 while Items is unallocated or the index is outside the table; otherwise the stored
    /// byte is widened to ushort.
    /// </summary>
    public ushort GetItemAmount(int index)
    {
        if (m_data.Items != null && index >= 0 && index < m_data.Items.Count)
        {
            return m_data.Items[index];
        }
        return 0;
    }

    /// <summary>
    /// Needs at least one owned character and one owned skateboard, because ElementAt(0) throws on
    /// an empty sequence. The current rank is read from GameManager.MyRankAndScore["rank"].
    /// </summary>
    public UserInfoData GetUserInfo()
    {
        UserInfoData userInfo = new UserInfoData();
        userInfo.GUID = GUID;
        userInfo.FBID = FBID;
        userInfo.FBName = m_data.PlayerName;
        userInfo.AccountLevel = Level;
        userInfo.QuickID = QuickID;
        uint rank = Convert.ToUInt32(UnitySingleton<GameManager>.Instance.MyRankAndScore["rank"]);
        userInfo.Rank = rank;

        userInfo.FirstRankCount = m_data.FirstRank;
        userInfo.SecondRankCount = m_data.SecondRank;
        userInfo.ThirdRankCount = m_data.ThirdRank;
        userInfo.FourthRankCount = m_data.FourthRank;
        // A stored best rank of 0 means none has been recorded, so the current rank is used.
        // Otherwise the lower number, which is the better rank, wins: stored 5 and current 3 give
        // 3.
        if(m_data.HistoryHighRank == 0)
        {
            userInfo.HistoryHighRank = rank;
        }
        else
        {
            userInfo.HistoryHighRank = Math.Min(rank,m_data.HistoryHighRank);
        }
        

        var characters = m_data.Characters.OrderByDescending(ilData => ilData.UsedCount);
        userInfo.MostCommonUsed_CharacterID = characters.ElementAt(0).ID;

        var skateboards = m_data.SkateBoards.OrderByDescending(ilData => ilData.UsedCount);
        userInfo.MostCommonUsed_SkateBoardID = skateboards.ElementAt(0).ID;

        // OrderByDescending is stable, so treasures with equal UsedCount keep their list order. A
        // slot with fewer than i + 1 treasures, or whose treasure has never been used, reports ID
        // 0.
        var treasure = m_data.Treasures.OrderByDescending(ilData => ilData.UsedCount);
        for (int i = 0; i < 3; i++)
        {
            ushort id = 0;
            if (treasure.Count() > i && treasure.ElementAt(i).UsedCount>0)
            {
                id = treasure.ElementAt(i).ID;
            }
            // The loop index is cast to TreasureSlotIndex to pick which of the three output fields
            // receives the ID.
            switch ((TreasureSlotIndex)i)
            {
                case TreasureSlotIndex.Tease_1:
                    userInfo.MostCommonUsed_TreasureID_1 = id;
                    break;
                case TreasureSlotIndex.Tease_2:
                    userInfo.MostCommonUsed_TreasureID_2 = id;
                    break;
                case TreasureSlotIndex.Tease_3:
                    userInfo.MostCommonUsed_TreasureID_3 = id;
                    break;
            }
        }
        return userInfo;
    }

    /// <summary>
    /// Asks every owned character, skateboard and treasure to refresh itself.
    /// </summary>
    public void RefreshData()
    {
        foreach (var character in m_data.Characters)
        {
            character.RefreshData();
        }
        foreach (var skateboard in m_data.SkateBoards)
        {
            skateboard.RefreshData();
        }
        foreach (var treasure in m_data.Treasures)
        {
            treasure.RefreshData();
        }
    }
    #endregion


    #region DataHolder
    /// <summary>
    /// Plain storage with no logic. Reference-type members start as null unless the constructor or
    /// SetDataValue assigns them.
    /// </summary>
    private struct PlayerDataHolder
    {
        public bool IsTest;

        public string Guid;

        public string FbId;

        public string PlayerName;

		public string PlayerAccessToken;

        public uint Jewel;

        public uint GoldCoin;

        public uint GiftPoint;

        public byte Ap;             //Action Point

        public DateTime ApFullTime;       //check time for apFull

        public uint Exp;

        public byte Level;

        public uint Score;

        public byte HpBonusLevel;  

        public byte BallonBonusLevel;

        public byte CoinBonusLevel;

        public byte InviteReward;     //max friend count the player can invite 

        public List<Character> Characters;

        public List<Skateboard> SkateBoards;

        public List<byte> Items;

        public List<Treasure> Treasures;

        public DateTime RankResetTime;

        public List<string>   InvitedFriends;   //<fbid>, only valid for invite friends   

        public Dictionary<string,MailData> MailBox;          //receive mail

        public Dictionary<string,DateTime> MailSendMark;    //check when to send mail to friend(hurry.gift ,expiring,mirror) exp one day

        public byte TreasureBoxCapacity;         //count of using treasure's capacity

        public byte TreasureUseSlot1;            //treasure1    indicates count of used in game

        public byte TreasureUseSlot2;            //treasure2    
        public byte TreasureUseSlot3;            //treasure3

        public ushort LastUseCharacter;             //last use character (Score need bind with who score),high bind means lastusecharacter is low.because he was played for long time.

        public string QuickId;                       //the id can locate user quickly ,if every guid is no duplicate,just use for search

        public uint FirstRank;         //count

        public uint SecondRank;

        public uint ThirdRank;

        public uint FourthRank;

        public uint HistoryHighRank;        

        public int ADRewardCount;

    }
    #endregion 

    /// <summary>
    /// Ranks count from 1 as the best. OldRank is 0 when the player had no row, and NewRank is 0
    /// only when the ranking list was empty.
    /// </summary>
    public struct RankCompareStruct
    {
        public uint NewRank;
        public uint OldRank;
    }

}
