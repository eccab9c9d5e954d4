/*
 * Boots GameManager through its Instance and one engine frame, feeds it server-shaped dictionaries
 * through UpdatePlayerData, and checks the profile, selections, items, rankings, ads, mail and UI
 * panels that result. Numbers in those dictionaries are boxed longs, and content lists are
 * Id/Level dictionaries built by IdLevels. Login adds a fixed profile on top of Boot, and the
 * selection, item, rank, card and lock tests depend on its exact contents. Each test begins with
 * EngineLoop.Reset in the constructor, which xUnit calls once per test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Cynelor.Treenet;
using SpeedRunning.Config;
using UnityEngine;
using Xunit;

// GameManager and PlayerData: boot, profile, selections, items, rankings, mail, ads, with the data tables and UI shell.
public class GameManagerTests
{
	public GameManagerTests()
	{
		EngineLoop.Reset();
	}

	static GameManager Boot()
	{
		GameManager gm = GameManager.Instance;
		EngineLoop.Frame();
		return gm;
	}

	static List<object> IdLevels(params int[] idLevel)
	{
		var list = new List<object>();
		// Reads the arguments in pairs, so the count must be even; for example IdLevels(1, 1, 2,
		// 3) gives two entries, Id 1 at Level 1 and Id 2 at Level 3, both as longs.
		for (int i = 0; i < idLevel.Length; i += 2)
			list.Add(new Dictionary<string, object> { { "Id", (long)idLevel[i] }, { "Level", (long)idLevel[i + 1] } });
		return list;
	}

	// A login reply's profile: characters 1-3, skateboards 1-2, treasures 1-2.
	static GameManager Login(uint coins = 1000)
	{
		GameManager gm = Boot();
		// The profile is fixed: level 2, score 300, and coins from the argument (1000 by default,
		// 700 in the item test); the rank, card and lock tests below rely on these numbers.
		gm.UpdatePlayerData(new Dictionary<string, object>
		{
			{ "Guid", "guid-me" }, { "FbId", "fb-me" }, { "AccessToken", "token" }, { "QuickId", "Q1" },
			{ "GoldCoin", (long)coins }, { "Jewel", 20L }, { "Level", 2L }, { "Score", 300L },
			{ "Characters", IdLevels(1, 1, 2, 1, 3, 20) }, { "SkateBoards", IdLevels(1, 1, 2, 3) },
			{ "Treasures", IdLevels(1, 1, 2, 10) }, { "Items", IdLevels(0, 2) }, { "RandomEffectItems", 1L },
		});
		return gm;
	}

	[Fact]
	public void Boot_MakesBackgroundCameraProfileAndInvitedNames()
	{
		// Written before Boot so the stored invited names are read during boot.
		PlayerPrefs.SetString("invited-names", "[\"Ann\"]");
		GameManager gm = Boot();

		Camera background = GameObject.Find("BackGroundCamera").GetComponent<Camera>();
		Assert.Equal(-10f, background.depth);
		Assert.Equal(1000u, gm.Money);
		Assert.Equal(new[] { "Ann" }, gm.InvitedFriendNames);
		Assert.False(gm.IsBillingSupported);
		Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == "LoginScreen"));
	}

	[Fact]
	public void SetCamera_LetterboxesEveryCameraButTheBackground()
	{
		GameManager gm = Boot();
		Camera cam = new GameObject("UICam").AddComponent<Camera>();
		Screen.SetResolution(1280, 960, true);

		// OnLevelWasLoaded is invoked by name, as Unity calls it after a scene load, so the camera
		// setup runs without loading a scene.
		gm.SendMessage("OnLevelWasLoaded", 0);

		// 1280x960 is 4:3; a viewport 0.75 high shows 16:9 (720 of 960 rows) with 0.125 bars above
		// and below, while the background camera keeps the full screen.
		Assert.Equal(new Rect(0f, 0.125f, 1f, 0.75f), cam.rect);
		Assert.Equal(new Rect(0f, 0f, 1f, 1f), GameObject.Find("BackGroundCamera").GetComponent<Camera>().rect);
	}

	[Fact]
	public void BackKey_OutsideARun_AsksThenQuits()
	{
		Boot();
		EngineLoop.PressKey(KeyCode.Escape);
		EngineLoop.Frame();

		Assert.True(SharedMsgUI.Instance.IsShowing);
		Assert.Equal(DataTableManager.GetString(5237), SharedMsgUI.Instance.Message);
		SharedMsgUI.Instance.Confirm();
		Assert.True(EngineLoop.QuitRequested);
	}

	[Fact]
	public void BackKey_InARun_PausesFirstThenAsks()
	{
		GameManager gm = Boot();
		GameObject level = new GameObject("LevelControl");
		level.SetActive(false);
		// Assigning a LevelControl to MainLevelControl is what puts the game in a run here; with
		// it, the first Escape only pauses and the second asks.
		gm.MainLevelControl = level.AddComponent<LevelControl>();

		EngineLoop.PressKey(KeyCode.Escape);
		EngineLoop.Frame();
		Assert.True(gm.gameIsPause);
		Assert.False(SharedMsgUI.Instance.IsShowing);

		EngineLoop.PressKey(KeyCode.Escape);
		EngineLoop.Frame();
		Assert.True(SharedMsgUI.Instance.IsShowing);
	}

	[Fact]
	public void PauseGame_StopsTimeAndTellsWatchers()
	{
		GameManager gm = Boot();
		var heard = new List<bool>();
		Action<bool> watcher = heard.Add;
		gm.WatchGameIsPause(watcher);
		// The same delegate is registered twice yet heard once, and after StopWatchGameIsPause the
		// unpause goes unheard, so heard ends as [true].
		gm.WatchGameIsPause(watcher);

		gm.PauseGame(true);
		Assert.Equal(0f, Time.timeScale);
		gm.StopWatchGameIsPause(watcher);
		gm.PauseGame(false);

		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(new[] { true }, heard);
	}

	[Fact]
	public void LeaveRunScene_AfterARace_CountsItLoadsStartScreenAndOffersTheAd()
	{
		GameManager gm = Boot();
		PlayerPrefs.SetInt("player-rank", 2);
		gm.GameCompleteCount = 2;

		gm.LeaveRunScene();

		// Leaving counts the race (2 becomes 3), and 3 is the first count at which CheckAndShowAD
		// offers the ad.
		Assert.Equal(3, gm.GameCompleteCount);
		Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == "StartScreen"));
		Assert.True(UIManager.Instance.IsShowing(UIType.AdvertiseUI));
	}

	[Fact]
	public void FinishFileUpdate_ReloadsTablesAndLinkUrlsComeFromRow2()
	{
		GameManager gm = Boot();
		gm.FinishFileUpdate();
		gm.InitLinkUrls();

		Assert.True(gm.IsFileVersionChecked);
		Assert.Equal(((LinkData)DataTableManager.GetData(EnumDataTables.LinkUrl, 2)).Link_URL_FB, gm.GameOfficialWebsite);
		// The website link comes from row 2 of the LinkUrl table, and the notice URL is not row
		// 1's first link.
		Assert.NotEqual(((LinkData)DataTableManager.GetData(EnumDataTables.LinkUrl, 1)).Link_URL_1, gm.GameNoticeUrl);
	}

	[Fact]
	public void UpdatePlayerData_StoresEveryKeyAndTellsWatchers()
	{
		GameManager gm = Boot();
		object heard = null;
		gm.WatchingValue("GoldCoin", v => heard = v);

		gm.UpdatePlayerData(new Dictionary<string, object> { { "Guid", "g-1" }, { "GoldCoin", 1234L }, { "Ap", 5L }, { "ApFullTime", "2030-01-02T03:04:05Z" } });

		Assert.Equal(1234u, gm.Money);
		Assert.Equal((byte)5, gm.Ap);
		Assert.Equal(new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc), gm.APRestoreTime);
		Assert.Equal("g-1", gm.AccountGuid);
		// Watchers get the raw boxed value (1234L), while the typed properties convert: GoldCoin
		// to uint, Ap to byte, and the ApFullTime text to a UTC DateTime.
		Assert.Equal(1234L, heard);
	}

	[Fact]
	public void UpdatePlayerData_KeepsOnlyContentWithATableRow()
	{
		GameManager gm = Boot();
		gm.UpdatePlayerData(new Dictionary<string, object> { { "Characters", IdLevels(1, 1, 99, 1) }, { "Treasures", IdLevels(3, 2) } });

		Assert.True(gm.HasCharacter(1));
		Assert.False(gm.HasCharacter(99));
		Assert.Equal(1, gm.CharacterCount);
		// Character 99 has no table row and is dropped, so only one character counts; treasure 3's
		// SkillID 4002 comes from its table row, not from the reply.
		Assert.Equal((ushort)4002, gm.GetTreasure(3).SkillID);
	}

	[Fact]
	public void UpdatePlayerData_KeepsTheUseCounts()
	{
		GameManager gm = Boot();
		gm.UpdatePlayerData(new Dictionary<string, object> { { "Characters", new List<object> { new Dictionary<string, object> { { "Id", 1L }, { "Level", 1L }, { "UseCount", 6L } } } } });
		Assert.Equal(6, gm.GetCharacter(1).UsedCount);
	}

	[Fact]
	public void Select_MainRelayAndSkateboard_OwnedOnlyAndRelayNeverMain()
	{
		GameManager gm = Login();
		var relayHeard = new List<object>();
		gm.WatchingValue(PlayerData.KEY_RELAYCHARACTER, relayHeard.Add);

		gm.SelectCharacter(2);
		Assert.Equal(2, gm.CurrentCharacter.ID);
		Assert.NotEqual(2, gm.CurrentRelayCharacter.ID);
		Assert.Equal("2", PlayerPrefs.GetString("character"));
		// Selecting 2 as main moves the relay off character 2, which watchers of the relay key
		// hear once, and saves the choice under the character PlayerPrefs key.
		Assert.Single(relayHeard);

		// Each of these three is refused and leaves the selection as it was: character 4 and
		// skateboard 3 are not owned (Login gives characters 1-3 and skateboards 1-2), and relay 2
		// is the main character.
		gm.SelectCharacter(4);
		gm.SelectRelayCharacter(2);
		gm.SelectSkateboard(3);
		Assert.Equal(2, gm.CurrentCharacter.ID);
		Assert.NotEqual(2, gm.CurrentRelayCharacter.ID);
		Assert.Equal(1, gm.CurrentSkateboard.ID);

		gm.SelectRelayCharacter(1);
		gm.SelectSkateboard(2);
		Assert.Equal(1, gm.CurrentRelayCharacter.ID);
		Assert.Equal(2, gm.CurrentSkateboard.ID);
	}

	[Fact]
	public void SetEquipedTreasure_OwnedOnly()
	{
		GameManager gm = Login();
		gm.SetEquipedTreasure(0, 2);
		// Slot 1 stays empty because treasure 4 is not owned; GetCurrentEquipedTreasureIDs reports
		// all three slots, with 0 for empty ones.
		gm.SetEquipedTreasure(1, 4);

		Assert.Equal(2, gm.GetCurrentEquipedTreasure(0).ID);
		Assert.Null(gm.GetCurrentEquipedTreasures()[1]);
		Assert.Equal(new ushort[] { 2, 0, 0 }, gm.GetCurrentEquipedTreasureIDs());

		// The server lists no treasures (the last one sold): none is owned or equipped any more.
		gm.UpdatePlayerData(new Dictionary<string, object> { { "Treasures", new List<object>() } });
		Assert.False(gm.HasTreasure(2));
		Assert.Null(gm.GetCurrentEquipedTreasure(0));
	}

	[Fact]
	public void ItemUsing_OwnedIsFreeBoughtOnlyWhenAffordable()
	{
		GameManager gm = Login(700);

		Assert.True(gm.SetItemUsing(0, true));
		Assert.True(gm.SetItemUsing(1, true));
		// With 700 coins, owned item 0 is free, item 1 is bought for its price and item 3 is
		// refused, so the total cost is item 1's price alone.
		Assert.False(gm.SetItemUsing(3, true));
		Assert.Equal(GameConfig.ItemPrice[1], gm.GetTotalItemCost());
		Assert.True(gm.GetItemUsing((int)ItemBuyIndex.ItemCount));

		gm.UpdatePlayerData(new Dictionary<string, object> { { "GoldCoin", 100L } });
		// After the coins drop to 100, CheckItemUsingSetting drops the bought item 1 but keeps the
		// owned item 0.
		gm.CheckItemUsingSetting();
		Assert.True(gm.GetItemUsing(0));
		Assert.False(gm.GetItemUsing(1));
		Assert.False(gm.SetItemUsing(0, false));
	}

	[Fact]
	public void OrderStoreItems_KeepFourSlots()
	{
		GameManager gm = Boot();
		gm.SetOrderStoreItemID(1, 101);
		gm.SetOrderStoreItemID(4, 102);

		Assert.Equal(101, gm.GetOrderStoreItemID(1));
		// Four slots, 0 to 3: writing slot 4 is ignored, and reading it gives 0.
		Assert.Equal(0, gm.GetOrderStoreItemID(4));
	}

	[Fact]
	public void FriendLeaderboard_RanksByScoreAndPredictsTheNewRank()
	{
		GameManager gm = Login();
		gm.InitRankData(new Dictionary<string, object>
		{
			{ "fb-a", new Dictionary<string, object> { { "score", 100L }, { "lastusecharacter", 1L }, { "fguid", "ga" } } },
			{ "fb-b", new Dictionary<string, object> { { "score", 500L }, { "lastusecharacter", 2L }, { "fguid", "gb" } } },
		});
		gm.UpdateMyRank();

		PlayerData.RankCompareStruct rank = gm.CheckPlayerRank(600);
		Assert.Equal(1u, rank.NewRank);
		Assert.Equal(2u, rank.OldRank);
		// Friends score 100 and 500 and the player 300, so the current rank is 2; a new score of
		// 600 would rank 1 and 50 would rank 3.
		Assert.Equal(3u, gm.CheckPlayerRank(50).NewRank);
		RankData you = Assert.Single(gm.GetRankData());
		Assert.Equal(300u, you.Score);
	}

	[Fact]
	public void GlobalRanking_IsCachedUntilCleared()
	{
		GameManager gm = Boot();
		gm.UpdateGlobalScores(new List<object> { "top1" });
		gm.UpdateMyRank(new Dictionary<string, object> { { "rank", 5L } });
		Assert.Single(gm.TopGlobalPlayerScores);
		Assert.Equal(5L, gm.MyRankAndScore["rank"]);

		gm.ClearGlobalRankingData();
		Assert.Empty(gm.TopGlobalPlayerScores);
		Assert.Empty(gm.MyRankAndScore);
	}

	[Fact]
	public void ShowUserInfo_OwnGuidShowsTheLocalCard()
	{
		GameManager gm = Login();
		gm.UpdateMyRank(new Dictionary<string, object> { { "rank", 7L } });
		gm.UpdatePlayerData(new Dictionary<string, object> { { "HistoryHighRank", 3L } });
		gm.GetSkateboard(2).UsedCount = 4;
		gm.GetTreasure(1).UsedCount = 2;

		gm.ShowUserInfo("guid-me");

		UserInfoData info = UIManager.Instance.Panel(UIType.UserInfoUI).GetComponent<UserInfoUI>().Info;
		Assert.True(UIManager.Instance.IsShowing(UIType.UserInfoUI));
		Assert.Equal("guid-me", info.GUID);
		Assert.Equal(7u, info.Rank);
		Assert.Equal(3u, info.HistoryHighRank);
		Assert.Equal(2, info.MostCommonUsed_SkateBoardID);
		// The card takes rank 7 from UpdateMyRank, HistoryHighRank from the profile, and the most
		// used items from UsedCount: skateboard 2 (4 uses) and treasure 1 (2 uses), then 0 where
		// no other treasure has been used.
		Assert.Equal(new ushort[] { 1, 0, 0 }, new[] { info.MostCommonUsed_TreasureID_1, info.MostCommonUsed_TreasureID_2, info.MostCommonUsed_TreasureID_3 });
	}

	[Fact]
	public void RewardNotify_ACloseCallbacksNoticeWaitsForTheQueuedOne()
	{
		Boot();
		RewardNotifyManager m = RewardNotifyManager.Instance;
		m.Show("A", RewardNotifyUI.IconType.Gift, 0, "i", "a", () => m.Show("C", RewardNotifyUI.IconType.Gift, 0, "i", "c", null));
		m.Show("B", RewardNotifyUI.IconType.Gift, 0, "i", "b", null);
		// A is showing and B waits in the queue; closing A runs A's callback, which queues C
		// behind B, so B shows first and C only after B closes.
		m.UI.Close();
		Assert.Equal("B", m.UI.Title);
		m.UI.Close();
		Assert.Equal("C", m.UI.Title);
	}

	[Fact]
	public void CheckAndShowAD_OffersAtStepThenEveryInterval()
	{
		GameManager gm = Boot();
		var offered = new List<int>();
		for (int count = 3; count <= 6; count++)
		{
			UIManager.Instance.HideUI(UIType.AdvertiseUI);
			gm.GameCompleteCount = count;
			gm.CheckAndShowAD();
			if (UIManager.Instance.IsShowing(UIType.AdvertiseUI))
				offered.Add(count);
		}
		// Over counts 3 to 6 the ad is offered at 3 and 5: the first offer, then every second
		// race.
		Assert.Equal(new[] { 3, 5 }, offered);

		UIManager.Instance.HideUI(UIType.AdvertiseUI);
		// With ADRewardCount 3 in the profile, the offer at count 3 no longer appears.
		gm.UpdatePlayerData(new Dictionary<string, object> { { "ADRewardCount", 3L } });
		gm.GameCompleteCount = 3;
		gm.CheckAndShowAD();
		Assert.False(UIManager.Instance.IsShowing(UIType.AdvertiseUI));
	}

	[Fact]
	public void ShowRewardAD_AFinishedVideoAsksTheServerForTheReward()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		try
		{
			// Port 0 lets the OS pick a free port, and the Treenet client is pointed at it so the
			// game's socket connects to this listener.
			TreenetService.Instance.Setup(new ClientConfig { Address = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, BufferSize = 8192 });
			GameManager gm = Boot();
			gm.UpdatePlayerData(new Dictionary<string, object> { { "AccessToken", "token-7" } });

			gm.ShowRewardAD();

			var received = new MemoryStream();
			var client = listener.AcceptTcpClientAsync();
			Assert.True(EngineLoop.RunUntil(() =>
			{
				// Once the connection is accepted, each frame drains the bytes that have arrived
				// so far; frames run until the text holds both the adreward command and the access
				// token.
				while (client.IsCompleted && client.Result.Available > 0)
					received.WriteByte((byte)client.Result.GetStream().ReadByte());
				string text = Encoding.UTF8.GetString(received.ToArray());
				return text.Contains("adreward") && text.Contains("token-7");
			}, 1000));
		}
		finally
		{
			EngineLoop.Reset();
			listener.Stop();
		}
	}

	[Fact]
	public void UpdateGameCompleteCount_ResetsOnANewDay()
	{
		GameManager gm = Boot();
		gm.GameCompleteCount = 4;
		gm.UpdatePlayerData(new Dictionary<string, object> { { "ADRewardCount", 1L } });
		gm.UpdateGameCompleteCount();
		// ADRewardCount 1 keeps the count at 4, while 0 resets it to 0, which the test treats as a
		// new day.
		Assert.Equal(4, gm.GameCompleteCount);

		gm.UpdatePlayerData(new Dictionary<string, object> { { "ADRewardCount", 0L } });
		gm.UpdateGameCompleteCount();
		Assert.Equal(0, gm.GameCompleteCount);
	}

	[Fact]
	public void ActivityMail_RunningActivitiesAreNewAndTheirStateIsSavedOnQuit()
	{
		GameManager gm = Boot();
		gm.IniActivityMail();

		// Activity 1 runs now, 3 has ended, 5 has not started yet.
		Assert.Equal(new ushort[] { 1 }, gm.NewsMail.Select(m => m.dataID).ToArray());
		Assert.True(gm.HasNewMail);

		gm.SendMessage("OnApplicationQuit");
		// Quitting saves each activity's new flag as JSON under activitymail; here activity 1 is
		// still new.
		Assert.Equal("{\"1\":true}", PlayerPrefs.GetString("activitymail"));
		gm.NewsMail[0].NewMail = false;
		Assert.False(gm.HasNewMail);

		gm.UpdatePlayerData(new Dictionary<string, object> { { "MailBox", new List<object> { new Dictionary<string, object> { { "mailguid", "m1" }, { "sender_fbid", "fb-a" }, { "delete", false } } } } });
		Assert.True(gm.HasNewMail);
	}

	[Fact]
	public void InvitedFriends_ServerListAndCachedNames()
	{
		GameManager gm = Boot();
		gm.UpdatePlayerData(new Dictionary<string, object> { { "InvitedFriends", new List<object> { "fb-a", "fb-b" } } });
		gm.CacheInvitedName("Bob");
		gm.CacheInvitedName("Bob");
		PlayerPrefs.SetString("invited-names", "[\"Ann\",\"Cid\"]");

		Assert.Equal(new[] { "fb-a", "fb-b" }, gm.InvitedFriends);
		// The same name cached twice is kept once, and PlayerPrefs written afterwards is not seen
		// until RefreshInvitedFriendNames rereads it.
		Assert.Equal(new[] { "Bob" }, gm.InvitedFriendNames);
		gm.RefreshInvitedFriendNames();
		Assert.Equal(new[] { "Ann", "Cid" }, gm.InvitedFriendNames);
	}

	[Fact]
	public void IsLockedCharacter_FollowsTheCharacterCondition()
	{
		GameManager gm = Login();
		Character fox = new Character(3, 1);
		Character panda = new Character(4, 1);

		Assert.True(gm.IsLockedCharacter(null));
		Assert.False(gm.IsLockedCharacter(fox));
		Assert.Equal(HumanConditionType.Score, panda.HumanCondition);
		Assert.True(gm.IsLockedCharacter(panda));
		gm.UpdatePlayerData(new Dictionary<string, object> { { "Score", 10000L } });
		// Raising the profile score to 10000 meets the panda's score condition, which unlocks it.
		Assert.False(gm.IsLockedCharacter(panda));

		// Player: level 2, score 10000, 3 characters (1 at max level), 2 skateboards (none at max), 2 treasures (1 at max), no friends.
		var rules = new[]
		{
			Tuple.Create(HumanConditionType.None, 9u, false), Tuple.Create(HumanConditionType.Level, 3u, true),
			Tuple.Create(HumanConditionType.FriendNum, 1u, true), Tuple.Create(HumanConditionType.CharacterNum, 3u, false),
			Tuple.Create(HumanConditionType.SkateboardNum, 3u, true), Tuple.Create(HumanConditionType.TreasureNum, 2u, false),
			Tuple.Create(HumanConditionType.FullCharacterNum, 1u, false), Tuple.Create(HumanConditionType.FullSkateboardNum, 1u, true),
			Tuple.Create(HumanConditionType.FullTreasureNum, 1u, false), Tuple.Create(HumanConditionType.HpLv, 1u, true),
			Tuple.Create(HumanConditionType.BallonLv, 0u, false), Tuple.Create(HumanConditionType.CoinLv, 1u, true),
		};
		foreach (var rule in rules)
		{
			panda.HumanCondition = rule.Item1;
			panda.HumanConditionsValue = rule.Item2;
			// Each rule sets a condition and value and expects a lock when the player falls short:
			// for example Level 3 against level 2 locks, CharacterNum 3 against 3 characters
			// unlocks, and FullSkateboardNum 1 with no skateboard at max locks.
			Assert.True(rule.Item3 == gm.IsLockedCharacter(panda), rule.Item1.ToString());
		}
	}

	[Fact]
	public void ServerClock_ApTimerAndDailyReward()
	{
		GameManager gm = Boot();
		DateTime server = new DateTime(2030, 5, 1, 12, 0, 0, DateTimeKind.Utc);
		gm.InitServerLoginTime(server);
		gm.InitClientLoginTime(DateTime.Now);
		gm.SetAPRestoreTime(server.AddMinutes(10));
		gm.InitDailyReward(true);

		// ServerNowTime follows the server clock from the client's login time, so right after
		// login it lies within 5 seconds of the server time given.
		Assert.InRange((gm.ServerNowTime - server).TotalSeconds, 0, 5);
		Assert.Equal(server.AddMinutes(10), gm.APRestoreTime);
		Assert.True(gm.GotDailyReward);
	}

	[Fact]
	public void RefreshPlayerData_RereadsTheRows()
	{
		GameManager gm = Login();
		Character rabbit = gm.GetCharacter(1);
		rabbit.HumanTextureName = "changed";
		gm.GetTreasure(1).Icon = "changed";

		gm.RefreshPlayerData();

		// RefreshPlayerData rewrites the rows into the objects the player already holds: rabbit
		// keeps its reference and gets its table texture name back.
		Assert.Equal("Rabbit", rabbit.HumanTextureName);
		Assert.Equal("treasure_01", gm.GetTreasure(1).Icon);
	}
}
