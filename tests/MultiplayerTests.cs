/*
 * Tests the multiplayer room flow in one process. Each test gets a fresh instance, and its
 * constructor does the setup. It resets the engine loop and resource cache, puts a PhotonView and
 * MultiplayerManager on the GameManager object, waits for the login level, seeds player data, and
 * wires four room platforms with their widgets. Tests then join through ConnectToPhoton (directly,
 * through Join, or through the password dialog), add other players with Remote, and step frames
 * with EngineLoop before asserting on room properties, NetworkPlayers and the room UI. The race
 * HUD tests build a level and a Hud through ShowHud, which sets private fields by reflection with
 * Wire.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;

// Multiplayer room over the Photon stand-in: joining, the room platforms, NPCs, start, goal, chat, leaving; race HUD and popups.
public class MultiplayerTests
{
	/// <summary>
	/// Set once per test instance in the constructor and shared by every helper below.
	/// </summary>
	readonly GameManager gm;
	readonly MultiplayerManager mm;
	readonly MultiplayerRoomUI room;

	public MultiplayerTests()
	{
		EngineLoop.Reset();
		ResourceCenter.ClearAll(); // no art of an earlier test, weakly cached, comes back
		gm = GameManager.Instance;
		// The scene's part: the manager sits on the GameManager object with a PhotonView; the room UI's widgets are wired, its platforms under it.
		gm.gameObject.AddComponent<PhotonView>();
		mm = gm.gameObject.AddComponent<MultiplayerManager>();
		// Blocks until the login level is loaded; a false result from RunUntil fails the
		// constructor, so no test runs on a half-booted game.
		Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == "LoginScreen"));
		// Later asserts come from this data: QuickId Q1 becomes the player's NM name, Guid shows
		// in PlayerGUID[0], and character and skateboard 1 give icon_chara1, icon_status_chara1
		// and skill_01.
		gm.UpdatePlayerData(new Dictionary<string, object>
		{
			{ "Guid", "guid-me" }, { "AccessToken", "token" }, { "QuickId", "Q1" }, { "Level", 1L },
			{ "Characters", new List<object> { new Dictionary<string, object> { { "Id", 1L }, { "Level", 1L } } } },
			{ "SkateBoards", new List<object> { new Dictionary<string, object> { { "Id", 1L }, { "Level", 1L } } } },
		});
		room = UIManager.Instance.MultiplayerRoomUI.GetComponent<MultiplayerRoomUI>();
		// Four platforms, each with a root that avatars get parented under; tests index the widget
		// arrays by spot.
		for (int i = 0; i < 4; i++)
		{
			GameObject platform = new GameObject("Platform" + i);
			platform.transform.parent = room.transform;
			room.PlayerRoots[i] = new GameObject("Root" + i);
			room.PlayerRoots[i].transform.parent = platform.transform;
			// Only the first platform starts active, so tests can check that a second player
			// switches platform 1 on and that leaving switches it off again.
			platform.SetActive(i == 0);
			room.PlayerNames[i] = Widget<UILabel>("Name" + i);
			room.PlayerIcons[i] = Widget<FBIconDisplayer>("Icon" + i);
			room.TempCharacterSprites[i] = Widget<UI2DSprite>("Chara" + i);
			room.ColorPlatformBases[i] = Widget<UI2DSprite>("Base" + i);
			room.ColorLamps[i] = Widget<UI2DSprite>("Lamp" + i);
		}
		room.StartButton = new GameObject("Start");
		// Starts hidden; the room is expected to show it only to the master client.
		room.StartButton.SetActive(false);
		room.lastChatText = Widget<UITextList>("LastChat");
		// The text list writes into this label, which the chat test reads back.
		room.lastChatText.textLabel = Widget<UILabel>("LastChatLabel");
		room.lastChatExpressionText = Widget<UITextList>("LastExpression");
		room.lastChatPlayerIcon = Widget<UISprite>("LastChatIcon");
		// Gives the components added above one frame before any test acts.
		EngineLoop.Frame();
	}

	/// <summary>
	/// Each widget sits on its own new root object; only platforms and roots are parented under the
	/// room.
	/// </summary>
	static T Widget<T>(string name) where T : Component
	{
		return new GameObject(name).AddComponent<T>();
	}

	/// <summary>
	/// Sets an instance field by name whatever its access, for private fields a prefab would fill.
	/// GetField returns null for an unknown name, so a misspelt field throws NullReferenceException
	/// here.
	/// </summary>
	static void Wire(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}

	/// <summary>
	/// Builds a remote player's custom properties. The room shows NM as the name and ID as the
	/// GUID, so "Ann" appears as guid-Ann. CL is the colour index, and CI "2" gives a remote the
	/// icon_chara2 icon in the HUD.
	/// </summary>
	static Hashtable Props(int color, string name)
	{
		return new Hashtable { { "CI", "2" }, { "PI", "1" }, { "NM", name }, { "CL", color }, { "FB", string.Empty }, { "ID", "guid-" + name } };
	}

	/// <summary>
	/// An empty password quick-joins: it takes a free room or creates a visible one. Six digits
	/// join the hidden room "ROOM" plus the digits. Tests touch both the room and mm.MyPlayer right
	/// away, so it waits for both.
	/// </summary>
	void Join(string password)
	{
		mm.ConnectToPhoton(password);
		Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.room != null && mm.MyPlayer != null));
	}

	// A remote player in the room, with its avatar instantiated here as its Instantiate event would do.
	static PhotonPlayer Remote(string roomName, int color, string name, bool avatar = true)
	{
		// The RoomOptions apply when this remote is the one that creates the room (up to four
		// players). The call returns null once the room is full.
		PhotonPlayer p = PhotonNetwork.AddRemotePlayer(roomName, Props(color, name), new RoomOptions { maxPlayers = 4 });
		// With avatar false, the player is in the room without a PlayerControl; tests use this
		// when the remote must exist before this client joins and instantiate its avatar later.
		if (avatar) PhotonNetwork.InstantiateFor(p, PlayerControlGenerater.PlayerPrefabName, Vector3.zero, Quaternion.identity, null);
		EngineLoop.Frame();
		return p;
	}

	[Fact]
	public void PasswordJoin_SixDigitsJoinHiddenRoomAndSpawnOwnAvatarOnFirstPlatform()
	{
		GameObject dialog = new GameObject("Password");
		dialog.SetActive(false);
		MultiplayerPasswordUI pwd = dialog.AddComponent<MultiplayerPasswordUI>();
		UILabel label = Widget<UILabel>("PasswordLabel");
		UIInput input = Widget<UIInput>("PasswordInput");
		input.label = label;
		Wire(pwd, "passwordLabel", label);
		Wire(pwd, "passwordInputField", input);
		dialog.SetActive(true);
		// Activating the dialog selects its input field.
		Assert.True(input.isSelected);

		// Five digits are rejected: no connection is even started.
		input.value = "12345";
		pwd.SetPassword();
		Assert.Equal(ConnectionState.Disconnected, PhotonNetwork.connectionState);

		// Six digits close the dialog and connect.
		input.value = "123456";
		pwd.SetPassword();
		Assert.False(dialog.activeSelf);
		Assert.True(EngineLoop.RunUntil(() => mm.MyPlayer != null));

		// The password becomes the room name; the room is hidden and holds four players.
		Assert.Equal("ROOM123456", PhotonNetwork.room.name);
		Assert.False(PhotonNetwork.room.visible);
		Assert.Equal(4, PhotonNetwork.room.maxPlayers);
		Assert.True(UIManager.Instance.IsShowing(UIType.MultiplayerRoom));
		Assert.False(SharedMsgUI.Instance.IsLoading);
		// The first player in a room takes colour 1.
		Assert.Equal(1, System.Convert.ToInt32(PhotonNetwork.player.customProperties["CL"]));
		Assert.Equal("Q1", PhotonNetwork.player.customProperties["NM"]);
		// This client's own avatar always goes on the first platform, whichever colour it has.
		Assert.Same(room.PlayerRoots[0].transform, mm.MyPlayer.transform.parent);
		Assert.Equal(PhotonNetwork.player.ID, mm.MyPlayer.ID);
		Assert.Equal("Q1", room.PlayerNames[0].text);
		Assert.Equal("guid-me", room.PlayerGUID[0]);
		Assert.True(room.StartButton.activeSelf);
	}

	[Fact]
	public void PasswordJoin_FullRoom_FailsWithMessageAndDisconnects()
	{
		// Four remotes without avatars fill the four-player room, so the join below has no space.
		for (int i = 1; i <= 4; i++) Remote("ROOM654321", i, "P" + i, false);

		mm.ConnectToPhoton("654321");
		Assert.True(EngineLoop.RunUntil(() => SharedMsgUI.Instance.IsShowing));

		// The failure is reported and the client then disconnects, with no avatar spawned.
		Assert.StartsWith("Join Room Failed!", SharedMsgUI.Instance.Message);
		Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.connectionState == ConnectionState.Disconnected));
		Assert.Null(mm.MyPlayer);
	}

	[Fact]
	public void QuickJoin_NoFreeRoom_CreatesAVisibleRoom()
	{
		// No room exists, so quick join creates one, visible so that others can find it, and this
		// client is its master.
		Join(string.Empty);

		Assert.True(PhotonNetwork.room.visible);
		Assert.True(PhotonNetwork.isMasterClient);
	}

	[Fact]
	public void QuickJoin_TakesAFreeRoomAndTheNextFreeColour_OthersShownOnNextPlatform()
	{
		// Ann holds colour 1 in an existing room, so quick join lands there and takes the next
		// free colour, 2.
		PhotonPlayer remote = Remote("open room", 1, "Ann", false);

		Join(string.Empty);
		Assert.Equal("open room", PhotonNetwork.room.name);
		Assert.Equal(2, mm.MyPlayer.ColorIdx);
		// Ann created the room, so she is master and the button stays hidden here.
		Assert.False(room.StartButton.activeSelf);

		// Ann's avatar arrives after the join and goes to the second platform, which is switched
		// on.
		PhotonNetwork.InstantiateFor(remote, PlayerControlGenerater.PlayerPrefabName, Vector3.zero, Quaternion.identity, null);
		PlayerControl ann = MultiplayerManager.NetworkPlayers.Single(p => p.ID == remote.ID);
		Assert.Same(room.PlayerRoots[1].transform, ann.transform.parent);
		Assert.True(room.PlayerRoots[1].transform.parent.gameObject.activeSelf);
		Assert.Equal("Ann", room.PlayerNames[1].text);
		Assert.Equal("guid-Ann", room.PlayerGUID[1]);
		Assert.Equal(1, ann.ColorIdx);
		// Platform 0 is this client (colour 2) and platform 1 is Ann (colour 1). Colour 1 maps to
		// the _R sprites and colour 2 to the _Y sprites.
		Assert.Equal(new[] { "small_base_Y", "lamp_Y", "small_base_R", "lamp_R" },
			new[] { room.ColorPlatformBases[0].sprite2D.name, room.ColorLamps[0].sprite2D.name, room.ColorPlatformBases[1].sprite2D.name, room.ColorLamps[1].sprite2D.name });
	}

	[Fact]
	public void PlayerLeaves_SpotClearedAvatarRemoved_NextPlayerShownAgain()
	{
		Join("111111");
		PhotonPlayer ann = Remote(PhotonNetwork.room.name, 2, "Ann");
		PlayerControl annAvatar = MultiplayerManager.NetworkPlayers.Single(p => p.ID == ann.ID);

		// One frame lets the room react to the departure.
		PhotonNetwork.RemoveRemotePlayer(ann);
		EngineLoop.Frame();

		// A destroyed Unity object only compares equal to null through Unity's == operator, so
		// Assert.Null would not see it as gone.
		Assert.True(annAvatar == null);
		Assert.Single(MultiplayerManager.NetworkPlayers);
		// Ann's spot is cleared and her icon hidden.
		Assert.Equal(string.Empty, room.PlayerNames[1].text);
		Assert.Equal(string.Empty, room.PlayerGUID[1]);
		Assert.False(room.PlayerIcons[1].gameObject.activeSelf);

		// Bob takes the freed spot 1 and its icon is shown again.
		Remote(PhotonNetwork.room.name, 2, "Bob");
		Assert.Equal("Bob", room.PlayerNames[1].text);
		Assert.True(room.PlayerIcons[1].gameObject.activeSelf);
	}

	[Fact]
	public void MasterStart_WithAI_FillsTheRoomWithNPCsAndEntersTheRace()
	{
		Join("222222");
		// The art's part: the colour arrow prefab holds a sprite.
		new GameObject("arrow").AddComponent<SpriteRenderer>().transform.parent = ((GameObject)ResourceCenter.Load("Prefabs/SpeedRunning2_new/role_remind")).transform;

		// A master alone in the room is asked first (string 7834); Confirm starts the race with
		// AI.
		mm.OnStartGameButtonClicked();
		Assert.Equal(DataTableManager.GetString(7834), SharedMsgUI.Instance.Message);
		SharedMsgUI.Instance.Confirm();

		List<PlayerControl> npcs = MultiplayerManager.NetworkPlayers.Where(p => p.IsNPC).ToList();
		// Weighted draw over the AI rows (row 2 capped at one NPC; a draw on a used-up row leaves the slot empty).
		Assert.InRange(npcs.Count, 1, 3);
		// NPC ids are consecutive from 10001 in the order the NPCs were added.
		Assert.Equal(Enumerable.Range(10001, npcs.Count), npcs.Select(p => p.ID));
		Assert.True(npcs.Count(p => p.AISettingID == 2) <= 1);
		// NPCs and this client all hold different colours.
		Assert.Equal(npcs.Count + 1, MultiplayerManager.NetworkPlayers.Select(p => p.ColorIdx).Distinct().Count());
		// Starting closes the room and hides it, so no one can join during the race.
		Assert.False(PhotonNetwork.room.open);
		Assert.False(PhotonNetwork.room.visible);
		// ST is a start time still ahead of the network clock, BG is 1, and SO is a non-empty int
		// array.
		Assert.True((double)PhotonNetwork.room.customProperties["ST"] > PhotonNetwork.time);
		Assert.Equal(1, PhotonNetwork.room.customProperties["BG"]);
		Assert.NotEmpty((int[])PhotonNetwork.room.customProperties["SO"]);

		// The manager then loads the race level; after one more frame the room UI is gone and the
		// Photon message queue runs again.
		Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == gm.StartLevelName));
		EngineLoop.Frame();
		Assert.False(UIManager.Instance.IsShowing(UIType.MultiplayerRoom));
		Assert.True(PhotonNetwork.isMessageQueueRunning);
		// The role_remind arrow is instantiated under this client's avatar, and its sprite is set
		// to arrowhead4.
		Assert.Equal("arrowhead4", mm.MyPlayer.transform.FindChild("role_remind(Clone)").GetComponentInChildren<SpriteRenderer>().sprite.name);
	}

	[Fact]
	public void StartButton_OnlyTheMasterStarts()
	{
		// Ann created the room, so she is master and this client is not.
		Remote("master's room", 1, "Ann", false);
		Join(string.Empty);

		// A non-master click does nothing: there is no prompt and the room stays open.
		mm.OnStartGameButtonClicked();

		Assert.False(SharedMsgUI.Instance.IsShowing);
		Assert.True(PhotonNetwork.room.open);
	}

	[Fact]
	public void StartButton_WithoutAI_NeedsASecondPlayer_FullRoomStartsWithoutAsking()
	{
		Join("333333");
		mm.OnStartGameButtonClicked();
		// Cancel on the start-alone prompt adds no NPCs and leaves the room open.
		SharedMsgUI.Instance.Cancel();
		Assert.True(PhotonNetwork.room.open);

		// Three remotes fill the room to four.
		for (int i = 2; i <= 4; i++) Remote(PhotonNetwork.room.name, i, "P" + i);
		// Dismisses the message left open from the first click.
		SharedMsgUI.Instance.Closed();
		// A full room starts at once without asking, and closes; a fifth player is then refused
		// with null.
		mm.OnStartGameButtonClicked();

		Assert.False(SharedMsgUI.Instance.IsShowing);
		Assert.False(PhotonNetwork.room.open);
		Assert.Null(PhotonNetwork.AddRemotePlayer(PhotonNetwork.room.name, Props(1, "Late")));
	}

	[Fact]
	public void MasterLeaves_TheNextPlayerGetsTheStartButton()
	{
		PhotonPlayer ann = Remote("ann's room", 1, "Ann", false);
		Join(string.Empty);
		PhotonNetwork.InstantiateFor(ann, PlayerControlGenerater.PlayerPrefabName, Vector3.zero, Quaternion.identity, null);
		Assert.False(room.StartButton.activeSelf);

		// When the master leaves, mastership passes to this client, and the start button appears
		// without a rejoin.
		PhotonNetwork.RemoveRemotePlayer(ann);
		EngineLoop.Frame();

		Assert.True(PhotonNetwork.isMasterClient);
		Assert.True(room.StartButton.activeSelf);
	}

	[Fact]
	public void Chat_SubmittedLineReachesChatWindowAndRoomInPlayerColour()
	{
		ChatWindowUI chat = UIManager.Instance.ChatWindowUI.GetComponent<ChatWindowUI>();
		UITextList lines = Widget<UITextList>("ChatLines");
		lines.textLabel = Widget<UILabel>("ChatLabel");
		UIInput input = Widget<UIInput>("ChatInput");
		UILabel[] names = { Widget<UILabel>("N1"), Widget<UILabel>("N2"), Widget<UILabel>("N3"), Widget<UILabel>("N4") };
		// The chat window's private widget fields are set as its prefab would set them.
		Wire(chat, "chatTextList", lines);
		Wire(chat, "chatInput", input);
		Wire(chat, "playerNameLabels", names);
		// The chat window's OnSubmit is registered on the input's submit event, so Submit below
		// runs it.
		EventDelegate.Add(input.onSubmit, chat.OnSubmit, false);
		Join("444444");
		// Names are wrapped in an NGUI colour tag for the player's colour; colour 1 is ff0000.
		Assert.Equal("[ff0000]Q1[-]", names[0].text);

		input.value = "hi all";
		input.Submit();

		// The line is written as "name:text" in the sender's colour, in both the chat window and
		// the room's last-chat label.
		Assert.Equal("[ff0000]Q1:hi all[-]", lines.textLabel.text);
		Assert.Equal("[ff0000]Q1:hi all[-]", room.lastChatText.textLabel.text);
		// The last-chat icon shows the sender's character (character 1), and the input is emptied
		// after sending.
		Assert.Equal("icon_status_chara1", room.lastChatPlayerIcon.spriteName);
		Assert.True(room.lastChatPlayerIcon.gameObject.activeSelf);
		Assert.Equal(string.Empty, input.value);
	}

	[Fact]
	public void BackButton_LeavesAndDisconnects_RoomScreenReset()
	{
		Join("555555");
		PlayerControl me = mm.MyPlayer;
		Remote(PhotonNetwork.room.name, 2, "Ann");

		// Leaving disconnects the client; one extra frame lets the room screen react.
		mm.OnBackButtonClicked();
		Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.connectionState == ConnectionState.Disconnected));
		EngineLoop.Frame();

		// Every avatar is destroyed, the room UI is hidden, spots are cleared, platform 1 is off,
		// and the start button is hidden.
		Assert.Empty(MultiplayerManager.NetworkPlayers);
		Assert.True(me == null);
		Assert.False(UIManager.Instance.IsShowing(UIType.MultiplayerRoom));
		Assert.Equal(string.Empty, room.PlayerNames[0].text);
		Assert.False(room.PlayerRoots[1].transform.parent.gameObject.activeSelf);
		Assert.False(room.StartButton.activeSelf);
		// This client's custom properties are emptied too.
		Assert.Empty(PhotonNetwork.player.customProperties);
	}

	[Fact]
	public void RoomUI_ShowUserInfo_OwnSpotShowsOwnProfile()
	{
		Join("666666");
		// Sets a rank in the profile data before the own spot is opened.
		gm.MyRankAndScore["rank"] = 7L;

		// Spot 1 is this client's own spot, and it opens the UserInfo panel.
		room.ShowUserInfo_1();

		Assert.True(UIManager.Instance.IsShowing(UIType.UserInfoUI));
	}

	[Fact]
	public void ReachedGoal_RanksEachPlayerOnceAndScoresTheLocalOne()
	{
		Join("777777");
		// Sets a level control that has not started, with this client's avatar as its main player.
		LevelControl lc = Level();

		// Trace: the 10001 call is ranked first, the first local call takes rank 2, and the
		// repeated local call changes nothing, so player-rank stays 2.
		mm.ReachedGoal(10001);
		mm.ReachedGoal();
		mm.ReachedGoal();
		EngineLoop.Frame();

		Assert.Equal(2, PlayerPrefs.GetInt("player-rank"));
		Assert.True(mm.MyPlayer.HasReachedGoal);
	}

	[Fact]
	public void RemoteRunner_CopyFollowsThePositionItsOwnerSent()
	{
		Join("161616");
		PhotonPlayer ann = Remote(PhotonNetwork.room.name, 2, "Ann");
		PlayerControl copy = MultiplayerManager.NetworkPlayers.Single(p => p.ID == ann.ID);
		// The copy must be running before it follows the stream.
		copy.StartRunning();

		// Ann's stream sends the position (10, GROUND_Y) and the float 5f.
		PhotonNetwork.SerializeFor(ann, copy.photonView, new object[] { new Vector2(10f, PlayerControl.GROUND_Y), 5f });
		EngineLoop.Run(60);

		// After 60 frames the copy is near x 10 and on ground level to one decimal place.
		Assert.InRange(copy.transform.position.x, 9.9f, 11f);
		Assert.Equal(PlayerControl.GROUND_Y, copy.transform.position.y, 1);
	}

	[Fact]
	public void NumberPopup_TweensToTheValueThenHidesAndReturnsToItsPool()
	{
		GameObject popup = new GameObject("Popup");
		GameObject number = new GameObject("Number");
		number.transform.parent = popup.transform;
		UILabel label = number.AddComponent<UILabel>();
		number.AddComponent<NumberUI>();
		// The tween stays disabled until Show plays it through UIPlayTween, which includes child
		// tweens.
		TweenNumberUI tween = number.AddComponent<TweenNumberUI>();
		tween.duration = 0.5f;
		tween.enabled = false;
		popup.AddComponent<UIPlayTween>().includeChildren = true;
		NumberDisplayEffect effect = popup.AddComponent<NumberDisplayEffect>();
		popup.SetActive(false);
		var returned = new List<NumberDisplayEffect>();
		// The callback receives the effect when its popup deactivates, as a pool would take it
		// back.
		effect.RegisterOnDisableEvent(returned.Add);

		// Show places the popup at the position, counts the label up to 250, then hides the popup.
		effect.Show(250, new Vector3(3f, 4f, 0f));
		Assert.True(popup.activeSelf);
		Assert.True(EngineLoop.RunUntil(() => !popup.activeSelf, 100));

		Assert.Equal("250", label.text);
		Assert.Equal(new Vector3(3f, 4f, 0f), popup.transform.position);
		// The disable callback ran exactly once, with this effect.
		Assert.Equal(new[] { effect }, returned);

		// A second Show without a position reuses the same popup and label.
		effect.Show(7);
		EngineLoop.Frame();
		Assert.True(popup.activeSelf);
		Assert.True(EngineLoop.RunUntil(() => !popup.activeSelf, 100));
		Assert.Equal("7", label.text);
	}

	[Fact]
	public void NumberPopup_WithoutTween_ShowsTheNumberAndHidesAfterASecond()
	{
		GameObject popup = new GameObject("Popup");
		UILabel label = popup.AddComponent<UILabel>();
		popup.AddComponent<NumberUI>();
		NumberDisplayEffect effect = popup.AddComponent<NumberDisplayEffect>();

		// With no tween, Show writes the label at once.
		effect.Show(42);
		Assert.Equal("42", label.text);
		// The popup is still visible after 45 frames and is hidden within the next 10.
		EngineLoop.Run(45);
		Assert.True(popup.activeSelf);
		Assert.True(EngineLoop.RunUntil(() => !popup.activeSelf, 10));
	}

	[Fact]
	public void PetCard_ShowsNameRewardSkillsAndBestPartner()
	{
		GameObject card = new GameObject("PetCard");
		PetInfoFromWikiUI pet = card.AddComponent<PetInfoFromWikiUI>();
		pet.PetNameLabel = Widget<UILabel>("Name");
		pet.RareSprite = Widget<UISprite>("Rare");
		pet.Pet2DSprite = Widget<UI2DSprite>("Pet");
		pet.Skateboard2DSprite = Widget<UI2DSprite>("Board");
		pet.MaxLvItemInfoLabel = Widget<UILabel>("MaxInfo");
		pet.MaxLvItemNameLabel = Widget<UILabel>("MaxName");
		pet.MaxLvItemSprite = Widget<UISprite>("MaxIcon");
		pet.GotMaxLvItemGameObject = new GameObject("Got");
		pet.InfoLabel = Widget<UILabel>("Info");
		pet.SkillInfoLabels = new[] { Widget<UILabel>("S1"), Widget<UILabel>("S2"), Widget<UILabel>("S3") };
		pet.SkillIcons = new[] { Widget<UISprite>("I1"), Widget<UISprite>("I2"), Widget<UISprite>("I3") };
		// A MultiStateSprite whose two states the card picks between; skateboard 1 picks
		// border_rare.
		pet.ToggleIcon = Hud.States("Border", "border_common", "border_rare");

		// Skateboard 1 at level 1 sets the name, the max-level item (info formatted with 20), its
		// icon, three skill icons and the info text; the got-item marker is hidden.
		pet.SetSkateBoardData(new Skateboard(1, 1));

		Assert.Equal(DataTableManager.GetString(2001), pet.PetNameLabel.text);
		Assert.Equal(string.Format(DataTableManager.GetString(5241), 20), pet.MaxLvItemInfoLabel.text);
		Assert.Equal(DataTableManager.GetString(3002), pet.MaxLvItemNameLabel.text);
		Assert.Equal("treasure_02", pet.MaxLvItemSprite.spriteName);
		Assert.Equal("border_rare", pet.ToggleIcon.GetComponent<UISprite>().spriteName);
		Assert.False(pet.GotMaxLvItemGameObject.activeSelf);
		Assert.Equal(new[] { "skill_01", "skill_02", "skill_03" }, pet.SkillIcons.Select(i => i.spriteName));
		Assert.EndsWith(DataTableManager.GetString(5059) + DataTableManager.GetString(1001), pet.InfoLabel.text);

		// Null data hides the whole card.
		pet.SetSkateBoardData(null);
		Assert.False(card.activeSelf);
	}
	// The race HUD, wired as its prefab would be, over a level (not started) whose main player is this client's avatar.
	class Hud
	{
		/// <summary>
		/// Set by ShowHud once the component is added.
		/// </summary>
		public MultiPlayerLevelUIControl ui;
		/// <summary>
		/// Each display gets its own atlas listing icon_chara1 and icon_chara2, so the HUD can set
		/// icons by those names.
		/// </summary>
		public MultiPlayerLevelUIControl.RankDisplay self = Display("Self"), other1 = Display("Other1"), other2 = Display("Other2");
		public GameObject pause = new GameObject("Pause"), controls = new GameObject("Controls");
		public UIButton skillBtn = Widget<UIButton>("Skill"), boxBtn = Widget<UIButton>("Box");
		public UISprite boxIcon = Widget<UISprite>("BoxIcon"), treasure = Widget<UISprite>("Treasure");
		/// <summary>
		/// Indexed by race position: rank_1 to rank_4.
		/// </summary>
		public MultiStateSprite rank = States("Rank", "rank_1", "rank_2", "rank_3", "rank_4");
		public MultiPlayerLevelUIControl.PetSkillIconButton[] pets = { new MultiPlayerLevelUIControl.PetSkillIconButton { Button = Widget<UIButton>("Pet"), FillIcon = Widget<UISprite>("PetIcon") } };
		/// <summary>
		/// Hit-notify windows, two per side, picked by side and index.
		/// </summary>
		public GameObject[] right = { new GameObject("R0"), new GameObject("R1") }, left = { new GameObject("L0"), new GameObject("L1") };

		/// <summary>
		/// Puts a MultiStateSprite on a new UISprite and fills its private stateSprites list with
		/// the given names in order.
		/// </summary>
		public static MultiStateSprite States(string name, params string[] sprites)
		{
			MultiStateSprite states = Widget<UISprite>(name).gameObject.AddComponent<MultiStateSprite>();
			Wire(states, "stateSprites", sprites);
			return states;
		}

		static MultiPlayerLevelUIControl.RankDisplay Display(string name)
		{
			UISprite icon = Widget<UISprite>(name);
			icon.atlas = Widget<UIAtlas>("Atlas");
			icon.atlas.spriteList = new List<UISpriteData> { new UISpriteData { name = "icon_chara1" }, new UISpriteData { name = "icon_chara2" } };
			return new MultiPlayerLevelUIControl.RankDisplay { RootGO = icon.gameObject, PlayerIcon = icon };
		}
	}

	// The level's part: a background is loaded and the level control (not started) plays this client's avatar.
	LevelControl Level()
	{
		// The background manager needs a prefab for the level to load.
		UnitySingleton<BackgroundManager>.Instance.BackgroundPrefab = Widget<ParallaxScrollingControl>("Background");
		GameObject level = new GameObject("LevelControl");
		// Inactive so the LevelControl never starts; tests only need its references.
		level.SetActive(false);
		LevelControl lc = level.AddComponent<LevelControl>();
		lc.MainPlayerControl = mm.MyPlayer;
		gm.MainLevelControl = lc;
		return lc;
	}

	Hud ShowHud(out LevelControl lc)
	{
		lc = Level();
		// No treasures, so the HUD leaves the treasure icon disabled.
		PlayerAttribute attribute = new PlayerAttribute(gm.CurrentCharacter, gm.CurrentSkateboard, new Treasure[0]);
		mm.MyPlayer.Attribute = attribute;
		// The attribute is set both on the avatar and in the level's private mainAttribute, and
		// the HUD reads them from there.
		Wire(lc, "mainAttribute", attribute);

		Hud h = new Hud();
		GameObject go = new GameObject("MultiPlayerLevelUI");
		// The HUD object stays inactive while its fields are wired, so its setup on activation
		// sees all of them.
		go.SetActive(false);
		h.ui = go.AddComponent<MultiPlayerLevelUIControl>();
		Wire(h.ui, "selfRankDisplay", h.self);
		Wire(h.ui, "playerRankDisplay", new[] { h.other1, h.other2 });
		Wire(h.ui, "rankDisplayIcon", h.rank);
		Wire(h.ui, "pauseUI", h.pause);
		Wire(h.ui, "equipTreasure", new[] { h.treasure });
		Wire(h.ui, "ControlDevices", h.controls);
		Wire(h.ui, "RandomBoxButton", h.boxBtn);
		Wire(h.ui, "RandomBoxButtonIcon", h.boxIcon);
		Wire(h.ui, "useSkillBtn", h.skillBtn);
		Wire(h.ui, "PetSkillButtons", h.pets);
		Wire(h.ui, "HitNotifyWindowsRight", h.right);
		Wire(h.ui, "HitNotifyWindowsLeft", h.left);
		go.SetActive(true);
		return h;
	}

	[Fact]
	public void RaceHud_OnShow_SetsUpPlayersControlsAndSkills_ThenTracksProgressAndRank()
	{
		Join("888888");
		int annId = Remote(PhotonNetwork.room.name, 2, "Ann").ID;
		PlayerControl ann = MultiplayerManager.NetworkPlayers.Single(p => p.ID == annId);
		// With left-right control on, the control cluster is mirrored (x scale -1).
		GameSettingsManager.LeftRightControlOn = true;
		LevelControl lc;

		Hud h = ShowHud(out lc);

		Assert.False(h.pause.activeSelf);
		Assert.False(h.right[0].activeSelf);
		Assert.False(h.treasure.enabled);
		Assert.Equal(new Vector3(-1f, 1f, 1f), h.controls.transform.localScale);
		// This client plays character 1; Ann's props carry CI "2", so her icon is icon_chara2;
		// with only two players the second other-display is hidden.
		Assert.Equal("icon_chara1", h.self.PlayerIcon.spriteName);
		Assert.Equal("icon_chara2", h.other1.PlayerIcon.spriteName);
		Assert.False(h.other2.RootGO.activeSelf);
		Assert.Equal("skill_01", h.pets[0].FillIcon.spriteName);
		// No orbs are gained yet, so the pet skill fill is empty.
		Assert.Equal(0f, h.pets[0].FillIcon.fillAmount);

		// Trace: Ann at half the level length, with the progress end at (100,0,0), puts her marker
		// at 50. She is ahead of this client, so the rank shows rank_2.
		ann.transform.position = new Vector3(UnitySingleton<LevelManager>.Instance.CurrentLevelLength / 2f, 0f, 0f);
		h.ui.RaceProgressEndPosition = new Vector3(100f, 0f, 0f);
		EngineLoop.Frame();

		Assert.Equal(new Vector3(50f, 0f, 0f), h.other1.RootGO.transform.localPosition);
		Assert.Equal("rank_2", h.rank.GetComponent<UISprite>().spriteName);
		// The skill button follows the level's skill readiness.
		Assert.Equal(lc.IsPlayerSkillReady(), h.skillBtn.isEnabled);
	}

	[Fact]
	public void RaceHud_Controls_JumpRandomBoxAndChargedPetSkill()
	{
		Join("999999");
		LevelControl lc;
		Hud h = ShowHud(out lc);

		h.ui.ControlUpPress();
		Assert.True(mm.MyPlayer.IsJump);

		// Filling the first orb count to the pet's charge requirement makes the skill usable;
		// clicking spends every orb.
		mm.MyPlayer.GainOrbCounts[0] = mm.MyPlayer.Attribute.PetSkillChargeRequireOrbs;
		h.pets[0].Button.SendMessage("OnClick");
		Assert.Equal(0, mm.MyPlayer.GainOrbCounts[0]);

		// Static call: shows the box button with the given icon, and clicking it hides the button
		// again.
		MultiPlayerLevelUIControl.SetRandomBoxSkillIcon("box_item");
		Assert.True(h.boxBtn.gameObject.activeSelf);
		Assert.Equal("box_item", h.boxIcon.spriteName);
		h.ui.RandomBoxClick();
		Assert.False(h.boxBtn.gameObject.activeSelf);
	}

	[Fact]
	public void RaceHud_PauseOverlay_LeaveAsksThenLeavesTheRace()
	{
		Join("121212");
		LevelControl lc;
		Hud h = ShowHud(out lc);

		h.ui.PauseButtonClick();
		Assert.True(h.pause.activeSelf);
		h.ui.UnpauseButtonClick();
		Assert.False(h.pause.activeSelf);

		h.ui.PauseButtonClick();
		// Leave asks with string 5237; Confirm closes the pause overlay and stops this client's
		// runner.
		h.ui.LeaveButtonClick();
		Assert.Equal(DataTableManager.GetString(5237), SharedMsgUI.Instance.Message);
		SharedMsgUI.Instance.Confirm();
		Assert.False(h.pause.activeSelf);
		Assert.False(mm.MyPlayer.IsRunning);
	}

	[Fact]
	public void RaceHud_RandomBoxRoulette_ThenTheDrawnItem()
	{
		Join("131313");
		LevelControl lc;
		Hud h = ShowHud(out lc);

		// With a roulette list, the button is disabled while icons cycle through a and b.
		MultiPlayerLevelUIControl.SetRandomBoxSkillIcon("drawn", new List<string> { "a", "b" });
		Assert.False(h.boxBtn.isEnabled);
		EngineLoop.Frame();
		Assert.Contains(h.boxIcon.spriteName, new[] { "a", "b" });

		// When the roulette ends, the button is enabled again and shows the drawn item.
		Assert.True(EngineLoop.RunUntil(() => h.boxBtn.isEnabled, 150));
		Assert.Equal("drawn", h.boxIcon.spriteName);
	}

	[Fact]
	public void RaceHud_HitNotify_ShowsTheWindowForItsDuration()
	{
		Join("141414");
		LevelControl lc;
		Hud h = ShowHud(out lc);

		// Right side, window 1, for 0.1: only that window shows, and it hides itself when the time
		// is up.
		MultiPlayerLevelUIControl.ShowNotifyWindow(true, 1, 0.1f);
		Assert.True(h.right[1].activeSelf);
		Assert.False(h.left[1].activeSelf);
		Assert.True(EngineLoop.RunUntil(() => !h.right[1].activeSelf, 10));
	}
}
