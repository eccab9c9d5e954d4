/*
 * Queues game requests as JSON commands and sends them to the game server one at a time over a
 * Treenet connection, connecting only when there is something to send. Public request methods
 * build a form with RequestFactory.CreateRequestDictionary, usually carrying the player's access
 * token, and pass it to SendToServer, which only enqueues. Each Update either reconnects when
 * commands are waiting and a retry is allowed, or sends the pending command once CanSendNext is
 * set. GetResponse then clears that command so the next can go, and GetConnectionEvent tracks the
 * connection state. After MaxIdleTime seconds with nothing to send, the connection is dropped and
 * NeedRetry is set so the next command reconnects.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Cynelor.Treenet.Interface;
using Cynelor.Treenet;

using UnityEngine;
using UnityEngine.iOS;
using UnityEngine.UI;

public class ServerRequest : UnitySingleton<ServerRequest>, IConnectionObserver {

	/// <summary>
	/// Seconds of continuous idleness (summed Time.deltaTime) before CheckIdleTime disconnects; at
	/// 60 frames per second the default 30 is about 1800 frames.
	/// </summary>
	public float MaxIdleTime = 30.0f;
	/// <summary>
	/// Static, so it is shared by every caller of StrengthenAttribute; this class only ever sets
	/// it, and StrengthenAttribute treats it as released once StrengthenAttributeTimeOut has
	/// passed.
	/// </summary>
	public static bool StrengthenAttributeLock = false;
	private float StrengthenAttributeTimeOut = 0;
	/// <summary>
	/// Holds the sender of the mail whose Yes/No dialog is open; both dialog callbacks read it when
	/// clicked, so they act on whichever sender was stored last.
	/// </summary>
	private string cach_mail_sender_fbid;
	private Queue<INetCmd> _queue = new Queue<INetCmd>();
	/// <summary>
	/// The command currently sent and awaiting a reply; it stays set until GetResponse, so a
	/// command cut off by a disconnect is sent again after reconnecting.
	/// </summary>
	private INetCmd _readyCmd;
	private bool RemainMsg {
		get {
			// True while any command is queued or one is still awaiting its reply; Update uses
			// this to choose between sending and idle counting.
			if (_queue.Count > 0 || _readyCmd != null) {
				return true;
			}
			return false;
		}
	}
	public void SendToServer(Dictionary<string, object> jsonDictionary)
	{
		// Only enqueues; nothing goes out until a later Update finds the connection open and
		// CanSendNext set.
		_queue.Enqueue(new JSonCmd(jsonDictionary.ToJson()));
	}
	private void CheckIdleTime()
	{
		// Counts idle time only when the queue is empty; Update calls this only when RemainMsg is
		// false.
		if (_queue.Count == 0) {
			if (_idleTime < MaxIdleTime)
				_idleTime += Time.deltaTime;
			else {
			//reset
				_idleTime = 0;
				// Setting NeedRetry before disconnecting lets the next queued command trigger
				// Connect in Update.
				NeedRetry = true;
				TreenetService.Instance.DisConnect();
			}
		}
	}
	void Start()
	{
		
		// Builds the client configuration from the values TreenetService already holds, then
		// registers this object as the connection observer so GetConnectionEvent is called.
		ClientConfig cc = new ClientConfig(){ Address = TreenetService.Instance.Address ,Port = TreenetService.Instance.Port ,BufferSize = TreenetService.Instance.BufferSize};
		TreenetService.Instance.Setup(cc);
		TreenetService.Instance.Register(this);
		// Both start true so the first queued command makes Update call Connect, and the first
		// send after connecting is not blocked.
		NeedRetry = true;
		CanSendNext = true;
	}
	void Update()
	{
		if (RemainMsg) {
			if (!IsConnected) {
				// NeedRetry is cleared before Connect so only one connection attempt is started
				// per failure; GetConnectionEvent sets it again if the attempt fails.
				if (NeedRetry) {
					NeedRetry = false;
					TreenetService.Instance.Connect();
					SharedMsgUI.Instance.ShowLoading(true);
				}
			} else {
				if (CanSendNext) {
					// Reuses the unacknowledged command if one exists, otherwise takes the next
					// from the queue; Dequeue is safe here because RemainMsg guarantees one of the
					// two is present.
					_readyCmd = _readyCmd ?? _queue.Dequeue();
					TreenetService.Instance.Send(_readyCmd);
					// Blocks further sends until GetResponse or a new connection event sets
					// CanSendNext again, keeping at most one request in flight.
					CanSendNext = false;
					SharedMsgUI.Instance.ShowLoading(true);
				}
			}
		} else {
			CheckIdleTime();
		}
	}
	private void CheckResend() {
		if (!CanSendNext || _readyCmd == null) {
			return;
		}
		TreenetService.Instance.Send(_readyCmd);
		CanSendNext = false;

	}
	public void GuestLogin() {
		
		GameManager.Instance.InitClientLoginTime(DateTime.Now);
		
		// Guest login reuses the stored guest id and access token; GetString yields an empty
		// string when a key was never saved.
		string guid = PlayerPrefs.GetString("token-guest");
		string access = PlayerPrefs.GetString("token-access");
		if (GLOBALCONST.IsTestAccount) {
			guid = "<TEST_ACCOUNT_GUID>";
		}
		int fver = PlayerPrefs.GetInt("fver", 0);//Gameloader 是資料表版次
		Dictionary<string, object> loginForm = RequestFactory.CreateRequestDictionary("login", new Dictionary<string, object>{
			{"guid",guid },
			{"access",access},
			{"token", string.Empty},
			{"dtype","google"},
			{"dmodel",SystemInfo.deviceModel},
			{"dosver",SystemInfo.operatingSystem},
			{"language","taiwan"},
			{"aver",GLOBALCONST.APP_VERSION},
			{"fver",fver}
		});
		SendToServer(loginForm);
	}
	
	public void LJSDKLogin(string userId, string channel, string token, string productCode) {
        // 第一個線程取得 GUID 之時間。
        GameManager.Instance.InitClientLoginTime(DateTime.Now);

        string guid = PlayerPrefs.GetString("token-guest");
        // Unlike GuestLogin, the SDK token replaces the stored access token, and the SDK user,
        // channel and product fields are added to the same login form.
        string access = token;
        if (GLOBALCONST.IsTestAccount) {
            guid = "<TEST_ACCOUNT_GUID>";
        }
		int fver = PlayerPrefs.GetInt("fver", 0);//Gameloader 是資料表版次
		Dictionary<string, object> loginForm = RequestFactory.CreateRequestDictionary("login", new Dictionary<string, object>{
			{"guid",guid },
			{"access",access},
			{"token", string.Empty},
			{"dtype","google"},
			{"dmodel",SystemInfo.deviceModel},
			{"dosver",SystemInfo.operatingSystem},
			{"language","taiwan"},
			{"aver",GLOBALCONST.APP_VERSION},
			{"fver",fver},
			{"ljuid", userId},
			{"ljuidcid", channel},
			{"ljtoken", token},
			{"ljpc", productCode}
			
		});
		SendToServer(loginForm);
	}
	
	public void FBLogin() {

        // 第一個線程取得 GamePlayer ID 之時間。
        GameManager.Instance.InitClientLoginTime(DateTime.Now);

		int fver = PlayerPrefs.GetInt("fver", 0);//Gameloader 是資料表版次
		// The guest id is sent only when binding the guest account to Facebook; otherwise the
		// server gets an empty guid and relies on the Facebook token.
		string guid = string.Empty;
		string access = PlayerPrefs.GetString("token-access");
        if (GameManager.Instance.IsBindingAccountToFB) {
			guid = PlayerPrefs.GetString("token-guest");
		}
		Dictionary<string, object> loginForm = RequestFactory.CreateRequestDictionary("login", new Dictionary<string, object>{
			{"guid",guid },
			{"access",access},
			{"token", FB.AccessToken},
			{"dtype","google"},
			{"dmodel",SystemInfo.deviceModel},
			{"dosver",SystemInfo.operatingSystem},
			{"language","taiwan"},
			{"aver",GLOBALCONST.APP_VERSION},
			{"fver",fver}
		});
		SendToServer(loginForm);
		// Cleared right after queuing, so only this one login carries the guest id for binding.
		GameManager.Instance.IsBindingAccountToFB = false;
	}

	public void LevelCompleteUpdate(uint score, uint money, uint exp, int rank) {
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("updateplayerdata", new Dictionary<string, object>{
			{"type","levelcompleteupdate"},
			{"access",GameManager.Instance.PlayerAccessToken},
			{"score",score},
			{"goldcoin",money},
			{"exp",exp},
			{"rank", rank},
		});
		SendToServer(form);
	}

    //is in enter level process
    public bool IsEnteringLevel {
        get {
            return m_IsEnteringLevel;
        }
    }

    private bool m_IsEnteringLevel;

    /// <summary>
    /// Marks the level entry as in progress; FinishEnterLevel clears the mark.
    /// </summary>
    public void EnterLevel() {
        //防止重送
        if (m_IsEnteringLevel && SceneManager.Instance.CurrentLoadSceneState == SceneManager.LoadSceneState.Normal)
            return;
        m_IsEnteringLevel = true;

		UInt16[] itemIDsInOrder = new UInt16[3];
        // Store order slots are numbered from 1, so slot i + 1 fills array index i; slots 1 to 3
        // become indices 0 to 2.
        for (int i = 0; i < 3; i++) {
			itemIDsInOrder[i] = GameManager.Instance.GetOrderStoreItemID(i + 1);
		}
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("playgame", new Dictionary<string, object>{
			{"access",GameManager.Instance.PlayerAccessToken},
			{"useitems",itemIDsInOrder},
			{"usecharacter",GameManager.Instance.CurrentCharacter.ID},
			{"useskateboard",GameManager.Instance.CurrentSkateboard.ID},
			{"usetreasure", GameManager.Instance.GetCurrentEquipedTreasureIDs()}
		});
		SendToServer(form);
	}
	//called from game over
	public void FinishEnterLevel() {
		m_IsEnteringLevel = false;
	}

	public void BuyCharacter(UInt16 characterId) {
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("buy", new Dictionary<string, object>{
			{"type","character"},
			{"access",GameManager.Instance.PlayerAccessToken},
			{"character",characterId}
		});
		SendToServer(form);
	}
	/// <summary>
	/// Strengthen the attribute. 0:HP 1:BALLOON 2:MONEY
	/// </summary>
	/// <param name="kind">Attribute kind.</param>
	public void StrengthenAttribute(Byte kind) {

		// Ignores calls while a previous request is locked and fewer than 5 real seconds have
		// passed since it was sent.
		if ( StrengthenAttributeLock && (Time.realtimeSinceStartup < StrengthenAttributeTimeOut) ) {
		//still awaiting feedback from server
			return;
		}

		if (kind > 2) {
			EditorLogError("StrengthenAttribute 參數錯誤");
			return;
		}

		uint costMoney = 0;
		var lv = 0;
		AbilityData ad = null;
		int requestFromAbilityId = 0;
		switch (kind) {
		case 0:
			lv = GameManager.Instance.HpBonusLevel;
			// Ability ids are laid out per kind from a base id (1 for HP, 501 for balloon, 1001
			// for money) plus the next level minus 1; for example, balloon level 4 gives 501 + 5 -
			// 1 = 505.
			requestFromAbilityId = 1 + Math.Min(lv + 1, 30) - 1;
			break;
		case 1:
			lv = GameManager.Instance.BallonBonusLevel;
			requestFromAbilityId = 501 + Math.Min(lv + 1, 30) - 1;
			break;
		case 2:
			lv = GameManager.Instance.CoinBonusLevel;
			requestFromAbilityId = 1001 + Math.Min(lv + 1, 30) - 1;
			break;
		}
		// Level 30 is the cap; the id above is clamped with Math.Min, but any level of 30 or more
		// is rejected here before the table lookup.
		if (lv >= 30) {
			EditorLogError("StrengthenAttribute 等級達上限");
			return;
		}
		ad = DataTableManager.GetData(EnumDataTables.Ability, requestFromAbilityId) as AbilityData;
		// An ID of 0 leaves costMoney at 0, so the coin check below passes and the request is
		// still sent.
		if (ad.ID != 0) {
			costMoney = ad.Goldcast;
		}
		// Coins are checked locally only to avoid a pointless request; the form carries just the
		// kind, and the server applies the cost.
		if (GameManager.Instance.Money < costMoney) {
			if(SharedMsgUI.Instance != null)
				SharedMsgUI.Instance.ShowNotEnoughCoin();
			else
				EditorLogError("Not Enough Coin");
			return;
		}
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("strengthenattributes", new Dictionary<string, object>{
			{"access",GameManager.Instance.PlayerAccessToken},
			{"kind",kind}
		});
		// Lock and timeout are set before queuing, so a second tap within 5 real seconds returns
		// early even if the first request is still queued.
		StrengthenAttributeLock = true;
		StrengthenAttributeTimeOut = Time.realtimeSinceStartup+5;
		SendToServer(form);
	}

	public void BuyRandomEffectItem() {
		uint costMoney = 0;
		// Price depends on whether the player already owns item 5: 600 coins if they hold at least
		// one, otherwise 1200; only the affordability check uses it.
		if (GameManager.Instance.GetItemAmount(5) > 0) {
			costMoney = 600;
		} else {
			costMoney = 1200;
		}
		if (GameManager.Instance.Money < costMoney) {
			if(SharedMsgUI.Instance != null)
				SharedMsgUI.Instance.ShowNotEnoughCoin();
			else
				EditorLogError("Not Enough Coin");
			return;
		}
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("buyrandomeffectitem", new Dictionary<string, object>{
			{"access",GameManager.Instance.PlayerAccessToken}
		});
		SendToServer(form);
	}

	public void LevelUpCharacter(UInt16 characterId) {
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("updateplayerdata", new Dictionary<string, object>{
			{"access",GameManager.Instance.PlayerAccessToken},
			{"type","levelupchar"},
			{"charid",characterId}
		});
		SendToServer(form);
	}

	public void LevelUpSkateboard(UInt16 skateboardId) {
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("updateplayerdata", new Dictionary<string, object>{
			{"type","levelupskateboard"},
			{"access",GameManager.Instance.PlayerAccessToken},
			{"skateid",skateboardId}
		});
		SendToServer(form);
	}
	//leveluptreasure
	public void LevelUpTreasure(UInt16 treasureId, UInt16 upgradeType) {
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("updateplayerdata", new Dictionary<string, object>{
			{"type","leveluptreasure"},
			{"access",GameManager.Instance.PlayerAccessToken},
			{"treasureid",treasureId},
			{"treasureupgradetype",upgradeType}
		});
		SendToServer(form);
	}

	void EditorLogError(string text) {
	}
	//BuySkateboard
	public void BuySkateboard(UInt16 groupId) {
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("buy", new Dictionary<string, object>{
			{"type","skateboard"},
			{"access",GameManager.Instance.PlayerAccessToken},
			{"group",groupId}
		});
		SendToServer(form);
	}
	public void BuyTreasure(UInt16 groupId) {
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("buy", new Dictionary<string, object>{
			{"type","treasure"},
			{"access",GameManager.Instance.PlayerAccessToken},
			{"group",groupId}
		});
		SendToServer(form);
	}
	public void BuyGift(UInt16 whichPackage) {
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("buy", new Dictionary<string, object>{
			{"type","gift"},
			{"access",GameManager.Instance.PlayerAccessToken},
			{"group",whichPackage}
		});
		SendToServer(form);
	}
	//treasureslotunlock
	public void TreasureSlotUnlock(UInt16 unlockType, int whichSlot) {
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("treasureslotunlock", new Dictionary<string, object>{
			{"unlocktype", unlockType},
			{"access",GameManager.Instance.PlayerAccessToken},
			{"unlockslot",whichSlot}
		});
		SendToServer(form);
	}

	public void ExpandTreasureBox() {
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("updateplayerdata", new Dictionary<string, object>{
			{"type","expandtreasurebox"},
			{"access",GameManager.Instance.PlayerAccessToken},
		});
		SendToServer(form);
	}

	public void SellTreasure(UInt16 treasureId) {
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("updateplayerdata", new Dictionary<string, object>{
			{"type","selltreasure"},
			{"access",GameManager.Instance.PlayerAccessToken},
			{"treasureid",treasureId},
		});
		SendToServer(form);
	}

	public void BuyIap(string receipt, string signature) {
		var devicePlatform = "google";
		// Unlike most requests, this identifies the player by GUID instead of the access token,
		// and the platform is fixed to google.
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("iap", new Dictionary<string, object>{
			{"guid",GameManager.Instance.PlayerGUID},
			{"platform", devicePlatform},
			{"recepit", receipt},
			{"sign", signature}
		});
		SendToServer(form);
	}

	public void UPointQueryPrice() {
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("upointqueryprice", new Dictionary<string, object>{
			{"access", GameManager.Instance.PlayerAccessToken},
		});
		SendToServer(form);
	}

	public void UPointBuyIap(string transactionid, string productId, string price) {
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("upointiapvalidate", new Dictionary<string, object>{
			{"access", GameManager.Instance.PlayerAccessToken},
			{"transactionid", transactionid},
			{"storeid", productId},
			{"amount", price}
		});
		SendToServer(form);
	}

    public void UPointCancelTransaction(string transactionid) {
        Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("upointcanceltransaction", new Dictionary<string, object>{
			{"access", GameManager.Instance.PlayerAccessToken},
			{"transactionid", transactionid},
		});
        SendToServer(form);
    }

    public void BuyCoin(UInt16 storeDataId) {
        Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("buy", new Dictionary<string, object>{
			{"access", GameManager.Instance.PlayerAccessToken},
			{"type", "coin"},
			{"storeid", storeDataId}
		});
        SendToServer(form);
    }

    public void BuyHeart(UInt16 storeDataId) {
        Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("buy", new Dictionary<string, object>{
			{"access", GameManager.Instance.PlayerAccessToken},
			{"type", "ap"},
			{"storeid", storeDataId}
		});
        SendToServer(form);
    }

	#region mail_system
	public void InviteFriend(string friend_fbid) {
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("invitefriend", new Dictionary<string, object>{
			{"access", GameManager.Instance.PlayerAccessToken},
			{"friendfbid", friend_fbid}
		});
		SendToServer(form);
	}
	
	public void QueryRankingData() {
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("playerquery", new Dictionary<string, object>{
			{"access", GameManager.Instance.PlayerAccessToken}
		});
		SendToServer(form);
	}

	public void SendMail(string receiver_fbid) {
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("sendmail", new Dictionary<string, object>{
			{"access", GameManager.Instance.PlayerAccessToken},
			{"receiver", receiver_fbid}
		});
		SendToServer(form);
	}

	public void ReceiveMail(MailData md) {
		if (md == null)
			return;

		DateTime lastSendMailTime;
		// The confirm dialog appears when there is no mark for this sender or the current UTC time
		// is past the stored mark; otherwise the mail is received directly with sendBack false.
		if (!GameManager.Instance.MailSendMark.TryGetValue(md.sender_fbid, out lastSendMailTime) || DateTime.UtcNow > lastSendMailTime) {
			cach_mail_sender_fbid = md.sender_fbid;
			string senderName = FBManager.Instance.GetFriendName(md.sender_fbid);
			// Nothing is queued here; the request is sent only when the player picks Yes (send
			// back) or No (no send back).
			SharedMsgUI.Instance.ShowMsg(string.Format(DataTableManager.GetString(5233), senderName), "Yes", "No", ReceiveMailCheckedYes, ReceiveMailCheckedNo);
		} else {
			ReceiveMail(md.sender_fbid, false);
		}
	}
	void ReceiveMailCheckedYes() {
		ReceiveMail(cach_mail_sender_fbid, true);
	}
	void ReceiveMailCheckedNo() {
		ReceiveMail(cach_mail_sender_fbid, false);
	}
	void ReceiveMail(string sender_fbid, bool sendBack) {
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("receivemail", new Dictionary<string, object>{
			{"access", GameManager.Instance.PlayerAccessToken},
			{"senderfbid", sender_fbid},
			{"sendback", sendBack},
		});
		SendToServer(form);
	}
	
	public void ReceiveAllMail() {
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("receiveallmail", new Dictionary<string, object>{
			{"access", GameManager.Instance.PlayerAccessToken},
		});
		SendToServer(form);
	}
	#endregion

	#region LINEJAPAN SDK
	public void LJBuyIap(UInt16 productId)
	{
		
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("ljiapvalidate", new Dictionary<string, object>{
			{"access", GameManager.Instance.PlayerAccessToken},
			{"storeid", productId}
		});
		SendToServer(form);
	}
	#endregion

	/// <summary>
	/// Connection observer callback: records the state, reopens sending on connect, and on
	/// disconnect sets NeedRetry so the next Update with pending work reconnects.
	/// </summary>
	public void GetConnectionEvent(IConnection connection, bool isConnected)
	{
		if (RemainMsg) {
			// Hides the loading indicator only when work was pending, since Update shows it only
			// when it connects or sends.
			SharedMsgUI.Instance.ShowLoadingToMainThread(false);
		}
		IsConnected = isConnected;
		if (IsConnected) {
			NeedRetry = false;
			// A fresh connection allows sending at once, so an unacknowledged _readyCmd is sent
			// again on the next Update.
			CanSendNext = true;
		} else {
			NeedRetry = true; // a line lost while idle is opened again by the next command
			// Only a disconnect with work still pending shows the dialog; its button resets the
			// idle timer.
			if (RemainMsg) {
				NeedRetry = true;
				SharedMsgUI.Instance.AddMsgToMainThread("目前無法連線，請稍候再試", "確定", delegate() {
					_idleTime = 0;
				});
			}
		}
	}
	
	
	public bool IsConnected { get; private set; }
	
	public bool NeedRetry { get; private set; }

	public bool CanSendNext { get; private set; }

	/// <summary>
	/// Must be called once for each reply: it releases the in-flight command, allows the next send,
	/// and restarts the idle count.
	/// </summary>
	public void GetResponse()
	{
		_idleTime = 0;
		_readyCmd = null;
		CanSendNext = true;
		SharedMsgUI.Instance.ShowLoadingToMainThread(false);
	}
	private float _idleTime;
	public void RequestUserInfo(string guid) {
		if (string.IsNullOrEmpty(guid))
			return;
		// Looks up the small cache by GUID first; on a hit the info is shown immediately and no
		// request is sent.
		UserInfoData cachUserInfo = _cachUserInfoData.Find((UserInfoData info)=>{
			return info.GUID == guid;
		});
		if (cachUserInfo != null) {
			UIManager.Instance.ShowUserInfo(cachUserInfo);
			return;
		}
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("requestuserinfo", new Dictionary<string, object>{
			{"access", GameManager.Instance.PlayerAccessToken},
			{"targetguid", guid}
		});
		SendToServer(form);
	}

	private List<UserInfoData> _cachUserInfoData = new List<UserInfoData>();
	public void CachUserInfo(UserInfoData userInfo) {
		_cachUserInfoData.Add(userInfo);
		// Keeps at most the three most recent entries: adding a fourth removes the oldest at index
		// 0. The same user added twice occupies two entries.
		if (_cachUserInfoData.Count > 3) {
			_cachUserInfoData.RemoveAt(0);
		}
	}

	public void ADFinishedReward() {
		Dictionary<string, object> form = RequestFactory.CreateRequestDictionary("adreward", new Dictionary<string, object>{
			{"access", GameManager.Instance.PlayerAccessToken},
		});
		SendToServer(form);
	}

	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus) {
		} else {
			// On resume while disconnected, resets the idle timer and allows a retry, so pending
			// commands reconnect on the next Update; pausing does nothing here.
			if (!IsConnected) {
				_idleTime = 0;
				Debug.Log("Retry == true");
				NeedRetry = true;
			}
		}
	}
}
