/*
 * Drives player, projectile and skill behaviour through frame-stepped scenarios and checks the
 * results with xUnit. The constructor builds a level before each test: disabled game and level
 * controllers, an effect pool that makes empty named objects, a main camera and an offline Photon
 * room. Helpers create a local runner or Photon-instantiated players, empty the shared player and
 * skill-carrier lists, and add missing components to prefabs. Each test calls gameplay methods,
 * advances the engine with Step, and asserts on positions, HP, buffs and spawned objects.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// PlayerControl, Projectile and SkillObject as the game joins them; the test plays the engine (frames, triggers) and the
// level (a GameManager and LevelControl that are not started, with an effect pool), RPCs go through the Photon stand-in.
public class PlayerTests
{
	LevelControl level;

	/// <summary>
	/// xUnit builds a new instance for every test, so this setup runs before each one. The
	/// controllers are disabled so their own per-frame code stays out of the scenarios the tests
	/// drive by hand.
	/// </summary>
	public PlayerTests()
	{
		EngineLoop.Reset();
		ResourceCenter.ClearAll(); // no art of an earlier test, weakly cached, comes back
		GameManager gm = GameManager.Instance;
		gm.enabled = false;
		GameObject lgo = new GameObject("Level");
		level = lgo.AddComponent<LevelControl>();
		level.enabled = false;
		GameObjectPool pool = lgo.AddComponent<GameObjectPool>();
		// Any id the pool is asked to load becomes an empty object with that name, which lets
		// tests look effects up by name.
		pool.GameObjectLoadAction = id => new GameObject(id);
		SetProperty(level, "EffectPool", pool);
		gm.MainLevelControl = level;
		level.Player = lgo;
		new GameObject("Main Camera").AddComponent<Camera>().tag = "MainCamera";
		UnitySingleton<BackgroundManager>.Instance.LoadPicImmediately(1);
		PhotonNetwork.offlineMode = true;
		// An offline room lets PhotonNetwork.Instantiate and RPC calls run locally with no server.
		PhotonNetwork.CreateRoom("test", null, null);
		EngineLoop.Frame();
		GameObject arrow = Prefab("Prefabs/SpeedRunning2_new/role_remind");
		// DisplayModes_UiThenPlayWithColourArrow expects a "role_remind(Clone)" child after
		// SetToPlayMode, so the arrow prefab gets a SpriteRenderer here if it lacks one.
		if (!arrow.GetComponent<SpriteRenderer>()) arrow.AddComponent<SpriteRenderer>();
	}

	static void SetProperty(object target, string name, object value)
	{
		// GetProperty returns null for an unknown name, so a misspelt name throws
		// NullReferenceException here rather than setting nothing.
		target.GetType().GetProperty(name).SetValue(target, value);
	}

	// A local runner with character 1 (speed 6, HP 100) on skateboard 1 (speed 0.5), placed on the ground.
	static PlayerControl Runner(params Treasure[] treasures)
	{
		// Tests derive numbers from this pairing: 6 + 0.5 gives the 6.5 speed expected in the
		// running and buff tests.
		PlayerControl pc = PlayerControlGenerater.GetPlayer(new Character(1, 1), new Skateboard(1, 1));
		pc.Attribute = new PlayerAttribute(new Character(1, 1), new Skateboard(1, 1), treasures);
		// HP is filled after the attribute is replaced so that it matches the new MaxHP, e.g. 120
		// with Treasure(1, 1).
		pc.HP = pc.MaxHP;
		pc.transform.position = new Vector3(0, PlayerControl.GROUND_Y, 0);
		return pc;
	}

	// A networked NPC with the given id, built by OnPhotonInstantiate; `owner` null means this client.
	static PlayerControl Npc(int id, float x, PhotonPlayer owner = null)
	{
		// The id is the first instantiate value and, through id % 4 + 1, also the fourth; for id 5
		// that is 2.
		object[] data = { id, 1, 1, id % 4 + 1, 0 };
		GameObject prefab = (GameObject)Resources.Load(PlayerControlGenerater.PlayerPrefabName, typeof(GameObject));
		// Components are added only while the loaded prefab has no PlayerControl, so later calls
		// do not stack duplicates. The second BoxCollider2D becomes the slide collider and starts
		// disabled, leaving the first as the standing collider.
		if (!prefab.GetComponent<PlayerControl>())
		{
			prefab.AddComponent<BoxCollider2D>();
			prefab.AddComponent<PhotonView>();
			PlayerControl player = prefab.AddComponent<PlayerControl>();
			player.StandCollider = prefab.GetComponent<BoxCollider2D>();
			player.SlideCollider = prefab.AddComponent<BoxCollider2D>();
			player.SlideCollider.enabled = false;
			player.OtherPlayerTriggerReceiver = prefab.AddComponent<TriggerEnter2DReceiver>();
		}
		// InstantiateFor gives ownership to another player, so photonView.isMine is false on this
		// client, as RemoteCopy_JumpsAndSlidesByRpc asserts.
		GameObject go = owner == null
			? PhotonNetwork.Instantiate(PlayerControlGenerater.PlayerPrefabName, Vector3.zero, Quaternion.identity, 0, data)
			: PhotonNetwork.InstantiateFor(owner, PlayerControlGenerater.PlayerPrefabName, Vector3.zero, Quaternion.identity, data);
		PlayerControl pc = go.GetComponent<PlayerControl>();
		pc.SetToPlayMode();
		pc.HP = pc.MaxHP;
		pc.transform.position = new Vector3(x, PlayerControl.GROUND_Y, 0);
		return pc;
	}

	static MultiplayerManager Room()
	{
		// NetworkPlayers and AllSkillCarriers are static, so without clearing them players and
		// carriers from an earlier test would remain as targets.
		MultiplayerManager.NetworkPlayers.Clear();
		LevelControl.AllSkillCarriers.Clear();
		MultiplayerManager mm = new GameObject("MM").AddComponent<MultiplayerManager>();
		EngineLoop.Frame();
		return mm;
	}

	static GameObject Prefab(string path)
	{
		return (GameObject)ResourceCenter.Load(path);
	}

	// The skill projectile prefab "Missile": a trigger box flying at speed 20.
	static void MissilePrefab(DurationTypes duration)
	{
		GameObject prefab = Prefab("Prefabs/Effect/Missile");
		// Components are added only when absent, so every caller shares one prefab and only its
		// duration type differs between tests.
		Projectile p = prefab.GetComponent<Projectile>() ?? prefab.AddComponent<Projectile>();
		if (!prefab.GetComponent<BoxCollider2D>()) prefab.AddComponent<BoxCollider2D>();
		p.DurationType = duration;
		p.moveSpeed = 20f;
	}

	/// <summary>
	/// The timing asserts treat 50 frames as one second of game time.
	/// </summary>
	static void Step(int frames) { EngineLoop.Run(frames); }

	[Fact]
	public void Running_MovesAtAttributeSpeedAndStops()
	{
		PlayerControl pc = Runner();
		pc.StartRunning();
		Step(50);
		// At speed 6.5 and 50 frames per second, 50 frames should cover 6.5 units; the range
		// allows 5% either way.
		Assert.InRange(pc.transform.position.x, 6.5f * 0.95f, 6.5f * 1.05f);
		Assert.True(pc.IsGround);
		pc.StopRunning();
		Step(5);
		Assert.Equal(0f, pc.GetComponent<Rigidbody2D>().velocity.x);
	}

	[Fact]
	public void Jump_FiresOnJumpBuffAndLandsAgain()
	{
		// Treasure(4, 1) adds a buff fired by jumping: with HP lowered to 50, the first jump
		// raises it to 51. A second jump while airborne sets IsDoubleJump, and 200 frames later
		// the runner is back at GROUND_Y.
		PlayerControl pc = Runner(new Treasure(4, 1));
		pc.HP = 50;
		pc.StartRunning();
		Step(2);
		pc.Jump(true);
		Step(2);
		Assert.False(pc.IsGround);
		Assert.True(pc.transform.position.y > PlayerControl.GROUND_Y);
		Assert.Equal(51f, pc.HP);
		pc.Jump(true);
		Step(2);
		Assert.True(pc.IsDoubleJump);
		Step(200);
		Assert.True(pc.IsGround);
		Assert.Equal(PlayerControl.GROUND_Y, pc.transform.position.y, 3);
	}

	[Fact]
	public void Jump_KinematicBodyFallsBackToo()
	{
		PlayerControl pc = Runner();
		// A kinematic body gets no gravity from Unity physics, so this case checks that a jump
		// still ends on the ground without it.
		pc.GetComponent<Rigidbody2D>().isKinematic = true;
		pc.StartRunning();
		Step(2);
		pc.Jump(true);
		Step(2);
		Assert.False(pc.IsGround);
		Step(200);
		Assert.True(pc.IsGround);
	}

	[Fact]
	public void Input_StunBlocksAndConfusionSwapsButtons()
	{
		PlayerControl pc = Runner();
		pc.StartRunning();
		Step(2);
		// The stun lasts 0.5 s, 25 frames, so the jump right after it is ignored and the following
		// 30 frames outlast it.
		pc.Attribute.AddBuff(new BuffEffect(null, BuffEffectTypes.Stun, false, 0, 0, LastingTypes.Time, 0.5f));
		pc.Jump(true);
		Assert.False(pc.IsJump);
		Step(30);
		// Under confusion the buttons swap: Slide(false) does nothing, Slide(true) jumps, and
		// Jump(true) slides. The 5 s confusion still holds after 60 frames, so the last jump
		// disables the stand collider.
		pc.Attribute.AddBuff(new BuffEffect(null, BuffEffectTypes.Confusion, false, 0, 0, LastingTypes.Time, 5f));
		pc.Slide(false);
		Assert.False(pc.IsJump);
		pc.Slide(true);
		Assert.True(pc.IsJump);
		Step(60);
		pc.Jump(true);
		Assert.False(pc.IsJump);
		Assert.False(pc.StandCollider != null && pc.StandCollider.enabled);
	}

	[Fact]
	public void Slide_DropsThroughPlatform()
	{
		PlayerControl pc = Runner();
		BoxCollider2D platform = new GameObject("Platform").AddComponent<BoxCollider2D>();
		pc.transform.position = new Vector3(0, 0.5f, 0);
		// The collision message is sent by hand so the runner treats the box as ground at y 0.5.
		pc.SendMessage("OnCollisionEnter2D", new Collision2D { collider = platform });
		pc.StartRunning();
		Step(20);
		Assert.True(pc.IsGround);
		Assert.Equal(0.5f, pc.transform.position.y, 3);
		// Sliding swaps the colliders, and within 100 frames the runner drops through the platform
		// to GROUND_Y.
		pc.Slide(true);
		Assert.False(pc.StandCollider.enabled);
		Assert.True(pc.SlideCollider.enabled);
		Step(100);
		Assert.Equal(PlayerControl.GROUND_Y, pc.transform.position.y, 3);
	}

	[Fact]
	public void RemoteCopy_JumpsAndSlidesByRpc()
	{
		Room();
		PhotonPlayer remote = PhotonNetwork.AddRemotePlayer("test", null);
		PlayerControl pc = Npc(5, 0f, remote);
		Assert.False(pc.photonView.isMine);
		// The Jump RPC sets IsJump on the remote copy at once; the slide change then clears it on
		// the next running frame.
		pc.photonView.RPC("Jump", PhotonTargets.All);
		Assert.True(pc.IsJump);
		pc.photonView.RPC("OnSlideChange", PhotonTargets.All, true);
		pc.StartRunning();
		Step(1);
		Assert.False(pc.IsJump);
	}

	[Fact]
	public void Spawn_NpcAndPlayerFromInstantiateData()
	{
		Room();
		PlayerControl npc = Npc(7, 0f);
		// Id 7 comes from the instantiate data; the NPC is named "NPC LV 0", tagged OtherPlayer
		// and added to NetworkPlayers.
		Assert.Equal(7, npc.ID);
		Assert.True(npc.IsNPC);
		Assert.Equal("NPC LV 0", npc.PlayerName);
		Assert.Equal("OtherPlayer", npc.tag);
		Assert.Contains(npc, MultiplayerManager.NetworkPlayers);

		// GetCurrentPlayerOverNetwork reads these custom properties; the asserts tie "NM" to the
		// name and the local Photon player ID to me.ID.
		PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "CI", 2 }, { "PI", 3 }, { "FB", "fb1" }, { "ID", "g1" }, { "CL", 2 }, { "NM", "Ann" } });
		PlayerControl me = PlayerControlGenerater.GetCurrentPlayerOverNetwork();
		Assert.Equal(PhotonNetwork.player.ID, me.ID);
		Assert.Equal("Ann", me.PlayerName);
		Assert.Equal(2, me.CharID);
		Assert.True(me.IsSelf);
		Assert.NotNull(me.transform.FindChild("Bear(Clone)"));
	}

	[Fact]
	public void DisplayModes_UiThenPlayWithColourArrow()
	{
		Room();
		PlayerControl pc = Npc(2, 0f);
		// UI mode makes the body kinematic; play mode undoes that, unparents the player and adds
		// the colour arrow.
		pc.SetToUIMode(3);
		Assert.True(pc.GetComponent<Rigidbody2D>().isKinematic);
		pc.SetToPlayMode();
		Assert.False(pc.GetComponent<Rigidbody2D>().isKinematic);
		Assert.Null(pc.transform.parent);
		Assert.NotNull(pc.transform.FindChild("role_remind(Clone)"));
	}

	[Fact]
	public void Coins_ChargeCharacterSkillAndTimeBuffsExpire()
	{
		Room();
		PlayerControl pc = Npc(1, 0f);
		PlayerControl other = Npc(2, 0f);
		pc.StartRunning();
		// The ten coins are used up in one frame. The character skill they charge confuses the
		// other player but not pc, and the confusion ends within 160 frames.
		pc.GainCoinCount = 10;
		Step(1);
		Assert.Equal(0, pc.GainCoinCount);
		Assert.True(other.Attribute.ControlConfusion);
		Assert.False(pc.Attribute.ControlConfusion);
		Step(160);
		Assert.False(other.Attribute.ControlConfusion);
	}

	[Fact]
	public void Buffs_SameSkillRefreshesInsteadOfStacking()
	{
		PlayerControl pc = Runner();
		// A second pickup after 100 frames refreshes the buff rather than stacking it. Speed stays
		// 6.5 + 5 at frame 200 and is back to 6.5 by frame 260, 160 frames after the refresh.
		pc.GetSpeedBoostItem();
		Step(100);
		pc.GetSpeedBoostItem();
		Assert.Equal(6.5f + 5f, pc.Speed);
		Step(100);
		Assert.Equal(6.5f + 5f, pc.Speed);
		Step(60);
		Assert.Equal(6.5f, pc.Speed);
	}

	[Fact]
	public void AutoControl_NpcJumpsObstacleAhead()
	{
		Room();
		PlayerControl npc = Npc(3, 0f);
		// NPCs run under AutoControl; an obstacle 2 units ahead makes the NPC leave the ground
		// within 3 frames.
		Assert.True(npc.IsAutoControl);
		npc.StartRunning();
		Step(5);
		Obstacle(npc.transform.position + new Vector3(2f, 0, 0));
		Step(3);
		Assert.False(npc.IsGround);
		Assert.True(npc.GetComponent<AutoControl>().enabled);
	}

	[Fact]
	public void EffectChange_ShowsAndRecyclesEffectObjects()
	{
		PlayerControl pc = Runner();
		pc.GetMagnet();
		pc.GetEnlargeItem();
		Transform effect = pc.transform.FindChild("MagnetEffect");
		Assert.NotNull(effect);
		Assert.True(pc.HasMagnet);
		// MagnetSqrRange is squared, so 16 is a radius of 4.
		Assert.Equal(16f, pc.MagnetSqrRange);
		Assert.True(pc.HasEnlarge);
		Assert.Equal(2f, pc.transform.localScale.x);
		// Enlarge ends within 260 frames and restores scale 1; the magnet ends within 520, and its
		// effect object is then inactive.
		Step(260);
		Assert.False(pc.HasEnlarge);
		Assert.Equal(1f, pc.transform.localScale.x);
		Step(260);
		Assert.False(pc.HasMagnet);
		Assert.False(effect.gameObject.activeSelf);
	}

	[Fact]
	public void BuffHp_HealsByOwnMaxHpAndShieldTakesExplosionFirst()
	{
		PlayerControl pc = Runner(new Treasure(1, 1));
		// Treasure(1, 1) raises MaxHP to 120. RegHPPercentage 0.5 heals half of the runner's own
		// MaxHP: 10 + 60 = 70.
		Assert.Equal(120f, pc.MaxHP);
		pc.HP = 10;
		pc.Attribute.AddBuff(new BuffEffect(null, BuffEffectTypes.RegHPPercentage, false, 0.5f, 0, LastingTypes.Time, 0));
		Assert.Equal(70f, pc.HP);
		pc.Attribute.AddBuff(new BuffEffect(null, BuffEffectTypes.Shield, false, 15f, 0, LastingTypes.Time, 5));
		// The 15 shield absorbs the first 15 of the 20 explosion, so HP drops by 5, from 70 to 65.
		pc.Attribute.AddBuff(new BuffEffect(null, BuffEffectTypes.Explosion, false, 20f, 0, LastingTypes.Time, 0));
		Assert.Equal(65f, pc.HP);
	}

	[Fact]
	public void StateShield_GoesWhenItsStateEnds()
	{
		PlayerAttribute a = Runner().Attribute;
		// A Forever shield bound to OnSlide is granted when the state turns on and removed when it
		// turns off. On, off, on leaves 30, not 60, and the final off takes it to 0.
		a.AddBuff(new BuffEffect(null, BuffEffectTypes.Shield, false, 30, 0, LastingTypes.Forever, 0) { TriggerType = BuffTriggerTypes.OnSlide });
		a.UpdateBuffTrigger(BuffTriggerTypes.OnSlide, true);
		a.UpdateBuffTrigger(BuffTriggerTypes.OnSlide, false);
		a.UpdateBuffTrigger(BuffTriggerTypes.OnSlide, true);
		Assert.Equal(30f, a.CurrentShield);
		a.UpdateBuffTrigger(BuffTriggerTypes.OnSlide, false);
		Assert.Equal(0f, a.CurrentShield);
	}

	[Fact]
	public void ShieldTreasure_ChargesEveryTenSecondsAndItsShieldEndsAfterFive()
	{
		PlayerControl pc = Runner(new Treasure(2, 1));
		// 505 frames pass the ten-second charge point and give a 10 shield; 250 more frames, five
		// seconds, remove it.
		Step(505);
		Assert.Equal(10f, pc.Attribute.CurrentShield);
		Step(250);
		Assert.Equal(0f, pc.Attribute.CurrentShield);
	}

	[Fact]
	public void Items_EnergyBoostAndInvincibility()
	{
		PlayerControl pc = Runner();
		pc.HP = 10;
		// A value boost adds 5 HP, 10 to 15. A percentage boost of 0.1 on MaxHP 100 adds 10, 15 to
		// 25.
		pc.GainENBoost(5, Energyboost.ValueTypes.Value);
		Assert.Equal(15f, pc.HP);
		pc.GainENBoost(0.1f, Energyboost.ValueTypes.Percentage);
		Assert.Equal(25f, pc.HP);
		pc.GetInvincible();
		Assert.True(pc.GetComponent<PlatformerCharacter2D>().Invincible);
	}

	static GameObject Obstacle(Vector3 at)
	{
		GameObject root = new GameObject("Obstacle");
		root.transform.position = at;
		root.AddComponent<BoxCollider2D>();
		root.AddComponent<ObstacleRoot>();
		return root;
	}

	[Fact]
	public void Bumped_DamagesUnlessInvincibleAndSprintKnocksAway()
	{
		PlayerControl pc = Runner();
		int damaged = 0;
		// A plain obstacle costs 1 HP, 100 to 99, and fires the damage callback once. While
		// invincible, a second hit costs nothing.
		pc.RegisterDamageCallBack(p => damaged++);
		GameObject rock = Obstacle(pc.transform.position);
		pc.SendMessage("OnTriggerEnter2D", rock.GetComponent<Collider2D>());
		Assert.Equal(99f, pc.HP);
		Assert.Equal(1, damaged);
		pc.GetInvincible();
		pc.SendMessage("OnTriggerEnter2D", rock.GetComponent<Collider2D>());
		Assert.Equal(99f, pc.HP);
		Step(60);
		// With a speed boost the hit costs nothing, disables the rock's collider and gives it a
		// Rigidbody2D. Within 110 frames the rock is destroyed, which Unity's overloaded ==
		// reports as null.
		pc.GetSpeedBoostItem();
		pc.SendMessage("OnTriggerEnter2D", rock.GetComponent<Collider2D>());
		Assert.Equal(99f, pc.HP);
		Assert.False(rock.GetComponent<Collider2D>().enabled);
		Assert.NotNull(rock.GetComponent<Rigidbody2D>());
		Step(110);
		Assert.True(rock == null);
	}

	[Fact]
	public void Death_CallsBackThenRevivesRunningWithFullHp()
	{
		PlayerControl pc = Runner();
		pc.SetInfiniteRevive();
		bool dead = false;
		// The callback hands its second argument straight to StartRunRevive. Setting HP to 0 kills
		// at once, and within 100 frames the runner is alive, running, at full HP and invincible.
		pc.RegisterDeadCallBack((p, top) => { dead = true; p.StartRunRevive(top); });
		pc.StartRunning();
		pc.HP = 0;
		Assert.True(dead);
		Assert.True(pc.IsDead);
		Assert.False(pc.IsRunning);
		Step(100);
		Assert.False(pc.IsDead);
		Assert.True(pc.IsRunning);
		Assert.Equal(pc.MaxHP, pc.HP);
		Assert.True(pc.GetComponent<PlatformerCharacter2D>().Invincible);
	}

	[Fact]
	public void Relay_DestroyedBodyLetsGoOfTheSharedAttribute()
	{
		PlayerControl old = Runner();
		PlayerControl relay = Runner();
		// Both bodies share one PlayerAttribute. Destroy takes effect at the frame step, after
		// which a RegenHP 5 buff heals only the surviving body: 50 to 55, while old stays at 50.
		relay.Attribute = old.Attribute;
		old.HP = relay.HP = 50;
		UnityEngine.Object.Destroy(old.gameObject);
		Step(1);
		relay.Attribute.AddBuff(new BuffEffect(null, BuffEffectTypes.RegenHP, false, 5, 0, LastingTypes.Time, 0));
		Assert.Equal(55f, relay.HP);
		Assert.Equal(50f, old.HP);
	}

	[Fact]
	public void PetAttack_ProjectileFliesToEnemyAndIsRecycled()
	{
		PlayerControl pc = Runner();
		GameObject enemy = new GameObject("Enemy");
		enemy.transform.position = new Vector3(5, 0, 0);
		SetProperty(level, "Enemy", enemy);
		pc.PetAttack(2);
		// shot is looked up globally only while the pool has no child named Puppy_Attack2, so the
		// assert requires the projectile to be out of the pool in flight. After 60 frames it is
		// inactive and back under the pool.
		GameObject shot = level.EffectPool.transform.Find("Puppy_Attack2") == null ? GameObject.Find("Puppy_Attack2") : null;
		Assert.NotNull(shot);
		Assert.Equal(2, shot.GetComponent<Projectile>().intTag);
		Step(60);
		Assert.False(shot.activeSelf);
		Assert.Equal(level.EffectPool.transform, shot.transform.parent);
	}

	[Fact]
	public void CharaAttack_ShowsAndHidesCastEffect()
	{
		PlayerControl pc = Runner();
		pc.CharaAttack(3);
		// The cast child is named after the argument 3; CharaStopAttack hides it again.
		GameObject cast = pc.transform.FindChild("Rabbit_Cast3").gameObject;
		Assert.True(cast.activeSelf);
		pc.CharaStopAttack();
		Assert.False(cast.activeSelf);
	}

	[Fact]
	public void Skills_CastOverNetworkProjectileHitsFrontRunner()
	{
		Room();
		MissilePrefab(DurationTypes.Speed);
		PlayerControl caster = Npc(1, 0f);
		PlayerControl target = Npc(2, 6f);
		PlayerControl behind = Npc(3, -6f);
		// Skill 4003 launches the missile at the runner ahead at x 6, not the one behind, and
		// registers it as a SkillCarrier. A direct hit costs 30 HP, and the missile is gone one
		// frame later.
		caster.UseSkill(4003);
		Projectile missile = UnityEngine.Object.FindObjectOfType<Projectile>();
		Assert.Equal(target.gameObject, missile.Target);
		Assert.Contains<SkillCarrier>(missile, LevelControl.AllSkillCarriers);
		Step(10);
		missile.SendMessage("OnTriggerEnter2D", target.GetComponent<Collider2D>());
		Assert.Equal(target.MaxHP - 30f, target.HP);
		Assert.Equal(behind.MaxHP, behind.HP);
		Step(1);
		Assert.True(missile == null);
	}

	[Fact]
	public void FollowSkill_StunsTargetAndEndsWithEndAnimation()
	{
		Room();
		PlayerControl caster = Npc(1, 0f);
		PlayerControl target = Npc(2, 6f);
		GameObject prefab = Prefab("Prefabs/Effect/StunStar");
		if (!prefab.GetComponent<BoxCollider2D>()) prefab.AddComponent<BoxCollider2D>();
		// Skill 4008 spawns the star, which follows its target to x 9 within one frame. The
		// Animator is added here so the End parameter can be read after the stun ends within 120
		// frames.
		caster.UseSkill(4008);
		SkillObject star = UnityEngine.Object.FindObjectOfType<SkillObject>();
		Animator anim = star.gameObject.AddComponent<Animator>();
		anim.Play("Idle");
		target.transform.position = new Vector3(9, PlayerControl.GROUND_Y, 0);
		Step(1);
		Assert.Equal(9f, star.transform.position.x);
		star.SendMessage("OnTriggerEnter2D", target.GetComponent<Collider2D>());
		Assert.True(target.Attribute.IsDisable);
		Step(120);
		Assert.False(target.Attribute.IsDisable);
		Assert.True(anim.GetBool("End"));
		Assert.False(star.gameObject.activeSelf);
	}

	[Fact]
	public void SkillObject_AppliesSkillOnceToItsTargetAndReplaysEnd()
	{
		Room();
		PlayerControl target = Npc(2, 0f);
		GameObject go = new GameObject("Cloud");
		GameObject child = new GameObject("Box");
		child.transform.parent = go.transform;
		Collider2D box = child.AddComponent<BoxCollider2D>();
		SkillObject so = go.AddComponent<SkillObject>();
		Animator anim = go.AddComponent<Animator>();
		anim.Play("Idle");
		// The collider sits on a child, and a hit through it applies skill 4007's confusion to
		// player 2. After the confusion expires, a second contact does not reapply it, and the
		// object is inactive.
		so.CarrySkill = new Skill(4007);
		so.TargetPlayerID = 2;
		so.StartPlay(0.1f);
		Step(1);
		child.SendMessage("OnTriggerEnter2D", target.GetComponent<Collider2D>());
		Assert.True(target.Attribute.ControlConfusion);
		Step(200);
		Assert.False(target.Attribute.ControlConfusion);
		child.SendMessage("OnTriggerEnter2D", target.GetComponent<Collider2D>());
		Assert.False(target.Attribute.ControlConfusion);
		Assert.False(go.activeSelf);
		// End is reset so that the replay check sees a new setting: StartPlay(0.1) sets End again
		// within 10 frames.
		anim.ResetTrigger("End");
		so.StartPlay(0.1f);
		Step(10);
		Assert.True(anim.GetBool("End"));
	}

	[Fact]
	public void Encounter_SwapsShiftBuffToOtherPlayer()
	{
		Room();
		PlayerControl a = Npc(1, 0f);
		PlayerControl b = Npc(2, 0f);
		// On contact the EncounterShiftBuff passes from a to b, emptying a's list and confusing b.
		// An immediate contact after b gets a 4008 buff does not pass it back; one after 60 frames
		// does, disabling a.
		a.Attribute.AddBuff(new BuffEffect(new Skill(4007), BuffEffectTypes.EncounterShiftBuff, false, 0, 0, LastingTypes.Time, 5));
		Assert.Single(a.ShiftBuffList);
		a.SendMessage("OnTriggerEnter2D", b.GetComponent<Collider2D>());
		Assert.Empty(a.ShiftBuffList);
		Assert.True(b.Attribute.ControlConfusion);
		b.Attribute.AddBuff(new BuffEffect(new Skill(4008), BuffEffectTypes.EncounterShiftBuff, false, 0, 0, LastingTypes.Time, 5));
		a.SendMessage("OnTriggerEnter2D", b.GetComponent<Collider2D>());
		Assert.False(a.Attribute.IsDisable);
		Step(60);
		a.SendMessage("OnTriggerEnter2D", b.GetComponent<Collider2D>());
		Assert.True(a.Attribute.IsDisable);
	}

	[Fact]
	public void Aura_AppliesWhileInside()
	{
		PlayerControl pc = Runner();
		Aura aura = new GameObject("Aura").AddComponent<Aura>();
		aura.SkillID = 4007;
		// The aura applies skill 4007 while the runner is inside and removes it on exit.
		aura.SendMessage("OnTriggerEnter2D", pc.GetComponent<Collider2D>());
		Assert.True(pc.Attribute.ControlConfusion);
		aura.SendMessage("OnTriggerExit2D", pc.GetComponent<Collider2D>());
		Assert.False(pc.Attribute.ControlConfusion);
	}

	[Fact]
	public void Goal_PlayerIsNoLongerTargeted()
	{
		Room();
		MissilePrefab(DurationTypes.Speed);
		PlayerControl caster = Npc(1, 0f);
		PlayerControl done = Npc(2, 9f);
		PlayerControl next = Npc(3, 3f);
		// At x 9, done would be the front target; after ReachedGoal the missile picks next at x 3
		// instead.
		done.ReachedGoal();
		caster.UseSkill(4003);
		Assert.Equal(next.gameObject, UnityEngine.Object.FindObjectOfType<Projectile>().Target);
	}

	[Fact]
	public void Tester_StartsRunningAndJumpsOnClick()
	{
		PlayerControl pc = Runner();
		// PlayerControlTester starts the run within one frame, and a mouse press makes the runner
		// jump.
		pc.gameObject.AddComponent<PlayerControlTester>();
		Step(1);
		Assert.True(pc.IsRunning);
		EngineLoop.PressKey(KeyCode.Mouse0);
		Step(3);
		Assert.False(pc.IsGround);
	}

	[Fact]
	public void Projectile_MovesAlongEachPathAndReportsArrival()
	{
		// Six move and duration pairs cover 4 units at speed 10, 20 frames, or in 0.5 s, 25
		// frames. Each must finish within 60 frames, pass itself to the callback and stop at x 4.
		foreach (MoveTypes move in new[] { MoveTypes.Linear, MoveTypes.Bezier })
			foreach (DurationTypes duration in new[] { DurationTypes.SpeedAdd, DurationTypes.Time, DurationTypes.Hit })
			{
				Projectile p = new GameObject("P").AddComponent<Projectile>();
				p.MoveType = move;
				p.DurationType = duration;
				p.moveSpeed = 10f;
				p.duration = 0.5f;
				Projectile done = null;
				p.StartMove(Vector3.zero, new Vector3(4, 0, 0), x => done = x);
				Step(60);
				Assert.Same(p, done);
				Assert.Equal(4f, p.transform.position.x, 2);
			}
		// A parabola with equal start and end still reports landing and ends below y -10 within
		// 300 frames.
		Projectile arc = new GameObject("Arc").AddComponent<Projectile>();
		arc.MoveType = MoveTypes.Parabola;
		arc.moveSpeed = 5f;
		bool landed = false;
		arc.StartMove(Vector3.zero, Vector3.zero, x => landed = true);
		Step(300);
		Assert.True(landed);
		Assert.True(arc.transform.position.y < -10f);
	}

	[Fact]
	public void Projectile_LocalSpaceFliesToTargetInParentFrame()
	{
		Transform cam = new GameObject("Cam").transform;
		cam.position = new Vector3(10, 0, 0);
		GameObject target = new GameObject("T");
		target.transform.position = new Vector3(14, 0, 0);
		foreach (bool trace in new[] { false, true })
		{
			Projectile p = new GameObject("P").AddComponent<Projectile>();
			// In Self space under a camera at x 10, the target at world x 14 is still reached in
			// world terms, with and without tracing.
			p.MoveSpace = Space.Self;
			p.transform.parent = cam;
			p.moveSpeed = 10f;
			p.StartMove(Vector3.zero, target, trace);
			Step(60);
			Assert.Equal(14f, p.transform.position.x, 2);
		}
	}

	[Fact]
	public void Explosion_SplashHitsOwnPlayerWhenRemoteIsHitDirectly()
	{
		Room();
		MissilePrefab(DurationTypes.Speed);
		PlayerControl caster = Npc(1, 0f);
		// The remote player at x 6 is hit directly; the own player at x 5 takes the 30 splash, and
		// the caster at x 0 takes none.
		PlayerControl remote = Npc(2, 6f, PhotonNetwork.AddRemotePlayer("test", null));
		PlayerControl mine = Npc(3, 5f);
		caster.UseSkill(4003);
		Projectile missile = UnityEngine.Object.FindObjectOfType<Projectile>();
		Step(1);
		missile.transform.position = remote.transform.position;
		missile.SendMessage("OnTriggerEnter2D", remote.GetComponent<Collider2D>());
		Assert.Equal(mine.MaxHP - 30f, mine.HP);
		Assert.Equal(caster.MaxHP, caster.HP);
	}

	[Fact]
	public void Explosion_SparesCasterInsideRadius()
	{
		Room();
		MissilePrefab(DurationTypes.Speed);
		PlayerControl caster = Npc(1, 0f);
		// The caster stands 1 unit from the impact and still takes no damage.
		PlayerControl remote = Npc(2, 1f, PhotonNetwork.AddRemotePlayer("test", null));
		caster.UseSkill(4003);
		Projectile missile = UnityEngine.Object.FindObjectOfType<Projectile>();
		Step(1);
		missile.transform.position = remote.transform.position;
		missile.SendMessage("OnTriggerEnter2D", remote.GetComponent<Collider2D>());
		Assert.Equal(caster.MaxHP, caster.HP);
	}

	[Fact]
	public void Carrier_IdAndAttackerIdAreSetByCaster()
	{
		Room();
		MissilePrefab(DurationTypes.SpeedSynced);
		PlayerControl caster = Npc(4, 0f);
		caster.UseSkill(4003);
		Projectile missile = UnityEngine.Object.FindObjectOfType<Projectile>();
		// The carrier ID is caster id × 10000 + 1, so 40001 for caster 4. The SpeedSynced missile
		// still moves forward in 30 frames.
		Assert.Equal(4 * 10000 + 1, missile.ID);
		Assert.Equal(4, missile.AttackerID);
		Step(30);
		Assert.True(missile.transform.position.x > 0f);
	}

	[Fact]
	public void DebugTesters_LogTriggersCollisionsAndEnable()
	{
		// The console is redirected to capture the testers' output; finally restores it even when
		// the code in try throws.
		StringWriter log = new StringWriter();
		TextWriter old = Console.Out;
		Console.SetOut(log);
		try
		{
			GameObject go = new GameObject("Probe");
			go.AddComponent<Collider2DTest>();
			go.AddComponent<ColliderTest>();
			go.AddComponent<EnableTest>();
			GameObject other = new GameObject("Other");
			go.SendMessage("OnTriggerEnter2D", other.AddComponent<BoxCollider2D>());
			go.SendMessage("OnCollisionEnter2D", new Collision2D { collider = other.GetComponent<Collider2D>() });
			go.SendMessage("OnTriggerEnter", other.AddComponent<Collider>());
			// Deactivating the object produces the OnDisable line; OnEnable was logged when the
			// components were added.
			go.SetActive(false);
		}
		finally { Console.SetOut(old); }
		string text = log.ToString();
		Assert.Contains("Other : Other", text);
		Assert.Contains("CollisionEnter", text);
		Assert.Contains("OnEnable", text);
		Assert.Contains("OnDisable", text);
	}
}
