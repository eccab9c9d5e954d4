/*
 * Tests of the race level, driven frame by frame through EngineLoop. Each test builds its own
 * world. Race or StageNpc sets up the scene, and the helpers add the pieces the art or scene would
 * hold, before the game code looks for them. Some of those pieces are components put straight onto
 * prefabs loaded from ResourceCenter. Race follows a fixed order: boot, player data, room UI, join
 * a room, start the game, wait for the LevelControl, add the scene pieces, then one more frame.
 * The assertions then read public state, saved PlayerPrefs, scene names and private fields taken
 * by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Cynelor.Treenet;
using GameServerStandIn;
using UnityEngine;
using Xunit;

// The race level: LevelControl, background, pools, the stage NPC, the UFO flag and the animation helpers.
public class LevelTests
{
	/// <summary>
	/// xUnit makes a new instance for every test, so this reset and cache clear run before each
	/// test.
	/// </summary>
	public LevelTests()
	{
		EngineLoop.Reset();
		ResourceCenter.ClearAll(); // no art of an earlier test, weakly cached, comes back
	}

	/// <summary>
	/// Reads a private instance field by name and casts it. GetType() gives the runtime type, so a
	/// private field declared only on a base class is not found. A misspelt name gives a null
	/// FieldInfo, and GetValue then throws NullReferenceException. A wrong T throws
	/// InvalidCastException.
	/// </summary>
	static T Field<T>(object o, string name)
	{
		return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
	}

	// A scene object by name; loaded art may come with a lower-cased name.
	static GameObject Named(string name)
	{
		// Both sides are lower-cased, so "MissileHit(Clone)" also matches "missilehit(clone)".
		// FindObjectsOfType skips inactive objects. When nothing matches, Array.Find returns null
		// and .gameObject throws, so a missing object fails the test with an exception rather than
		// an assertion.
		return Array.Find(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name.ToLower() == name.ToLower()).gameObject;
	}

	/// <summary>
	/// Makes a GameObject with the given name and a T on it, puts it under parent, and returns the
	/// component. Setting transform.parent keeps the world position, so the widget stays at the
	/// origin.
	/// </summary>
	static T Widget<T>(Component parent, string name) where T : Component
	{
		T w = new GameObject(name).AddComponent<T>();
		w.transform.parent = parent.transform;
		return w;
	}

	// The scene's main camera.
	static Camera MainCamera()
	{
		GameObject go = new GameObject("Main Camera");
		// Camera.main finds cameras by this tag, so every Camera.main in the tests gets this
		// camera.
		go.tag = "MainCamera";
		go.AddComponent<CameraControl>();
		return go.AddComponent<Camera>();
	}

	// The UFO flag prefab as the art holds it: its control with the flag animator.
	static void UFOPrefab()
	{
		// The components go onto the object that Load returns, not onto a copy. A later Load of
		// the same path in the same test therefore sees them.
		GameObject prefab = ResourceCenter.Load("Prefabs/SpeedRunning2_new/UFO_Flag") as GameObject;
		UFOFlagControl ctrl = prefab.AddComponent<UFOFlagControl>();
		// flagAnimator is not public, so it is set through reflection. The animator is also the
		// one that lc.UFO_Flag.GetComponent<Animator>() finds in the tests.
		typeof(UFOFlagControl).GetField("flagAnimator", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ctrl, prefab.AddComponent<Animator>());
	}

	// The room UI prefab's platforms, which carry the avatars into the race, and the colour arrow's art.
	static void RoomPrefab()
	{
		// Fills slots 0-3 of each of the room's arrays, so each array must hold at least four
		// entries or the loop throws.
		MultiplayerRoomUI room = UIManager.Instance.MultiplayerRoomUI.GetComponent<MultiplayerRoomUI>();
		for (int i = 0; i < 4; i++)
		{
			GameObject platform = new GameObject("Platform" + i);
			// Each Root hangs under its own Platform, which hangs under the room. The name, icon,
			// sprite, base and lamp widgets go straight under the room instead.
			platform.transform.parent = room.transform;
			room.PlayerRoots[i] = new GameObject("Root" + i);
			room.PlayerRoots[i].transform.parent = platform.transform;
			room.PlayerNames[i] = Widget<UILabel>(room, "Name");
			room.PlayerIcons[i] = Widget<FBIconDisplayer>(room, "Icon");
			room.TempCharacterSprites[i] = Widget<UI2DSprite>(room, "Chara");
			room.ColorPlatformBases[i] = Widget<UI2DSprite>(room, "Base");
			room.ColorLamps[i] = Widget<UI2DSprite>(room, "Lamp");
		}
		// The room keeps the button's GameObject, not the UIButton.
		room.StartButton = Widget<UIButton>(room, "Start").gameObject;
		// Adds an "arrow" child with a SpriteRenderer under the loaded role_remind prefab's root.
		new GameObject("arrow").AddComponent<SpriteRenderer>().transform.parent = ((GameObject)ResourceCenter.Load("Prefabs/SpeedRunning2_new/role_remind")).transform;
	}

	// The level scene's part (main camera, destroyer) and the art's part (UFO flag, countdown).
	static void LevelScene()
	{
		MainCamera();
		// The Destroyer is a new scene object. The master test reads its x, and it destroys what
		// enters its trigger.
		new GameObject("Destroyer").AddComponent<Destroyer>();
		UFOPrefab();
		(ResourceCenter.Load("Prefabs/SpeedRunning2_new/321GO") as GameObject).AddComponent<Animator>();
	}

	// Boots the game as the start does, joins a room (offline: the race starts at once) and starts the race as the room master does;
	// the scene's part (main camera) and the art's part (UFO flag, countdown) are added when the level scene is in.
	static LevelControl Race(bool offline = true, double startIn = 0)
	{
		// NetworkPlayers is static, so players from an earlier test would still be counted in
		// ranks unless it is cleared here.
		MultiplayerManager.NetworkPlayers.Clear();
		Program.FirstScene();
		GameManager gm = GameManager.Instance;
		EngineLoop.Frame();
		// One player: two characters (ids 1 and 2) and one skateboard (id 1), all at level 1, with
		// the numbers boxed as long.
		gm.UpdatePlayerData(new Dictionary<string, object>
		{
			{ "Guid", "guid-me" }, { "AccessToken", "token" }, { "QuickId", "Q1" }, { "Level", 1L },
			{ "Characters", new List<object> { new Dictionary<string, object> { { "Id", 1L }, { "Level", 1L } }, new Dictionary<string, object> { { "Id", 2L }, { "Level", 1L } } } },
			{ "SkateBoards", new List<object> { new Dictionary<string, object> { { "Id", 1L }, { "Level", 1L } } } },
		});
		MultiplayerManager mm = MultiplayerManager.Instance;
		RoomPrefab();
		EngineLoop.Frame();
		// In PUN's offline mode, JoinRandomRoom makes a local room without a server. That room has
		// no "ST" property, because it is set only on the online path below.
		if (offline)
		{
			PhotonNetwork.offlineMode = true;
			PhotonNetwork.JoinRandomRoom();
		}
		else
		{
			// Online path: connects with an empty string and waits, like the offline path, for
			// MyPlayer to appear.
			mm.ConnectToPhoton(string.Empty);
		}
		// RunUntil returns false when its frame limit runs out, so a join that never happens fails
		// here instead of as a null MyPlayer later.
		Assert.True(EngineLoop.RunUntil(() => mm.MyPlayer != null));
		mm.StartGame();
		// StartGame leads to a level load. The next steps need the new level's LevelControl, so
		// the test waits until GameManager holds it.
		Assert.True(EngineLoop.RunUntil(() => gm.MainLevelControl != null));
		LevelScene();
		// Sets the start time in network seconds. For example, startIn 5 gives PhotonNetwork.time
		// + 5, so the level is still waiting after the next frame, while 0 starts at once.
		if (!offline)
			PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "ST", PhotonNetwork.time + startIn } });
		// One frame lets the level see the camera, flag and countdown that LevelScene just added,
		// before the test reads anything.
		EngineLoop.Frame();
		return gm.MainLevelControl;
	}

	/// <summary>
	/// Makes a remote runner with the given network id, using fixed arguments 1, 1, 2, 1. It is set
	/// to play mode and given one frame. The x is set last, so it is exactly the value that the
	/// rank and destroyer tests count with.
	/// </summary>
	static PlayerControl Npc(int id, float x)
	{
		PlayerControl npc = PlayerControlGenerater.GetNPCOverNetwork(id, 1, 1, 2, 1);
		npc.SetToPlayMode();
		EngineLoop.Frame();
		npc.transform.position = new Vector3(x, 0f, 0f);
		return npc;
	}

	/// <summary>
	/// Returns the collider, not the Projectile. The tests pass it as the trigger argument, and the
	/// intTag on the Projectile is what the receiver reads.
	/// </summary>
	static Collider2D Shot(int intTag, Vector3 at)
	{
		GameObject go = new GameObject("shot");
		go.transform.position = at;
		Collider2D col = go.AddComponent<BoxCollider2D>();
		go.AddComponent<Projectile>().intTag = intTag;
		return col;
	}

	// --- LevelControl ---

	[Fact]
	public void NewGuest_LoginRunsTheTutorialRaceToItsEnd_ThenTheStartScreen_AReturningPlayerSkipsIt()
	{
		GameServer server = new GameServer();
		// Port 0 lets the OS choose a free port. That is why the client config reads server.Port
		// after Start.
		server.Start(0);
		TreenetService.Instance.Setup(new ClientConfig { Address = "127.0.0.1", Port = server.Port, BufferSize = 8192 });
		// Stores the server's own file version under "fver" before the login.
		PlayerPrefs.SetInt("fver", server.FileVersion);
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		// Everything written to the console during the login and race is captured for the
		// exception check after the finally block.
		Console.SetOut(log);
		try
		{
			MultiplayerManager.NetworkPlayers.Clear();
			Program.FirstScene();
			RoomPrefab();
			GameManager gm = GameManager.Instance;
			EngineLoop.Frame();
			ServerRequest.Instance.GuestLogin();
			// The login itself leads to a level. The 3000-frame limit covers the login's round
			// trips to the local server.
			Assert.True(EngineLoop.RunUntil(() => gm.MainLevelControl != null, 3000));
			Assert.Equal(gm.TutorialLevelName, Application.loadedLevelName);
			LevelScene();
			EngineLoop.Frame();
			PlayerControl p = gm.MainLevelControl.MainPlayerControl;
			// The scene pieces and one frame were enough for the tutorial runner to be moving
			// already.
			Assert.True(p.IsRunning);

			// Finishing is simulated by sending the goal's trigger message with the runner's
			// collider, not through physics.
			new GameObject("goal").AddComponent<Goal>().SendMessage("OnTriggerEnter2D", p.GetComponent<Collider2D>());
			Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == "StartScreen", 400));
			Assert.Equal(1, PlayerPrefs.GetInt("tutorial_done"));

			// A second login, now with tutorial_done at 1. After 200 frames the game is expected
			// to still be on StartScreen and outside the tutorial.
			ServerRequest.Instance.GuestLogin();
			EngineLoop.Run(200);
			Assert.Equal("StartScreen", Application.loadedLevelName);
			Assert.False(TutorialManager.Instance.IsInTutorial);
		}
		finally
		{
			// The console is restored first, so output from the other cleanup steps is not
			// captured.
			Console.SetOut(console);
			EngineLoop.Reset();
			server.Stop();
			FreshInstall.Restore(); // the logins' game-file update does not outlive this test
		}
		// No exception but the race HUD's, whose widgets its prefab would wire.
		Assert.Empty(Regex.Matches(log.ToString(), @"Exception: [^\n]*\n\s+at (?!MultiPlayerLevelUIControl\.)"));
	}

	[Fact]
	public void Race_SetsUpTheLevelBeforeTheStartTime()
	{
		// Online with a start five seconds away. After Race's last frame the level is set up but
		// not started.
		LevelControl lc = Race(false, 5);
		PlayerControl p = lc.MainPlayerControl;

		// gameStarted is private, so it is read by reflection.
		Assert.False(Field<bool>(lc, "gameStarted"));
		Assert.Same(p.transform, lc.LevelCamera.Target);
		Assert.Equal(p.MaxHP, p.HP);
		// World position while the flag has no parent. The streaming test expects the same
		// (3,0,10) as a local position under a goal.
		Assert.Equal(new Vector3(3f, 0f, 10f), lc.UFO_Flag.transform.position);
		Assert.False(lc.UFO_Flag.GetComponent<Animator>().enabled);
		Assert.False(Field<GameObject>(lc, "CountDownTimeGo").activeSelf);
		Assert.Equal(LayerConst.FLOOR_LAYER, Field<GameObject>(lc, "InfinityFloor").layer);
		Assert.True(UIManager.Instance.IsShowing(UIType.MultiPlayerLevelUI));
		Assert.False(p.IsRunning);
	}

	[Fact]
	public void Race_CountsDownThenStartsEveryoneAtTheStartTime()
	{
		// Half a second before the start, the countdown already plays "Action" while the skill
		// meter stays hidden.
		LevelControl lc = Race(false, 0.5);
		SkillMeterEffect meter = lc.MainPlayerControl.MainSkillMeter;
		Assert.False(meter.gameObject.activeSelf);
		GameObject countDown = Field<GameObject>(lc, "CountDownTimeGo");
		Assert.True(countDown.activeSelf);
		Assert.True(countDown.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Action"));

		// The start flips three things together: running, the flag's animator and the meter.
		Assert.True(EngineLoop.RunUntil(() => lc.MainPlayerControl.IsRunning));
		Assert.True(lc.UFO_Flag.GetComponent<Animator>().enabled);
		Assert.True(meter.gameObject.activeSelf);
		lc.GainObject(lc.MainPlayerControl, LevelControl.CollectionTypes.Coin);
		EngineLoop.Frame();
		// One coin fills the meter by 1 / CoinChargeRequirement. For example, a requirement of 4
		// gives a fill of 0.25 on the x scale.
		Assert.Equal(1f / lc.MainPlayerControl.Attribute.CurrentCharacter.CoinChargeRequirement, meter.Fill.localScale.x);
	}

	[Fact]
	public void AnyKeyJustBeforeTheStart_CastsTheStartBoostOnce()
	{
		// Space is pressed while the 0.3-second countdown runs. The speed is read before the
		// press, and the extra frame after the start lets the boost apply.
		LevelControl lc = Race(false, 0.3);
		float speed = lc.MainPlayerControl.Speed;
		EngineLoop.PressKey(KeyCode.Space);
		Assert.True(EngineLoop.RunUntil(() => lc.MainPlayerControl.IsRunning));
		EngineLoop.Frame();
		Assert.True(lc.MainPlayerControl.Speed > speed);
	}

	[Fact]
	public void LevelUI_PetSkillNeedsAFullChargeAndRandomBoxIsUsedOnce()
	{
		LevelControl lc = Race();
		PlayerControl p = lc.MainPlayerControl;
		// One orb short of the requirement: UsePetSkill must change nothing. After one more orb,
		// progress is exactly 1 and the use empties the count.
		p.GainOrbCounts[1] = p.Attribute.PetSkillChargeRequireOrbs - 1;
		lc.UsePetSkill(1);
		Assert.Equal(p.Attribute.PetSkillChargeRequireOrbs - 1, p.GainOrbCounts[1]);
		p.GainOrbCounts[1]++;
		Assert.Equal(1f, lc.GetPetSkillChargeProgress(1));
		lc.UsePetSkill(1);
		Assert.Equal(0, p.GainOrbCounts[1]);

		// One random box gives a held skill, and using it clears the slot.
		lc.GainRandomBox();
		Assert.NotNull(p.RandomBoxSkill);
		lc.UseRandomBoxSkill();
		Assert.Null(p.RandomBoxSkill);
		lc.PlayerJump(true);
		Assert.True(p.IsJump);
	}

	[Fact]
	public void Damage_ShakesAndFlashes_DeathStopsTheBackgroundAndRevives()
	{
		LevelControl lc = Race();
		// A few frames first, so the camera follows a moving runner before the hit.
		EngineLoop.Run(5);
		PlayerControl p = lc.MainPlayerControl;
		GameObject rock = new GameObject("rock");
		rock.transform.position = p.transform.position;
		rock.AddComponent<BoxCollider2D>();
		rock.AddComponent<ObstacleRoot>();
		// A rock at the runner's spot with an ObstacleRoot counts as an obstacle hit. The red
		// flash is at full alpha at once, and the camera's y moves within one frame.
		p.SendMessage("OnTriggerEnter2D", rock.GetComponent<Collider2D>());
		Assert.Equal(1f, UIManager.Instance.DamageRed.Alpha);
		float y = Camera.main.transform.position.y;
		EngineLoop.Frame();
		Assert.NotEqual(y, Camera.main.transform.position.y);

		Transform layer = new GameObject("layer").transform;
		layer.parent = BackgroundManager.Instance.BackgroundPrefab.transform;
		p.Dead(false);
		float x = layer.localPosition.x;
		EngineLoop.Frame();
		Assert.Equal(x, layer.localPosition.x);
		Assert.True(EngineLoop.RunUntil(() => !p.IsDead && p.IsRunning, 200));
	}

	[Fact]
	public void Pickups_CoinOrbBatteryByTheLocalPlayerOnly()
	{
		LevelControl lc = Race();
		PlayerControl p = lc.MainPlayerControl;
		List<object> coins = new List<object>();
		lc.OberverCoin(c => coins.Add(c));
		Collectable coin = new GameObject("Coin").AddComponent<Collectable>();
		Orb orb = new GameObject("Orb_R").AddComponent<Orb>();
		orb.OrbKind = Orb.OrbType.Fire;
		Energyboost battery = new GameObject("battery").AddComponent<Energyboost>();
		battery.Value = 10f;
		PlayerControl other = Npc(10001, 0f);

		// The other runner's touch adds nothing, so only the local player's touches count.
		coin.SendMessage("OnTriggerEnter2D", other.GetComponent<Collider2D>());
		Assert.Equal(0u, lc.CollectedCoins);
		coin.SendMessage("OnTriggerEnter2D", p.GetComponent<Collider2D>());
		orb.SendMessage("OnTriggerEnter2D", p.GetComponent<Collider2D>());
		// HP is set to 50 before the battery with Value 10, so the expected HP is 60.
		p.HP = 50f;
		battery.SendMessage("OnTriggerEnter2D", p.GetComponent<Collider2D>());

		// The coin value is recomputed from the same two tables. For example, PlayerLvMoney 3 plus
		// AbilityValue01 1.5 gives ceil(4.5) = 5 coins for the one coin.
		LVData lv = (LVData)DataTableManager.GetData(EnumDataTables.LV, GameManager.Instance.Level);
		AbilityData money = (AbilityData)DataTableManager.GetData(EnumDataTables.Ability, SpeedRunning.Config.GameConfig.GetMoneyAbilityID(GameManager.Instance.CoinBonusLevel));
		Assert.Equal((uint)Math.Ceiling((float)(lv.PlayerLvMoney + money.AbilityValue01)), lc.CollectedCoins);
		// The observer got exactly one call, holding the running total.
		Assert.Equal(new object[] { lc.CollectedCoins }, coins);
		Assert.Equal(1, lc.GainCoinCount);
		Assert.False(coin.gameObject.activeSelf);
		// The Fire orb is counted at index 0 of GainOrbCounts.
		Assert.Equal(1, p.GainOrbCounts[0]);
		Assert.Equal(60f, p.HP);
	}

	[Fact]
	public void RandomBox_RollsOnlyTheBoxesSkillsByWeightAndKeepsAHeldOne()
	{
		LevelControl lc = Race();
		PlayerControl p = lc.MainPlayerControl;
		HashSet<ushort> got = new HashSet<ushort>();
		// Each rolled skill is used at once, so the next roll is not kept back by a held skill.
		// After 40 rolls the set must be exactly the two ids: both seen and no other.
		for (int i = 0; i < 40; i++)
		{
			lc.GainRandomBox();
			got.Add(p.RandomBoxSkill.ID);
			lc.UseRandomBoxSkill();
		}
		Assert.Equal(new HashSet<ushort> { 4001, 4003 }, got);

		// While a skill is held, ten more boxes leave it unchanged.
		lc.GainRandomBox();
		ushort held = p.RandomBoxSkill.ID;
		for (int i = 0; i < 10; i++)
			lc.GainRandomBox();
		Assert.Equal(held, p.RandomBoxSkill.ID);
	}

	[Fact]
	public void Rank_FinishedFirstThenByDistance_ProgressIsXOverTrackLength()
	{
		LevelControl lc = Race();
		PlayerControl p = lc.MainPlayerControl;
		// The runner is at 23, between the NPCs at 40 and 10, so it is second by distance.
		p.transform.position = new Vector3(23f, 0f, 0f);
		Npc(10001, 40f);
		Npc(10002, 10f);
		Assert.Equal(2, lc.GetCurrentRank());
		// Once 10002 is marked as finished first, it outranks the runner even though it is behind,
		// and the runner drops to third.
		lc.SetPlayerRank(10002, 1);
		Assert.Equal(3, lc.GetCurrentRank());
		// Progress is x divided by the track length. For example, 23 on a 230-long track gives
		// 0.1.
		Assert.Equal(p.transform.position.x / LevelManager.Instance.CurrentLevelLength, lc.GetPlayerProgress(p.ID));

		// Setting the runner's own rank also updates PlayerRank and saves it under "player-rank".
		lc.SetPlayerRank(p.ID, 2);
		Assert.Equal(2, lc.GetCurrentRank());
		Assert.Equal(2, lc.PlayerRank);
		Assert.Equal(2, PlayerPrefs.GetInt("player-rank"));
	}

	[Fact]
	public void Goal_ScoresTimeDamageOrbsAndRank_LeaveStageCachesTheRunAndGoesToTheStartScreen()
	{
		// Online with the start time now, so the race runs from the first frame.
		LevelControl lc = Race(false, 0);
		PlayerControl p = lc.MainPlayerControl;
		List<object> scores = new List<object>();
		lc.OberverScore(v => scores.Add(v));
		lc.GainOrb(p, Orb.OrbType.Wind);
		lc.GainOrb(p, Orb.OrbType.Water);
		lc.CountMyDamageToOthers(2.5f);
		// Special coins of value 7. That value is expected back later as the saved
		// "player-collectedcoins".
		lc.GainObject(p, LevelControl.CollectionTypes.Coin_Special, 7f);

		GameObject goal = new GameObject("goal");
		goal.AddComponent<Goal>();
		goal.SendMessage("OnTriggerEnter2D", p.GetComponent<Collider2D>());
		EngineLoop.Frame();

		Assert.Equal(1, lc.PlayerRank);
		// The score must fall within a 200-point window whose top is the sum of the listed terms.
		Assert.InRange(lc.CurrentScore, 30600u + 250 + 3 * 2 + 3000 - 200, 30600u + 250 + 3 * 2 + 3000);
		// The score observer fires once, with the final score.
		Assert.Equal(new object[] { lc.CurrentScore }, scores);
		Assert.True(lc.IsFinished);
		Assert.Equal(1, PlayerPrefs.GetInt("player-cachedresult"));
		Assert.Equal(lc.CurrentScore.ToString(), PlayerPrefs.GetString("player-score"));
		Assert.Equal("7", PlayerPrefs.GetString("player-collectedcoins"));
		// The saved exp is the uint cast of GainedExp, so any fraction is dropped.
		Assert.Equal(((uint)lc.GainedExp).ToString(), PlayerPrefs.GetString("player-gainedexp"));
		Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName.ToLower() == "startscreen", 400));
	}

	[Fact]
	public void Services_ProjectileHitEffectAtTheProjectileSkillBackgroundAndInfinityFloor()
	{
		LevelControl lc = Race();
		// A shot carrying skill 4003 is registered in the static AllSkillCarriers, which
		// OnProjectileFinished must remove it from.
		Projectile shot = Shot(0, new Vector3(7f, 1f, 0f)).GetComponent<Projectile>();
		shot.CarrySkill = new Skill(4003);
		LevelControl.AllSkillCarriers.Add(shot);

		lc.OnProjectileFinished(shot);
		EngineLoop.Frame();
		// Unity's == reports true against null for a destroyed object, so this checks that the
		// shot was destroyed within the frame.
		Assert.True(shot == null);
		Assert.DoesNotContain(shot, LevelControl.AllSkillCarriers);
		// The hit effect spawns at the shot's last position, (7,1,0).
		Assert.Equal(new Vector3(7f, 1f, 0f), Named("MissileHit(Clone)").transform.position);

		// The skill background hangs under the camera. When hidden it goes back to the effect
		// pool, which hands out the same instance by its name without "(Clone)".
		lc.ShowSkillBackground(5);
		GameObject bg = Named("Dynamic_Skills_05(Clone)");
		Assert.Same(Camera.main.transform, bg.transform.parent);
		lc.HideSkillBackground();
		Assert.False(bg.activeSelf);
		Assert.Same(bg, lc.EffectPool.GetGameObjectInstance("Dynamic_Skills_05"));

		lc.TriggerInfinityFloor(true);
		Assert.True(Field<GameObject>(lc, "InfinityFloor").activeSelf);
	}

	[Fact]
	public void HitSomeone_CountsTheDamageOnAFreshComputerPlayer_ShowsAThreeSecondMiniCameraOnTheVictimsSide()
	{
		LevelControl lc = Race();
		PlayerControl victim = Npc(10001, 30f);
		// the skill projectile prefab "Missile" as the art holds it
		GameObject missile = (GameObject)ResourceCenter.Load("Prefabs/Effect/Missile");
		// A Projectile is added to the loaded missile prefab only when it has none, so the prefab
		// never carries two.
		if (!missile.GetComponent<Projectile>()) missile.AddComponent<Projectile>();
		lc.MainPlayerControl.UseSkill(4003);
		// The one active Projectile right after UseSkill is the missile it spawned.
		Projectile shot = UnityEngine.Object.FindObjectOfType<Projectile>();
		EngineLoop.Frame();
		shot.transform.position = victim.transform.position;
		shot.SendMessage("OnTriggerEnter2D", victim.GetComponent<Collider2D>());
		// totalDamage is private. The victim loses exactly the 30 that is counted.
		Assert.Equal(30f, Field<float>(lc, "totalDamage"));
		Assert.Equal(victim.MaxHP - 30f, victim.HP);

		Camera mini = victim.GetComponentInChildren<Camera>();
		// The mini camera's viewport is the small box at the top right, at zoom 1. It must be
		// destroyed within 160 frames.
		Assert.Equal(new Rect(0.89f, 0.71f, 0.1f, 0.14f), mini.rect);
		Assert.Equal(1f, mini.orthographicSize);
		EngineLoop.Run(160);
		Assert.True(mini == null);
	}

	[Fact]
	public void Master_KeepsTheDestroyerBehindTheLastAndDropsPassedChunks_TakesOverNPCs()
	{
		LevelControl lc = Race();
		PlayerControl p = lc.MainPlayerControl;
		PlayerControl npc = Npc(10001, 20f);
		GameObject firstChunk = LevelManager.Instance.CurrentLevelRoot;
		// The runner is at 120 and the NPC at 100. The destroyer is expected at 90, 10 behind the
		// rearmost runner, compared to one decimal.
		p.transform.position = new Vector3(120f, 0f, 0f);
		npc.transform.position = new Vector3(100f, 0f, 0f);
		EngineLoop.Frame();

		Destroyer destroyer = UnityEngine.Object.FindObjectOfType<Destroyer>();
		Assert.Equal(90f, destroyer.transform.position.x, 1);
		// The first chunk lies behind the destroyer, so it has been destroyed.
		Assert.True(firstChunk == null);
		Collider2D junk = new GameObject("junk").AddComponent<BoxCollider2D>();
		destroyer.SendMessage("OnTriggerEnter2D", junk);
		// Junk entering the destroyer is destroyed, but the runner survives the same trigger.
		destroyer.SendMessage("OnTriggerEnter2D", p.GetComponent<Collider2D>());
		EngineLoop.Frame();
		Assert.True(junk == null);
		Assert.True(p != null);

		npc.IsAutoControl = false;
		// TakeAIControl turns auto control back on for the remote runner.
		lc.TakeAIControl();
		Assert.True(npc.IsAutoControl);
	}

	[Fact]
	public void Streaming_LoadsChunkScenesInOrderBehindEachOtherUntilTheGoal()
	{
		LevelControl lc = Race();
		EngineLoop.Frame();
		// After one frame, a scene whose name starts with "difficulty_" is loaded as the first
		// chunk.
		Assert.StartsWith("difficulty_", Application.loadedLevelName.ToLower());
		GameObject chunk = new GameObject("chunk");
		chunk.AddComponent<LevelDesign>();
		// A new LevelDesign chunk is placed at 46 when it is made, and after a frame the next root
		// is at 92, 46 further along.
		Assert.Equal(46f, chunk.transform.position.x);
		EngineLoop.Frame();
		Assert.Equal(92f, LevelManager.Instance.LevelRootPos.x);

		GameObject goal = new GameObject("goal");
		goal.AddComponent<Goal>();
		// UFOFlagCreater on the goal moves the flag under it within two frames, at local (3,0,10),
		// still without animation.
		goal.AddComponent<UFOFlagCreater>();
		EngineLoop.Run(2);
		Assert.Same(goal.transform, lc.UFO_Flag.transform.parent);
		Assert.Equal(new Vector3(3f, 0f, 10f), lc.UFO_Flag.transform.localPosition);
		Assert.False(lc.UFO_Flag.GetComponent<Animator>().enabled);
		// Once the goal is in, five more frames load no further chunk scene.
		string last = Application.loadedLevelName;
		EngineLoop.Run(5);
		Assert.Equal(last, Application.loadedLevelName);
	}

	[Fact]
	public void Enemy_PetShotsDamageIt_TheKillKnocksItAwayAlongTheShot()
	{
		LevelControl lc = Race();
		List<object> changes = new List<object>();
		lc.OberverEnemy(e => changes.Add(e));
		EngineLoop.Frame();
		NPC npc = lc.npc;
		GameObject enemy = lc.Enemy;
		Assert.NotNull(npc);

		// A shot with tag 1 at the enemy lowers the NPC's HP, and the enemy observer gets the NPC
		// itself.
		enemy.SendMessage("OnTriggerEnter2D", Shot(1, enemy.transform.position));
		Assert.True(npc.CurrentHP < npc.MaxHP);
		Assert.Same(npc, changes[0]);

		Collider2D big = Shot(4, enemy.transform.position);
		// With HP at 1, the tag-4 shot kills. The enemy slot empties, the shot's collider is
		// turned off, and the body becomes dynamic with a rightward velocity. The enemy is
		// destroyed within 160 frames.
		npc.CurrentHP = 1;
		enemy.SendMessage("OnTriggerEnter2D", big);
		Assert.Null(lc.Enemy);
		Assert.False(big.enabled);
		Rigidbody2D body = enemy.GetComponent<Rigidbody2D>();
		Assert.False(body.isKinematic);
		Assert.True(body.velocity.x > 0f);
		EngineLoop.Run(160);
		Assert.True(enemy == null);
	}

	[Fact]
	public void Enemy_TheThirdKillChangesTheBackgroundToTheNext()
	{
		LevelControl lc = Race();
		BackgroundManager bm = BackgroundManager.Instance;
		Assert.Equal("Background_01", bm.CurrentBackground);
		for (int kill = 0; kill < 3; kill++)
		{
			// Each round waits up to 200 frames for a new enemy, then kills it from 1 HP with a
			// tag-4 shot.
			Assert.True(EngineLoop.RunUntil(() => lc.Enemy != null, 200));
			EngineLoop.Frame();
			lc.npc.CurrentHP = 1;
			lc.Enemy.SendMessage("OnTriggerEnter2D", Shot(4, lc.Enemy.transform.position));
		}
		// After the third kill the background moves from 01 to 02 within 100 frames.
		Assert.True(EngineLoop.RunUntil(() => bm.CurrentBackground == "Background_02", 100));
	}

	[Fact]
	public void Enemy_BigAttackOfTheWinningElementHitsHarderThanTheSameElement()
	{
		LevelControl lc = Race();
		EngineLoop.Frame();
		NPC npc = lc.npc;
		npc.MobElement = 1; // the table's elements count from 1: element 0 of the ring, which element 2 beats
		int hp = npc.CurrentHP;
		// The damage of a tag-4 shot is measured first, then compared with a tag-6 shot on the
		// same NPC.
		lc.Enemy.SendMessage("OnTriggerEnter2D", Shot(4, lc.Enemy.transform.position));
		int same = hp - npc.CurrentHP;
		hp = npc.CurrentHP;
		lc.Enemy.SendMessage("OnTriggerEnter2D", Shot(6, lc.Enemy.transform.position));
		Assert.True(hp - npc.CurrentHP > same);
	}

	[Fact]
	public void SpecialOrb_BigCharacterComesHitsWithAnEffectAndLeaves()
	{
		LevelControl lc = Race();
		// bigCharaGO is private and hidden until a special orb is taken.
		GameObject big = Field<GameObject>(lc, "bigCharaGO");
		Assert.False(big.activeSelf);

		lc.GainOrb(lc.MainPlayerControl, Orb.OrbType.FireSpecial);
		Assert.True(big.activeSelf);
		// "StringParameter" is the message that AnimationEventReceiver relays. "hit" puts a tag-6
		// Projectile under the camera, and "end" hides the big character again.
		big.SendMessage("StringParameter", "hit");
		Projectile effect = Camera.main.GetComponentInChildren<Projectile>();
		Assert.Equal(6, effect.intTag);
		big.SendMessage("StringParameter", "end");
		Assert.False(big.activeSelf);
	}

	[Fact]
	public void Items_BoostAtTheStart_RelayTakesOverAtTheFirstDeath()
	{
		// Sets the item flags to (1<<3)|(1<<4) = 24 before Race, since the level is made inside
		// it.
		PlayerPrefs.SetInt("itemusing", (1 << 3) | (1 << 4));
		LevelControl lc = Race();
		EngineLoop.Frame();
		PlayerControl first = lc.MainPlayerControl;
		first.transform.position = new Vector3(10f, 0f, 0f);

		// The first death at x 10 brings in a new MainPlayerControl at (7,3,0). The camera follows
		// the new runner, and the dead one's collider is turned off.
		first.Dead(false);
		PlayerControl relay = lc.MainPlayerControl;
		Assert.NotSame(first, relay);
		Assert.Equal(new Vector3(7f, 3f, 0f), relay.transform.position);
		Assert.Same(relay.transform, lc.LevelCamera.Target);
		Assert.False(first.GetComponent<Collider2D>().enabled);

		// LeaveStage saves which items were used, as 1 under each key.
		lc.LeaveStage(0f);
		Assert.Equal(1, PlayerPrefs.GetInt("player-useboost"));
		Assert.Equal(1, PlayerPrefs.GetInt("player-userelay"));
	}

	[Fact]
	public void Relay_TakesTheDeadRunnersPlace_RankProgressDestroyerAndGoalGoOnWithIt()
	{
		PlayerPrefs.SetInt("itemusing", 1 << 4);
		LevelControl lc = Race();
		EngineLoop.Frame();
		PlayerControl first = lc.MainPlayerControl;
		PlayerControl npc = Npc(10001, 0f);
		first.Dead(false);
		PlayerControl relay = lc.MainPlayerControl;
		// The dead first runner is destroyed within 200 frames.
		EngineLoop.Run(200);
		Assert.True(first == null);

		relay.transform.position = new Vector3(30f, 0f, 0f);
		npc.transform.position = new Vector3(60f, 0f, 0f);
		EngineLoop.Frame();
		Assert.Equal(2, lc.GetCurrentRank());
		// The relay's progress is reported under the local network player's id, not under an id of
		// its own.
		Assert.Equal(relay.transform.position.x / LevelManager.Instance.CurrentLevelLength, lc.GetPlayerProgress(PhotonNetwork.player.ID));
		// The relay is at 30 and the NPC at 60, so the destroyer goes 10 behind the rearmost, at
		// 20.
		Assert.Equal(relay.transform.position.x - 10f, UnityEngine.Object.FindObjectOfType<Destroyer>().transform.position.x, 1);

		new GameObject("goal").AddComponent<Goal>().SendMessage("OnTriggerEnter2D", relay.GetComponent<Collider2D>());
		EngineLoop.Frame();
		// The goal touched by the relay finishes the race for the local player, at rank 1.
		Assert.True(relay.HasReachedGoal);
		Assert.Equal(1, lc.PlayerRank);
		Assert.Equal(1, lc.GetCurrentRank());
	}

	// Treasures 5-13 carry one skill of each buff type the runner branches on.
	[Fact]
	public void TreasureSkills_EachTypeTakesEffectWhenUsed_MarksAndBombsPassOnByContact()
	{
		LevelControl lc = Race();
		EngineLoop.Run(5);
		// The runner's speed and runner a's HP are taken before any skill, as baselines.
		PlayerControl p = lc.MainPlayerControl, a = Npc(10001, 0f), b = Npc(10002, 0f);
		// Maps a treasure id, at level 1, to its skill id and uses that skill.
		Action<ushort> use = t => p.UseSkill(new Treasure(t, 1).SkillID);
		float speed = p.Speed, hp = a.HP;
		use(5);
		Assert.True(Named("Dynamic_Skills_05(Clone)").activeSelf);
		use(6);
		Assert.Equal(speed + 2f, p.Speed);
		use(10);
		Assert.Same(p.transform, Named("TransformEffect(Clone)").transform.parent);
		// After treasure 13, an obstacle hit leaves HP at max.
		use(13);
		GameObject rock = new GameObject("rock");
		rock.transform.position = p.transform.position;
		rock.AddComponent<ObstacleRoot>();
		p.SendMessage("OnTriggerEnter2D", rock.AddComponent<BoxCollider2D>());
		Assert.Equal(p.MaxHP, p.HP);
		p.HP = 10f;
		use(11);
		// Treasure 11 heals 20% of MaxHP. For example, with MaxHP 100, HP goes from 10 to 30,
		// compared to three decimals.
		Assert.Equal(10f + 0.2f * p.MaxHP, p.HP, 3);
		use(12);
		// Treasure 12 costs runner a 10 HP from its baseline.
		Assert.Equal(hp - 10f, a.HP);

		use(7);
		// After 7, touching runner a gives both runners one entry in CloneBuffList.
		p.SendMessage("OnTriggerEnter2D", a.GetComponent<Collider2D>());
		Assert.Single(p.CloneBuffList);
		Assert.Single(a.CloneBuffList);
		use(8);
		// After 8, touching runner b leaves the shift buff on the runner only.
		p.SendMessage("OnTriggerEnter2D", b.GetComponent<Collider2D>());
		Assert.Single(p.ShiftBuffList);
		Assert.Empty(b.ShiftBuffList);
		use(9);
		// After 9 and 55 frames, touching runner a and then waiting 260 frames costs the runner 20
		// HP.
		EngineLoop.Run(55);
		p.SendMessage("OnTriggerEnter2D", a.GetComponent<Collider2D>());
		hp = p.HP;
		EngineLoop.Run(260);
		Assert.Equal(hp - 20f, p.HP);
	}

	[Fact]
	public void Observers_EnergyAndProgressEachFrame_FloatingOriginShiftsTheLevel()
	{
		LevelControl lc = Race();
		List<object> energy = new List<object>();
		List<object> progress = new List<object>();
		lc.OberverPercentageOfEnergy(e => energy.Add(e));
		lc.OberverLevelProgress(e => progress.Add(e));
		lc.MainPlayerControl.HP = lc.MainPlayerControl.MaxHP / 2;
		EngineLoop.Frame();
		// With HP at half, the first energy value is 0.5, compared to two decimals.
		Assert.Equal(0.5f, (float)energy[0], 2);
		Assert.NotEmpty(progress);

		GameObject chunk = LevelManager.Instance.CurrentLevelRoot;
		// Far out at 90010, CheckPosition moves everything back by 90010. The runner ends at 0 and
		// the chunk at -90010, so the chunk stood at 0 before.
		lc.MainPlayerControl.transform.position = new Vector3(90010f, 0f, 0f);
		lc.CheckPosition();
		Assert.Equal(0f, lc.MainPlayerControl.transform.position.x);
		Assert.Equal(-90010f, chunk.transform.position.x);
	}

	[Fact]
	public void PetBuffUpdate_RunsTheTimedBuffsDown()
	{
		LevelControl lc = Race();
		PlayerControl p = lc.MainPlayerControl;
		float speed = p.Speed;
		// Skill 4001 raises the speed, and advancing the timed buffs by 5 brings it back to the
		// start value.
		p.UseSkill(4001);
		Assert.True(p.Speed > speed);
		lc.UpdatePlayerBuffer(LastingTypes.Time, 5f);
		Assert.Equal(speed, p.Speed);
	}

	// --- background ---

	[Fact]
	public void LoadPicImmediately_PutsTheBackgroundOfTheIdUnderTheManagerAndScrollsIt()
	{
		BackgroundManager bm = BackgroundManager.Instance;
		// Background id 2 gives "Background_02", placed under the manager at local z 10.
		bm.LoadPicImmediately(2);

		Assert.Equal("Background_02", bm.CurrentBackground);
		Assert.Same(bm.transform, bm.BackgroundPrefab.transform.parent);
		Assert.Equal(10f, bm.BackgroundPrefab.transform.localPosition.z);
		Transform layer = new GameObject("layer").transform;
		layer.parent = bm.BackgroundPrefab.transform;
		// Doubling the scroll rate moves a child layer left within one frame.
		bm.ScrollSpeedRateChange(2f);
		EngineLoop.Frame();
		Assert.True(layer.localPosition.x < 0f);
	}

	[Fact]
	public void StopScroll_HoldsTheLayersStill()
	{
		BackgroundManager bm = BackgroundManager.Instance;
		bm.LoadPicImmediately(1);
		Transform layer = new GameObject("layer").transform;
		layer.parent = bm.BackgroundPrefab.transform;
		// After StopScroll, a new layer stays at x 0 for five frames.
		bm.StopScroll();
		EngineLoop.Run(5);
		Assert.Equal(0f, layer.localPosition.x);
	}

	[Fact]
	public void NextBackground_FadesToBlackLoadsTheNextThenFadesBack_TheTwelfthWrapsToTheFirst()
	{
		BackgroundManager bm = BackgroundManager.Instance;
		EngineLoop.Frame();
		bm.LoadPicImmediately(1);
		EngineLoop.Run(5);
		bm.NextBackground();
		SpriteRenderer fader = bm.BlackFader.GetComponent<SpriteRenderer>();

		// The fade runs in order: nearly opaque, then the next background loads, then nearly
		// clear. Each step has a 100-frame limit.
		Assert.True(EngineLoop.RunUntil(() => fader.color.a > 0.9f, 100));
		// The prefab name is compared lower-cased, because loaded art may come with lower-cased
		// names.
		Assert.True(EngineLoop.RunUntil(() => bm.CurrentBackground == "Background_02" && bm.BackgroundPrefab.name.ToLower().Contains("background_02"), 100));
		Assert.True(EngineLoop.RunUntil(() => fader.color.a < 0.05f, 100));

		// From background 12, NextBackground wraps to 01.
		bm.LoadPicImmediately(12);
		bm.NextBackground();
		Assert.True(EngineLoop.RunUntil(() => bm.CurrentBackground == "Background_01", 100));
	}

	// --- pools ---

	[Fact]
	public void CollectablesPool_InitBeforeStart_PrewarmsOnTheForegroundOnce()
	{
		(ResourceCenter.Load("Prefabs/Collectables/Orb_G") as GameObject).AddComponent<SpriteRenderer>();
		// The Orb_G prefab got its SpriteRenderer before Init. The pool is taken from the shared
		// instance.
		CollectablesManager cm = GameObjectPoolManager<CollectablesManager>.Instance;
		cm.Init();
		// A second Init must add no more copies, so the count stays at 100.
		cm.Init();

		// true includes inactive children, where pooled copies wait.
		SpriteRenderer[] orbs = Array.FindAll(cm.GetComponentsInChildren<SpriteRenderer>(true), s => s.gameObject.name.StartsWith("Orb_G"));
		Assert.Equal(100, orbs.Length);
		Assert.Equal("Foreground", orbs[0].sortingLayerName);
		Assert.Equal(50, orbs[0].sortingOrder);
		// HasGameObjectInstance looks objects up by prefab name, and an unknown name gives false.
		Assert.True(cm.HasGameObjectInstance("ItemEffect1"));
		Assert.False(cm.HasGameObjectInstance("Nothing"));
	}

	[Fact]
	public void EffectPool_InitBeforeStart_LoadsFromTheEffectFolderOnTheUILayer()
	{
		EffectManager em = GameObjectPoolManager<EffectManager>.Instance;
		GameObject prefab = ResourceCenter.Load("Prefabs/Effect/warning") as GameObject;
		prefab.AddComponent<SpriteRenderer>();
		// Effects are pooled from Prefabs/Effect. The copy gets the UI sorting layer at order 2
		// and waits inactive.
		em.Init();

		SpriteRenderer spr = Array.Find(em.GetComponentsInChildren<SpriteRenderer>(true), s => s.gameObject.name.StartsWith("warning"));
		Assert.Equal("UI", spr.sortingLayerName);
		Assert.Equal(2, spr.sortingOrder);
		Assert.False(spr.gameObject.activeSelf);
	}

	[Fact]
	public void SpawnFloor_TakesAPooledRoadPlacesItAndRecyclesOnSceneChange()
	{
		FloorManager fm = GameObjectPoolManager<FloorManager>.Instance;
		(ResourceCenter.Load("Prefabs/ForegroundLayer/road") as GameObject).AddComponent<SpriteRenderer>();
		fm.Init();
		Transform chunk = new GameObject("chunk").transform;
		// SpawnFloor puts an active road from the pool under the given parent, at the given world
		// position, on the Foreground layer.
		fm.SpawnFloor("floor_01", new Vector3(5f, -2f, 0f), chunk);

		Transform road = chunk.GetChild(0);
		Assert.Equal(new Vector3(5f, -2f, 0f), road.position);
		Assert.True(road.gameObject.activeSelf);
		Assert.Equal("Foreground", road.GetComponent<SpriteRenderer>().sortingLayerName);
		// Recycling takes the road back out of the chunk and turns it off.
		fm.RecycleAllGameObjectsInScene();
		Assert.Equal(0, chunk.childCount);
		Assert.False(road.gameObject.activeSelf);
	}

	// --- the stage NPC ---

	static NPCControl StageNpc(int hp = 100)
	{
		// A LevelControl is made but disabled, and the GameManager is disabled too. Disabled
		// MonoBehaviours get no Update, so only the NPC runs, while it still finds
		// MainLevelControl.
		MainCamera();
		LevelControl level = new GameObject("LevelControl").AddComponent<LevelControl>();
		level.enabled = false;
		GameManager.Instance.enabled = false;
		GameManager.Instance.MainLevelControl = level;
		GameObject go = new GameObject("npc");
		// The Animator goes on before NPCControl, so it is there when NPCControl is added.
		go.AddComponent<Animator>();
		NPCControl npcc = go.AddComponent<NPCControl>();
		npcc.npcData = new NPC(new MobDebut { HP = hp, HPBehavior = 0.5f, HPAction = 3, TimeBehavior = 0.5f, TimeAction = 2 });
		return npcc;
	}

	[Fact]
	public void Npc_EntersFromTheRightThenIdlesAndTimeRaisesTheDifficulty()
	{
		NPCControl npcc = StageNpc();
		// Scene order 4. After a frame the NPC hangs under the camera, and after 40 frames it
		// idles at local x 3.65.
		LevelManager.Instance.SetSceneOrder(new[] { 4 });
		EngineLoop.Frame();
		Assert.Same(Camera.main.transform, npcc.transform.parent);

		EngineLoop.Run(40);
		Assert.Equal(3.65f, npcc.transform.localPosition.x, 3);
		Assert.IsType<IdleState>(Field<FSMSystem>(npcc, "fsm").CurrentState);
		EngineLoop.Run(30);
		// 30 frames later the next random scene is difficulty 2 with order 04.
		Assert.Equal("Difficulty_2_04", LevelManager.Instance.GetRandomSceneNameOfDifficulty());
	}

	[Fact]
	public void Npc_DamageLowersHpPlaysTheHitAndDiesAtZero()
	{
		NPCControl npcc = StageNpc(100);
		EngineLoop.Frame();
		LevelManager.Instance.SetSceneOrder(new[] { 1 });
		// 100 - 60 leaves 40 HP and plays "dmg". With scene order 1, the next scene is difficulty
		// 3 with order 01.
		npcc.Damaged(60);

		Assert.Equal(40, npcc.npcData.CurrentHP);
		Assert.True(npcc.animator.GetCurrentAnimatorStateInfo(0).IsName("dmg"));
		Assert.Equal("Difficulty_3_01", LevelManager.Instance.GetRandomSceneNameOfDifficulty());
		// A big hit equal to the remaining 40 HP moves the state machine to DyingState.
		npcc.BigDamaged(40);
		Assert.IsType<DyingState>(Field<FSMSystem>(npcc, "fsm").CurrentState);
	}

	[Fact]
	public void Npc_SpawnsAnObstacleOnTheFloorBelowAndLeavesWhenTheRaceEnds()
	{
		NPCControl npcc = StageNpc();
		GameObject chunk = LevelManager.Instance.CurrentLevelRoot;
		BoxCollider2D floor = new GameObject("floor").AddComponent<BoxCollider2D>();
		// The floor box is centred at -3 and 1 high, so its top is at -2.5. The obstacle is
		// expected to land there, below the NPC's x.
		floor.size = new Vector2(100f, 1f);
		floor.transform.position = new Vector3(0f, -3f, 0f);
		floor.gameObject.layer = LayerMask.NameToLayer("Floor");
		EngineLoop.Run(40);
		npcc.SetTransition(FSMTransition.GotoSpawnObstacle);

		Assert.True(EngineLoop.RunUntil(() => chunk.transform.childCount > 0, 200));
		Transform obstacle = chunk.transform.GetChild(0);
		Assert.Equal(-2.5f, obstacle.position.y, 3);
		Assert.Equal(npcc.transform.position.x, obstacle.position.x, 1);
		Assert.IsType<IdleState>(Field<FSMSystem>(npcc, "fsm").CurrentState);

		// When the race finishes, the NPC moves off to local (8.36,5,0) within 40 frames.
		GameManager.Instance.MainLevelControl.HasFinished();
		EngineLoop.Run(40);
		Assert.Equal(new Vector3(8.36f, 5f, 0f), npcc.transform.localPosition);
	}

	[Fact]
	public void Npc_TriggerGoesToTheCallbackButNotFromTheObstacleCreater()
	{
		NPCControl npcc = StageNpc();
		List<Collider2D> got = new List<Collider2D>();
		npcc.TriggerEnterCallBack = (n, c) => got.Add(c);
		Collider2D shot = new GameObject("shot").AddComponent<BoxCollider2D>();
		Collider2D creater = new GameObject("creater").AddComponent<BoxCollider2D>();
		// A collider on the ObstacleCreater layer must not reach the callback, so only the plain
		// shot is recorded.
		creater.gameObject.layer = LayerMask.NameToLayer("ObstacleCreater");

		npcc.SendMessage("OnTriggerEnter2D", shot);
		npcc.SendMessage("OnTriggerEnter2D", creater);
		Assert.Equal(new[] { shot }, got);
	}

	[Fact]
	public void Fsm_IgnoresATransitionTheCurrentStateDoesNotHave()
	{
		NPCControl npcc = StageNpc();
		EngineLoop.Frame();
		// GotoDie is not a transition of EnterSceneState, so the state stays the same.
		npcc.SetTransition(FSMTransition.GotoDie);
		Assert.IsType<EnterSceneState>(Field<FSMSystem>(npcc, "fsm").CurrentState);
	}

	// --- animation helpers ---

	[Fact]
	public void AnimationEventReceiver_RelaysClipEventsToTheRegisteredOnce()
	{
		GameObject go = new GameObject("big");
		AnimationEventReceiver rec = go.AddComponent<AnimationEventReceiver>();
		List<string> tags = new List<string>();
		Action<string> onTag = t => tags.Add(t);
		// The same delegate is registered twice but receives "hit" once. After unregistering,
		// "end" is not delivered.
		rec.RegisterEvent(onTag);
		rec.RegisterEvent(onTag);

		go.SendMessage("StringParameter", "hit");
		rec.UnregisterEvent(onTag);
		go.SendMessage("StringParameter", "end");
		Assert.Equal(new[] { "hit" }, tags);
	}

	[Fact]
	public void AnimatorStateChangeObserver_ReportsEachLayerStateChange()
	{
		GameObject go = new GameObject("flag");
		AnimatorStateChangeObserver obs = go.AddComponent<AnimatorStateChangeObserver>();
		List<int> layers = new List<int>();
		// Only "Run" changes are recorded, so any other state the animator passes through is
		// ignored.
		obs.RegisterStateChangeDelegate((layer, info) => { if (info.IsName("Run")) layers.Add(layer); });

		obs.ChangeState("Run", 0);
		// Two frames for the observer to notice the change. It must report layer 0 exactly once.
		EngineLoop.Frame();
		EngineLoop.Frame();
		Assert.Equal(new[] { 0 }, layers);
		Assert.True(obs.IsName(0, "Run"));
	}

	[Fact]
	public void GroupAnimatorControl_DrivesChildAndAddedAnimatorsTogether()
	{
		GameObject root = new GameObject("chara");
		Animator body = new GameObject("body").AddComponent<Animator>();
		body.transform.parent = root.transform;
		// The group finds the body's Animator under the root when it is added. The effect's
		// animator joins only through AddAnimator.
		GroupAnimatorControl group = root.AddComponent<GroupAnimatorControl>();
		GameObject effect = new GameObject("buff");
		Animator fx = effect.AddComponent<Animator>();

		group.AddAnimator(effect);
		group.SetBool("Run", true);
		// After removal, SetInteger reaches only the body, and the effect keeps the default 0.
		group.RemoveAnimator(effect);
		group.SetInteger("Lane", 2);
		Assert.True(body.GetBool("Run") && fx.GetBool("Run"));
		Assert.Equal(2, body.GetInteger("Lane"));
		Assert.Equal(0, fx.GetInteger("Lane"));
	}
}
