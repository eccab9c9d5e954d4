using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// The race level: LevelControl, background, pools, the stage NPC, the UFO flag and the animation helpers.
public class LevelTests
{
	public LevelTests()
	{
		EngineLoop.Reset();
	}

	static T Field<T>(object o, string name)
	{
		return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
	}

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
		go.tag = "MainCamera";
		go.AddComponent<CameraControl>();
		return go.AddComponent<Camera>();
	}

	// The UFO flag prefab as the art holds it: its control with the flag animator.
	static void UFOPrefab()
	{
		GameObject prefab = ResourceCenter.Load("Prefabs/SpeedRunning2_new/UFO_Flag") as GameObject;
		UFOFlagControl ctrl = prefab.AddComponent<UFOFlagControl>();
		typeof(UFOFlagControl).GetField("flagAnimator", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ctrl, prefab.AddComponent<Animator>());
	}


	// Boots the game, joins a room (offline: the race starts at once) and starts the race as the room master does;
	// the scene's part (main camera) and the art's part (UFO flag, countdown) are added when the level scene is in.
	static LevelControl Race(bool offline = true, double startIn = 0)
	{
		GameManager gm = GameManager.Instance;
		EngineLoop.Frame();
		gm.UpdatePlayerData(new Dictionary<string, object>
		{
			{ "Guid", "guid-me" }, { "AccessToken", "token" }, { "QuickId", "Q1" }, { "Level", 1L },
			{ "Characters", new List<object> { new Dictionary<string, object> { { "Id", 1L }, { "Level", 1L } } } },
			{ "SkateBoards", new List<object> { new Dictionary<string, object> { { "Id", 1L }, { "Level", 1L } } } },
		});
		// The scenes' part: the manager on the GameManager object; the room UI's platforms carry the avatars into the race.
		gm.gameObject.AddComponent<PhotonView>();
		MultiplayerManager mm = gm.gameObject.AddComponent<MultiplayerManager>();
		MultiplayerRoomUI room = UIManager.Instance.MultiplayerRoomUI.GetComponent<MultiplayerRoomUI>();
		for (int i = 0; i < 4; i++)
		{
			GameObject platform = new GameObject("Platform" + i);
			platform.transform.parent = room.transform;
			room.PlayerRoots[i] = new GameObject("Root" + i);
			room.PlayerRoots[i].transform.parent = platform.transform;
			room.PlayerNames[i] = Widget<UILabel>(room, "Name");
			room.PlayerIcons[i] = Widget<FBIconDisplayer>(room, "Icon");
			room.TempCharacterSprites[i] = Widget<UI2DSprite>(room, "Chara");
			room.ColorPlatformBases[i] = Widget<UI2DSprite>(room, "Base");
			room.ColorLamps[i] = Widget<UI2DSprite>(room, "Lamp");
		}
		room.StartButton = Widget<UIButton>(room, "Start").gameObject;
		new GameObject("arrow").AddComponent<SpriteRenderer>().transform.parent = ((GameObject)ResourceCenter.Load("Prefabs/SpeedRunning2_new/role_remind")).transform;
		EngineLoop.Frame();
		if (offline)
		{
			PhotonNetwork.offlineMode = true;
			PhotonNetwork.JoinRandomRoom();
		}
		else
		{
			mm.ConnectToPhoton(string.Empty);
		}
		Assert.True(EngineLoop.RunUntil(() => mm.MyPlayer != null));
		mm.StartGame();
		Assert.True(EngineLoop.RunUntil(() => gm.MainLevelControl != null));
		MainCamera();
		UFOPrefab();
		(ResourceCenter.Load("Prefabs/SpeedRunning2_new/321GO") as GameObject).AddComponent<Animator>();
		if (!offline)
			PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "ST", PhotonNetwork.time + startIn } });
		EngineLoop.Frame();
		return gm.MainLevelControl;
	}

	[Fact]
	public void Scratch()
	{
		LevelControl lc = Race();
		EngineLoop.Run(10);
		var p = lc.MainPlayerControl;
		var sb = new System.Text.StringBuilder();
		sb.AppendLine("started=" + Field<bool>(lc, "gameStarted") + " hp=" + p.HP + "/" + p.MaxHP + " x=" + p.transform.position + " vel=" + p.GetComponent<Rigidbody2D>()?.velocity);
		sb.AppendLine("cam target=" + (lc.LevelCamera.Target == p.transform) + " flag=" + lc.UFO_Flag?.transform.position + " anim=" + lc.UFO_Flag?.GetComponent<Animator>()?.enabled);
		sb.AppendLine("players=" + MultiplayerManager.NetworkPlayers.Count + " rank=" + lc.GetCurrentRank() + " prog=" + lc.GetPlayerProgress(p.ID));
		sb.AppendLine("root=" + LevelManager.Instance.CurrentLevelRoot + " bg=" + BackgroundManager.Instance.CurrentBackground + " boost=" + Field<ushort>(lc, "startBoostSkillID"));
		sb.AppendLine("bigchara=" + Field<GameObject>(lc, "bigCharaGO") + " enemy=" + lc.Enemy + " npc=" + lc.npc);
		EngineLoop.Run(100);
		sb.AppendLine("x=" + p.transform.position + " enemy=" + lc.Enemy + " npc=" + lc.npc?.CurrentHP + " exp=" + lc.GainedExp);
		throw new Exception(sb.ToString());
	}

	// --- background ---

	[Fact]
	public void LoadPicImmediately_PutsTheBackgroundOfTheIdUnderTheManagerAndScrollsIt()
	{
		BackgroundManager bm = BackgroundManager.Instance;
		bm.LoadPicImmediately(2);

		Assert.Equal("Background_02", bm.CurrentBackground);
		Assert.Same(bm.transform, bm.BackgroundPrefab.transform.parent);
		Assert.Equal(10f, bm.BackgroundPrefab.transform.localPosition.z);
		Transform layer = new GameObject("layer").transform;
		layer.parent = bm.BackgroundPrefab.transform;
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
		bm.StopScroll();
		EngineLoop.Run(5);
		Assert.Equal(0f, layer.localPosition.x);
	}

	[Fact]
	public void NextBackground_FadesToBlackLoadsTheNextThenFadesBack()
	{
		BackgroundManager bm = BackgroundManager.Instance;
		EngineLoop.Frame();
		bm.LoadPicImmediately(1);
		EngineLoop.Run(5);
		bm.NextBackground();
		SpriteRenderer fader = bm.BlackFader.GetComponent<SpriteRenderer>();

		Assert.True(EngineLoop.RunUntil(() => fader.color.a > 0.9f, 100));
		Assert.True(EngineLoop.RunUntil(() => bm.CurrentBackground == "Background_02" && bm.BackgroundPrefab.name.Contains("Background_02"), 100));
		Assert.True(EngineLoop.RunUntil(() => fader.color.a < 0.05f, 100));
	}

	// --- pools ---

	[Fact]
	public void CollectablesPool_InitBeforeStart_PrewarmsOnTheForegroundOnce()
	{
		(ResourceCenter.Load("Prefabs/Collectables/Orb_G") as GameObject).AddComponent<SpriteRenderer>();
		CollectablesManager cm = GameObjectPoolManager<CollectablesManager>.Instance;
		cm.Init();
		cm.Init();

		SpriteRenderer[] orbs = Array.FindAll(cm.GetComponentsInChildren<SpriteRenderer>(true), s => s.gameObject.name.StartsWith("Orb_G"));
		Assert.Equal(100, orbs.Length);
		Assert.Equal("Foreground", orbs[0].sortingLayerName);
		Assert.Equal(50, orbs[0].sortingOrder);
		Assert.True(cm.HasGameObjectInstance("ItemEffect1"));
		Assert.False(cm.HasGameObjectInstance("Nothing"));
	}

	[Fact]
	public void EffectPool_InitBeforeStart_LoadsFromTheEffectFolderOnTheUILayer()
	{
		EffectManager em = GameObjectPoolManager<EffectManager>.Instance;
		GameObject prefab = ResourceCenter.Load("Prefabs/Effect/warning") as GameObject;
		prefab.AddComponent<SpriteRenderer>();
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
		fm.SpawnFloor("floor_01", new Vector3(5f, -2f, 0f), chunk);

		Transform road = chunk.GetChild(0);
		Assert.Equal(new Vector3(5f, -2f, 0f), road.position);
		Assert.True(road.gameObject.activeSelf);
		Assert.Equal("Foreground", road.GetComponent<SpriteRenderer>().sortingLayerName);
		fm.RecycleAllGameObjectsInScene();
		Assert.Equal(0, chunk.childCount);
		Assert.False(road.gameObject.activeSelf);
	}

	// --- the stage NPC ---

	static NPCControl Npc(int hp = 100)
	{
		MainCamera();
		LevelControl level = new GameObject("LevelControl").AddComponent<LevelControl>();
		level.enabled = false;
		GameManager.Instance.enabled = false;
		GameManager.Instance.MainLevelControl = level;
		GameObject go = new GameObject("npc");
		go.AddComponent<Animator>();
		NPCControl npcc = go.AddComponent<NPCControl>();
		npcc.npcData = new NPC(new MobDebut { HP = hp, HPBehavior = 0.5f, HPAction = 3, TimeBehavior = 0.5f, TimeAction = 2 });
		return npcc;
	}

	[Fact]
	public void Npc_EntersFromTheRightThenIdlesAndTimeRaisesTheDifficulty()
	{
		NPCControl npcc = Npc();
		LevelManager.Instance.SetSceneOrder(new[] { 4 });
		EngineLoop.Frame();
		Assert.Same(Camera.main.transform, npcc.transform.parent);

		EngineLoop.Run(40);
		Assert.Equal(3.65f, npcc.transform.localPosition.x, 3);
		Assert.IsType<IdleState>(Field<FSMSystem>(npcc, "fsm").CurrentState);
		EngineLoop.Run(30);
		Assert.Equal("Difficulty_2_04", LevelManager.Instance.GetRandomSceneNameOfDifficulty());
	}

	[Fact]
	public void Npc_DamageLowersHpPlaysTheHitAndDiesAtZero()
	{
		NPCControl npcc = Npc(100);
		EngineLoop.Frame();
		LevelManager.Instance.SetSceneOrder(new[] { 1 });
		npcc.Damaged(60);

		Assert.Equal(40, npcc.npcData.CurrentHP);
		Assert.True(npcc.animator.GetCurrentAnimatorStateInfo(0).IsName("dmg"));
		Assert.Equal("Difficulty_3_01", LevelManager.Instance.GetRandomSceneNameOfDifficulty());
		npcc.BigDamaged(40);
		Assert.IsType<DyingState>(Field<FSMSystem>(npcc, "fsm").CurrentState);
	}

	[Fact]
	public void Npc_TriggerGoesToTheCallbackButNotFromTheObstacleCreater()
	{
		NPCControl npcc = Npc();
		List<Collider2D> got = new List<Collider2D>();
		npcc.TriggerEnterCallBack = (n, c) => got.Add(c);
		Collider2D shot = new GameObject("shot").AddComponent<BoxCollider2D>();
		Collider2D creater = new GameObject("creater").AddComponent<BoxCollider2D>();
		creater.gameObject.layer = LayerMask.NameToLayer("ObstacleCreater");

		npcc.SendMessage("OnTriggerEnter2D", shot);
		npcc.SendMessage("OnTriggerEnter2D", creater);
		Assert.Equal(new[] { shot }, got);
	}

	[Fact]
	public void Fsm_IgnoresATransitionTheCurrentStateDoesNotHave()
	{
		NPCControl npcc = Npc();
		EngineLoop.Frame();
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
		obs.RegisterStateChangeDelegate((layer, info) => { if (info.IsName("Run")) layers.Add(layer); });

		obs.ChangeState("Run", 0);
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
		GroupAnimatorControl group = root.AddComponent<GroupAnimatorControl>();
		GameObject effect = new GameObject("buff");
		Animator fx = effect.AddComponent<Animator>();

		group.AddAnimator(effect);
		group.SetBool("Run", true);
		group.RemoveAnimator(effect);
		group.SetInteger("Lane", 2);
		Assert.True(body.GetBool("Run") && fx.GetBool("Run"));
		Assert.Equal(2, body.GetInteger("Lane"));
		Assert.Equal(0, fx.GetInteger("Lane"));
	}
}
