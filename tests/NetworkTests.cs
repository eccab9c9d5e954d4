/*
 * Runs ServerRequest commands against a GameServer hosted in the same process. The constructor
 * marks the game files current, boots the first scene, starts the server and points TreenetService
 * at its port; Dispose resets the loop, stops the server and restores the install state. Helpers
 * log in as a guest or through Facebook. Tests then queue commands and run frames with Until until
 * GameManager shows the reply. Answered waits for the whole queue to drain, so totals can be
 * checked after any duplicate reply would have arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cynelor.Treenet;
using GameServerStandIn;
using UnityEngine;
using Xunit;

// Issue 5: ServerRequest's jobs against the game-server stand-in, run in this process on a free 127.0.0.1 port.
public class NetworkTests : IDisposable
{
    /// <summary>
    /// The exact message expected when the server cannot be reached; compared against
    /// SharedMsgUI.Message.
    /// </summary>
    const string CannotConnect = "目前無法連線，請稍候再試";
    /// <summary>
    /// The permission scope passed to FB.Login.
    /// </summary>
    const string Scope = "public_profile,user_friends,email,publish_actions";
    readonly GameServer m_server = new GameServer();

    public NetworkTests()
    {
        EngineLoop.Reset();
        PlayerPrefs.SetInt("fver", m_server.FileVersion); // the game files are up to date
        Program.FirstScene();
        // Port 0 lets the server pick its port. Restarts reuse m_server.Port so the client
        // settings stay correct.
        m_server.Start(0);
        TreenetService.Instance.Setup(new ClientConfig { Address = "127.0.0.1", Port = m_server.Port, BufferSize = 8192 });
    }

    public void Dispose()
    {
        // Resets the loop before stopping the server, then restores the install state for the next
        // test.
        EngineLoop.Reset();
        m_server.Stop();
        FreshInstall.Restore();
    }

    static GameManager GM { get { return GameManager.Instance; } }
    static ServerRequest SR { get { return ServerRequest.Instance; } }

    static void Until(Func<bool> done)
    {
        // Fails the test if done is still false when RunUntil hits its limit of 3000.
        Assert.True(EngineLoop.RunUntil(done, 3000));
    }

    // Runs until every queued command has been answered.
    static void Answered()
    {
        // Reads ServerRequest's private RemainMsg by reflection; the queue is done only when
        // nothing remains and a new command may be sent.
        Until(() => SR.CanSendNext && !(bool)typeof(ServerRequest).GetProperty("RemainMsg", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(SR));
    }

    // The first scene's objects and ServerRequest started, as the start boots them.
    static void Boot()
    {
        Assert.NotNull(GM);
        Assert.NotNull(SR);
        EngineLoop.Frame();
    }

    static void GuestLogin()
    {
        Boot();
        SR.GuestLogin();
        // A login counts as done once an access token is stored.
        Until(() => !string.IsNullOrEmpty(GM.PlayerAccessToken));
    }

    static void FacebookLogin()
    {
        Boot();
        FB.Login(Scope, UnitySingleton<FBManager>.Instance.LoginCallback); // UpdatePlayerDataResult.LoginFB's call
        // Facebook login counts as done once an FBID is set.
        Until(() => !string.IsNullOrEmpty(GM.FBID));
    }

    [Fact]
    public void Queue_SendsInOrderOneAtATimeThenDisconnectsWhenIdle()
    {
        GuestLogin();
        // Two commands are queued, and both are answered in order.
        SR.ADFinishedReward();
        SR.ADFinishedReward();
        Until(() => GM.ADRewardCount == 2);
        Assert.True(SR.IsConnected);

        // With a short idle limit, the connection closes when nothing is queued, and the next
        // command opens it again.
        SR.MaxIdleTime = 0.1f;
        Until(() => !SR.IsConnected);
        SR.ADFinishedReward();
        Until(() => GM.ADRewardCount == 3);
    }

    [Fact]
    public void Queue_ALineDroppedWhileIdleIsReopenedByTheNextCommandWithoutAnError()
    {
        GuestLogin();
        // Restarting the server on the same port drops the line while the client is idle.
        m_server.Stop();
        m_server.Start(m_server.Port);
        Until(() => !SR.IsConnected);
        SR.ADFinishedReward();
        Until(() => GM.ADRewardCount == 1);
        // The reconnect is silent: no cannot-connect message.
        Assert.NotEqual(CannotConnect, SharedMsgUI.Instance.Message);
    }

    [Fact]
    public void Queue_ServerDownSaysCannotConnectAndResendsTheCommandOnceBack()
    {
        GuestLogin();
        uint money = GM.Money;
        // With the server down, the reward is not counted and the cannot-connect message is shown.
        m_server.Stop();
        SR.ADFinishedReward();
        Until(() => SharedMsgUI.Instance.IsShowing && SharedMsgUI.Instance.Message == CannotConnect);
        Assert.Equal(0, GM.ADRewardCount);

        m_server.Start(m_server.Port);
        // Once the server is back, the command is resent. Answered and the checks after it show it
        // was credited exactly once: one ad and +100 coins.
        Until(() => GM.ADRewardCount == 1);
        Answered();
        Assert.Equal(1, GM.ADRewardCount);
        Assert.Equal(money + 100, GM.Money);
    }

    [Fact]
    public void GuestLogin_KeepsTokensFillsProfileAndLogsBackIntoTheSameAccount()
    {
        GuestLogin();
        string guid = GM.PlayerGUID;
        // The guest GUID and access token are stored under these keys, and a new account starts in
        // the tutorial.
        Assert.Equal(guid, PlayerPrefs.GetString("token-guest"));
        Assert.Equal(GM.PlayerAccessToken, PlayerPrefs.GetString("token-access"));
        Assert.Equal(1, GM.CharacterCount);
        Assert.Equal(1u, Convert.ToUInt32(GM.MyRankAndScore["rank"]));
        Assert.True(TutorialManager.Instance.IsInTutorial);

        // Clearing both tokens in memory makes GuestLogin fall back to the stored token-guest,
        // which returns the same account and reaches StartScreen.
        GM.UpdatePlayerData(new Dictionary<string, object> { { "Guid", "" }, { "AccessToken", "" } });
        SR.GuestLogin();
        Until(() => GM.PlayerGUID == guid);
        Until(() => SceneManager.Instance.CurrentSceneName == "StartScreen");
    }

    [Fact]
    public void GuestLogin_WithAnUnknownGuidClearsTokensAndStartsANewGuest()
    {
        Boot();
        // An unknown stored GUID draws message [0][5]; Confirm then creates a new guest and
        // replaces the stored GUID.
        PlayerPrefs.SetString("token-guest", "no-such-guid");
        SR.GuestLogin();
        Until(() => SharedMsgUI.Instance.IsShowing);
        Assert.Equal(StringIdConst.PreDefinedMsgs[0][5], SharedMsgUI.Instance.Message);

        SharedMsgUI.Instance.Confirm();
        Until(() => !string.IsNullOrEmpty(GM.PlayerAccessToken));
        Assert.NotEqual("no-such-guid", PlayerPrefs.GetString("token-guest"));
    }

    [Fact]
    public void FBLogin_BindsTheGuestAccountAndRanksFriends()
    {
        GuestLogin();
        string guest = GM.PlayerGUID;
        // With binding on, Facebook login keeps the guest's GUID, sets the FBID and clears the
        // flag; the friend ranking then holds only this player.
        GM.IsBindingAccountToFB = true;
        FacebookLogin();
        Assert.Equal(guest, GM.PlayerGUID);
        Assert.Equal("100000000000001", GM.FBID);
        Assert.False(GM.IsBindingAccountToFB);
        Assert.Equal(GM.PlayerGUID, GM.GetRankData().Single().Guid);
    }

    [Fact]
    public void LJSDKLogin_OpensAChannelAccount()
    {
        Boot();
        // The channel login stores its access token like the other logins.
        SR.LJSDKLogin("lj-user", "channel-1", "lj-token", "product");
        Until(() => !string.IsNullOrEmpty(GM.PlayerAccessToken));
        Assert.Equal(GM.PlayerAccessToken, PlayerPrefs.GetString("token-access"));
    }

    [Fact]
    public void EnterLevel_ChargesTheRunOnceCountsUseAndContinues()
    {
        GuestLogin();
        Until(() => SceneManager.Instance.CurrentLoadSceneState == SceneManager.LoadSceneState.Normal);
        bool continued = false;
        EnterLevelResult.EnterLevelResultCallBack = () => continued = true;
        // The second call comes while the first is still in flight; the assertions expect one use
        // counted per item and the callback to have run.
        SR.EnterLevel();
        SR.EnterLevel();
        Until(() => continued);
        Answered();
        Assert.Equal(1, GM.CurrentCharacter.UsedCount);
        Assert.Equal(1, GM.CurrentSkateboard.UsedCount);
        Assert.False(SR.IsEnteringLevel);
    }

    [Fact]
    public void LevelCompleteUpdate_LevelsUpCountsRankAndClearsTheCachedRun()
    {
        GuestLogin();
        uint money = GM.Money;
        PlayerPrefs.SetInt("player-score", 5000);
        // Trace: the score of 5000 raises the level to 2, money rises by 300, the level-up panel
        // shows, and the cached player-score is removed.
        SR.LevelCompleteUpdate(5000, 300, 1500, 1);
        Until(() => GM.Level == 2);
        Assert.Equal(5000u, GM.Score);
        Assert.Equal(money + 300, GM.Money);
        Assert.True(UIManager.Instance.IsShowing(UIType.AccountLevelUp));
        Assert.False(PlayerPrefs.HasKey("player-score"));
    }

    [Fact]
    public void Upgrades_LevelUpCharacterPetAndTreasure()
    {
        GuestLogin();
        SR.BuyTreasure(1);
        SR.LevelUpCharacter(1);
        SR.LevelUpSkateboard(1);
        Until(() => GM.GetSkateboard(1).Level == 2 && GM.GetTreasure(2) != null);
        Assert.Equal(2, GM.GetCharacter(1).Level);

        SR.LevelUpTreasure(2, 1);
        Until(() => GM.GetTreasure(2).Level == 2);
        // Starting from 100 jewels, the two level-ups charged 10 each.
        Assert.Equal(100u - 10 - 10, GM.Diamond);
    }

    [Fact]
    public void TreasureBox_ExpandSellAndUnlockASlot()
    {
        GuestLogin();
        SR.ExpandTreasureBox();
        SR.BuyTreasure(1);
        SR.BuyTreasure(1);
        Until(() => GM.TreasureBoxCapacity == 25 && GM.TreasureCount == 2);
        uint money = GM.Money;

        // Selling treasure 2 pays 200 and unlocking the slot costs 1000, giving money + 200 -
        // 1000.
        SR.SellTreasure(2);
        SR.TreasureSlotUnlock(0, 2);
        Until(() => GM.TreasureUseSlot2 == 1);
        Assert.Null(GM.GetTreasure(2));
        Assert.Equal(money + 200 - 1000, GM.Money);
    }

    [Fact]
    public void StrengthenAttribute_RaisesOneLevelAfterTheClientChecks()
    {
        GuestLogin();
        // Index 3 is refused before sending and takes no lock.
        SR.StrengthenAttribute(3);
        Assert.False(ServerRequest.StrengthenAttributeLock);

        SR.StrengthenAttribute(0);
        // Repeating the call while the first is pending still yields one level.
        SR.StrengthenAttribute(0);
        Until(() => GM.HpBonusLevel == 1);
        Answered();
        Assert.Equal(1, GM.HpBonusLevel);
        Assert.False(ServerRequest.StrengthenAttributeLock);

        // Level 30 is refused before sending.
        GM.UpdatePlayerData(new Dictionary<string, object> { { "HpBonusLevel", 30L } });
        SR.StrengthenAttribute(0);
        Assert.False(ServerRequest.StrengthenAttributeLock);

        // With no coins, it shows the not-enough-coin message instead of sending.
        GM.UpdatePlayerData(new Dictionary<string, object> { { "GoldCoin", 0L } });
        SR.StrengthenAttribute(1);
        Assert.False(ServerRequest.StrengthenAttributeLock);
        Assert.Equal(DataTableManager.GetString(SharedMsgUI.NotEnoughCoinStringId), SharedMsgUI.Instance.Message);
    }

    [Fact]
    public void Shop_BuysCharacterEveryEggCaseCoinsAndHeart()
    {
        GuestLogin();
        uint money = GM.Money;
        SR.BuyCharacter(2);
        for (int i = 0; i < 6; i++)
            SR.BuySkateboard(1); // eggs in turn: pet 2, treasure 3, character 1 up, 10 jewels, 500 coins, 1 ap
        SR.BuyCoin(1);
        SR.BuyHeart(1);
        // Waits for the coin total (500 from an egg plus 1000 from BuyCoin), then Answered lets
        // every remaining reply land before the totals are checked.
        Until(() => GM.Money == money + 500 + 1000);
        Answered();
        Assert.NotNull(GM.GetCharacter(2));
        Assert.NotNull(GM.GetTreasure(3));
        Assert.Equal(2, GM.GetCharacter(1).Level);
        // The jewel total is the net of the shop charges and the egg's 10 jewels; the heart brings
        // Ap to 6.
        Assert.Equal(100u - 30 - 60 + 10 - 10 - 5, GM.Diamond);
        Assert.Equal(6, GM.Ap);
        Until(() => UIManager.Instance.IsShowing(UIType.GetNewPetUI) && RewardNotifyManager.Instance.UI.gameObject.activeSelf);
        Assert.False(UIManager.Instance.IsShowing(UIType.GiftLottery));
    }

    [Fact]
    public void BuyRandomEffectItem_GetsAnEffectOnlyWithEnoughCoins()
    {
        GuestLogin();
        uint money = GM.Money;
        // One random effect costs 1200 and grants item 5; with no coins, only the message appears.
        SR.BuyRandomEffectItem();
        Until(() => GM.GetItemAmount(5) > 0);
        Assert.Equal(money - 1200, GM.Money);

        GM.UpdatePlayerData(new Dictionary<string, object> { { "GoldCoin", 0L } });
        SR.BuyRandomEffectItem();
        Assert.Equal(DataTableManager.GetString(SharedMsgUI.NotEnoughCoinStringId), SharedMsgUI.Instance.Message);
    }

    [Fact]
    public void RealMoney_EveryChannelIsRefusedOrUnpaidAndCreditsNothing()
    {
        GuestLogin();
        uint jewels = GM.Diamond;
        // Every paid channel is refused or left unpaid. The price query fills the market list with
        // 101, 102 and 103 and opens the jewel shop.
        SR.BuyIap("receipt", "signature");
        SR.UPointBuyIap(string.Empty, "101", "30");
        SR.UPointCancelTransaction("up1");
        SR.LJBuyIap(2);
        SR.UPointQueryPrice();
        Until(() => UIManager.Instance.IsShowing(UIType.JewelShop));
        Assert.Equal(new[] { "101", "102", "103" }, Cynelor.Store.StoreInfo.MarketItems.Select(m => m.ProductID));

        // No payment callback is left set, and no jewels are credited.
        Assert.Null(LJSDK.OnPayed);
        Assert.Equal(jewels, GM.Diamond);
    }

    [Fact]
    public void InviteFriend_RewardsAndRemembersTheFriend()
    {
        GuestLogin();
        uint money = GM.Money;
        // The invite pays 500, counts one reward and stores the friend's id.
        SR.InviteFriend("100000000000004");
        Until(() => GM.InviteReward == 1);
        Assert.Equal(new[] { "100000000000004" }, GM.InvitedFriends);
        Assert.Equal(money + 500, GM.Money);
        Assert.True(RewardNotifyManager.Instance.UI.gameObject.activeSelf);
    }

    [Fact]
    public void Mail_SendReceiveOneMarksItAndReceiveAll()
    {
        FacebookLogin();
        // Mail sent to the player's own FBID gives 10 gift points and sets a send mark later than
        // now.
        SR.SendMail(GM.FBID);
        Until(() => GM.GiftPoint == 10);
        Assert.True(GM.MailSendMark[GM.FBID] > DateTime.UtcNow);

        // Logging in through Facebook again fetches the mailbox with the sent mail.
        SR.FBLogin();
        Until(() => GM.MailBox.Count == 1);
        MailData mail = GM.MailBox.Values.Single();
        byte ap = GM.Ap;
        // Taking one mail marks it deleted and gives 1 Ap; ReceiveAllMail then empties the box.
        SR.ReceiveMail(mail);
        Until(() => mail.IsDelete());
        Assert.Equal(ap + 1, GM.Ap);

        SR.ReceiveAllMail();
        Until(() => GM.MailBox.Count == 0);
    }

    [Fact]
    public void QueryRankingData_FillsGlobalScoresAndMyRank()
    {
        GuestLogin();
        // With one account, the global list holds just this player, at rank 1.
        SR.QueryRankingData();
        Until(() => GM.TopGlobalPlayerScores.Count == 1);
        Assert.Equal(GM.PlayerGUID, ((Dictionary<string, object>)GM.TopGlobalPlayerScores[0])["guid"]);
        Assert.Equal(1u, Convert.ToUInt32(GM.MyRankAndScore["rank"]));
    }

    [Fact]
    public void RequestUserInfo_ShowsTheProfileAndServesItAgainFromTheCache()
    {
        GuestLogin();
        SR.RequestUserInfo(GM.PlayerGUID);
        UserInfoUI ui = UIManager.Instance.Panel(UIType.UserInfoUI).GetComponent<UserInfoUI>();
        Until(() => ui.Info != null);
        UserInfoData shown = ui.Info;
        Assert.Equal(GM.PlayerQuickID, shown.QuickID);

        // The second request for the same GUID fills the panel at once, with the same object,
        // without waiting for the server.
        ui.Info = null;
        SR.RequestUserInfo(GM.PlayerGUID);
        Assert.Same(shown, ui.Info);
    }

    [Fact]
    public void ADFinishedReward_CountsTheAdAndPays()
    {
        GuestLogin();
        uint money = GM.Money;
        SR.ADFinishedReward();
        Until(() => GM.ADRewardCount == 1);
        Assert.Equal(money + 100, GM.Money);
    }

    [Fact]
    public void SystemNotice_ExpiredTokenDropsItAndReturnsToLogin()
    {
        GuestLogin();
        GM.ChangeToScene("StartScreen");
        // An expired token draws message [0][4]; Confirm deletes token-access and returns to
        // LoginScreen, and the reward is not counted.
        GM.UpdatePlayerData(new Dictionary<string, object> { { "AccessToken", "expired" } });
        SR.ADFinishedReward();
        Until(() => SharedMsgUI.Instance.IsShowing);
        Assert.Equal(StringIdConst.PreDefinedMsgs[0][4], SharedMsgUI.Instance.Message);

        SharedMsgUI.Instance.Confirm();
        Assert.False(PlayerPrefs.HasKey("token-access"));
        Until(() => SceneManager.Instance.CurrentSceneName == "LoginScreen");
        Assert.Equal(0, GM.ADRewardCount);
    }

    [Fact]
    public void GoldenFinger_SetsValuesOnlyForTestAccounts()
    {
        GuestLogin();
        uint money = GM.Money;
        GoldenFinger finger = new GameObject("GoldenFinger").AddComponent<GoldenFinger>();
        finger.GoldCoinInput = new GameObject("gold").AddComponent<UIInput>();
        finger.JewelInput = new GameObject("jewel").AddComponent<UIInput>();
        finger.GoldCoinInput.value = "5";
        finger.JewelInput.value = "999";
        // SetGoldCoin for an account not on the test list changes nothing; Answered waits it out
        // before the GUID is added.
        finger.SetGoldCoin();
        Answered();
        m_server.TestAccounts.Add(GM.PlayerGUID);
        // Once the GUID is a test account, SetJewel sets jewels to 999.
        finger.SetJewel();
        Until(() => GM.Diamond == 999);
        Assert.Equal(money, GM.Money);
    }

    [Fact]
    public void NetworkManager_SendsOnTheSameClientAndRepliesStillDispatch()
    {
        GuestLogin();
        NetworkManager nm = NetworkManager.Instance;
        EngineLoop.Frame();
        // A 100-sized LargeCmd and a raw adreward JSON command go through NetworkManager on the
        // same client; the reply is still handled, and the port is unchanged.
        nm.SendToServer(new LargeCmd(100));
        nm.SendToServer(new JSonCmd(RequestFactory.CreateRequestDictionary("adreward",
            new Dictionary<string, object> { { "access", GM.PlayerAccessToken } }).ToJson()));
        Until(() => GM.ADRewardCount == 1);
        Assert.Equal(m_server.Port, TreenetService.Instance.Port);
    }
}
