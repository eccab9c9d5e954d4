/*
 * Drives one racer in a Photon multiplayer runner, whether it is the local owner, a remote copy or
 * an NPC. OnPhotonInstantiate sets identity, character, board and a PlayerAttribute, taken either
 * from the sender's custom properties or from instantiation data, and then builds the visuals.
 * Update runs the updateAction delegate chain each frame. FixedUpdate feeds run, jump and slide
 * into PlatformerCharacter2D, and on remote copies it also pulls the body toward the last synced
 * position. PlayerAttribute reports back through EffectChange, BuffEffectTriggered and
 * OnSkillTrigger. Casts, hits, deaths, revives and encounters reach other clients through RPCs
 * that the owner forwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Player角色控制.
/// </summary>
[RequireComponent(typeof (Collider2D))]
[RequireComponent(typeof (PlatformerCharacter2D))]
public class PlayerControl : Photon.MonoBehaviour
{
    /// <summary>
    /// Minimum gap, in PhotonNetwork seconds, between two accepted encounters with the same other
    /// player. The time is tracked per player in EncounterPlayerAvailableTime.
    /// </summary>
    private const double PlayerEncounterInteval = 1.0;
    /// <summary>
    /// Caster IDs are ID * CasterIDMask plus a counter kept below CasterIDMask, so each player's
    /// IDs fall in their own block of 10000; see CasterIDStep.
    /// </summary>
    private const int CasterIDMask = 10000;

    /// <summary>
    /// Lowest y a remote copy may sit at. FixedUpdate clamps remote positions to it and puts fallen
    /// NPCs back on it.
    /// </summary>
    public const float GROUND_Y = -2.505f;

    /// <summary>
    /// An NPC whose body drops below this y is reset to GROUND_Y, and its vertical speed is
    /// cleared.
    /// </summary>
    private const float MIN_Y = -8.0f;
    /// <summary>
    /// 角色PhotonNetwork.player.ID.
    /// </summary>
    private int m_id = 0;
    /// <summary>
    /// 角色选择，角色ID.
    /// </summary>
    private ushort charID;
    /// <summary>
    /// 萌物选择，萌物ID.
    /// </summary>
    private ushort petID;
    /// <summary>
    /// 玩家颜色索引
    /// </summary>
    private int m_colorIdx = 1;


    private PlatformerCharacter2D character;

    /// <summary>
    /// 是否起跳
    /// </summary>
    private bool jump = false;
    /// <summary>
    /// 是否滑行.
    /// </summary>
    private bool slide = false;
    /// <summary>
    /// 血量
    /// </summary>
    private float _hp;
    /// <summary>
    /// 开始执行
    /// </summary>
    private bool startRunning = false;
    /// <summary>
    /// 死亡状态
    /// </summary>
    private bool isDead = false;
    /// <summary>
    /// 萌物特效基础位置
    /// </summary>
    private Vector3 petbaseLocalPos;

    /// <summary>
    /// 萌物特效Transform
    /// </summary>
    private Transform _petPOSTrans;

    /// <summary>
    /// Time.time until which PetAttackUpdate keeps the pet effect raised. PetAttack sets it one
    /// second ahead, and Dead resets it to 0 so the effect winds down.
    /// </summary>
    private float petAttackEnd = 0f;

    /// <summary>
    /// Lerp factor for lifting the pet anchor. It grows by 2 per second, so it reaches 1 after half
    /// a second. It is reset only when an attack starts after the previous window has ended.
    /// </summary>
    private float petAttackTimer;

    private string playerFBID = string.Empty;

    private string playerGUID = string.Empty;

    private string playerName = "NoName";

    /// <summary>
    /// 是否走在空中地板上
    /// </summary>
    private bool _walkingOnAirFloor;

    /// <summary>
    /// SetSlide keeps exactly one of StandCollider and SlideCollider enabled. Bumped uses the
    /// bounds of the collider matching the current pose to measure contact distance.
    /// </summary>
    public Collider2D StandCollider;
    public Collider2D SlideCollider;

    /// <summary>
    /// Filled lazily by the CachedRigidbody property on first use, then reused.
    /// </summary>
    private Rigidbody2D _cachedRigidbody;

    /// <summary>
    /// One slot per attack type 1 to 3, at index type - 1. Entries are pooled effect instances
    /// created the first time that type is used; after that they are only toggled.
    /// </summary>
    private GameObject[] petCastEffect = new GameObject[3];
    private GameObject[] charaCastEffect = new GameObject[3];

    // 显示的GameObject
    private Dictionary<string, EffectInfo<GameObject>> continueEffect = new Dictionary<string, EffectInfo<GameObject>>();

    /// <summary>
    /// Follow-skill objects keyed by a 64-bit value built in ShowFollowSkillEffectObject: the
    /// effect-name hash sits in the upper 32 bits and the caster hash in the lower 32.
    /// </summary>
    private Dictionary<long, EffectInfo<SkillObject>> SkillEffectObjects = new Dictionary<long, EffectInfo<SkillObject>>();

    /// <summary>
    /// Buffs that are taken off this player and handed to the other player on an encounter.
    /// EffectChange fills it for EncounterShiftBuff, and for TimeBomb when the skill's EffectFollow
    /// is 2.
    /// </summary>
    public List<BuffEffect> ShiftBuffList = new List<BuffEffect>();

    /// <summary>
    /// Buffs copied to the other player on an encounter while staying on this one. EffectChange
    /// fills it for EncounterCloneBuff, and for TimeBomb when EffectFollow is 3.
    /// </summary>
    public List<BuffEffect> CloneBuffList = new List<BuffEffect>();

    // 记录使用过的技能
    private List<Skill> usedSkill = new List<Skill>();

    /// <summary>
    /// Maps each other player's ID to the PhotonNetwork.time before which OtherPlayerEnter ignores
    /// further contacts with that player.
    /// </summary>
    private Dictionary<int, double> EncounterPlayerAvailableTime = new Dictionary<int, double>();

    private PlayerAttribute _attribute;

    /// <summary>
    /// Combined delegate. RegisterDamageCallBack removes a handler before adding it, so the same
    /// handler is never held twice.
    /// </summary>
    private Action<PlayerControl> PlayerDamageCallback;

    private Action<PlayerControl, bool> PlayerDeadCallback;

    public float pmovespeed = 3f;

    public TriggerEnter2DReceiver OtherPlayerTriggerReceiver;

    public int GainCoinCount;

    /// <summary>
    /// Orbs gained for each pet skill slot. UsePetSkill compares an entry with
    /// PetSkillChargeRequireOrbs and zeroes it when that skill fires.
    /// </summary>
    public int[] GainOrbCounts = new int[3];

    public bool IsAutoControl;

    public int AISettingID;

    /// <summary>
    /// Created by Update on the first frame the racer runs under auto control. After that it is
    /// only enabled or disabled.
    /// </summary>
    private AutoControl autoControlComponent;

    /// <summary>
    /// Last caster ID, either produced by CasterIDStep or received in PlaySkill. It tags spawned
    /// skill carriers so hits reported by ID can be matched back to them.
    /// </summary>
    private int m_lastCasterId;

    /// <summary>
    /// Position last received in OnPhotonSerializeView. FixedUpdate extrapolates from it on copies
    /// this client does not own.
    /// </summary>
    private Vector2 correctPlayerPos = Vector2.zero;

    private bool hasReachedGoal;

    int m_rank;


    /// <summary>
    /// Number of revives performed so far. Every copy increments it in Revive, and Revivable
    /// compares it with Attribute.ReviveTimes.
    /// </summary>
    private float ReviveTimes;
    /// <summary>
    /// Speed returned by the Speed property on copies this client does not own. It is copied from
    /// the Attribute built for them in OnPhotonInstantiate; the continuously synced speed goes to
    /// correctPlayerSpeed instead.
    /// </summary>
    private float _speed;

    /// <summary>
    /// Per-frame work chain run by Update. BaseUpdate is always in it, while PetAttackUpdate,
    /// ReviveDelay and ReviveUpdate add and remove themselves as their phases start and end.
    /// </summary>
    private Action updateAction;
    private GameObject charGO;
    private GameObject boardGO;
    private GameObject headArrow;
    private Character playerCharacter;
    private Skateboard playerSkateboard;

    /// <summary>
    /// 玩家ID.
    /// </summary>
    public int ID
    {
        get
        {
            return m_id;
        }
        set { m_id = value; }
    }
    /// <summary>
    /// 玩家颜色索引
    /// </summary>
    public int ColorIdx
    {
        get
        {
            return m_colorIdx;
        }
    }
    /// <summary>
    /// 角色ID.
    /// </summary>
    public ushort CharID
    {
        get { return charID; }
    }
    /// <summary>
    /// 萌物ID.
    /// </summary>
    public ushort PetID
    {
        get { return petID; }
    }

    public string PlayerFBID
    {
        get { return playerFBID; }
    }

    public string PlayerGUID
    {
        get { return playerGUID; }
    }

    public string PlayerName
    {
        get { return playerName; }
    }
    /// <summary>
    /// 是否开始执行
    /// </summary>
    /// <value><c>true</c> if this instance is running; otherwise, <c>false</c>.</value>
    public bool IsRunning
    {
        get { return startRunning; }
    }
    /// <summary>
    /// 是否在地上.
    /// </summary>
    public bool IsGround
    {
        get { return character.IsGround; }
    }
    /// <summary>
    /// 是否在跳.
    /// </summary>
    public bool IsJump
    {
        get { return jump; }
    }
    /// <summary>
    /// 是否二段跳.
    /// </summary>
    public bool IsDoubleJump
    {
        get { return character.DoubleJump; }
    }
    /// <summary>
    /// 死亡状态
    /// </summary>
    /// <value><c>true</c> if this instance is dead; otherwise, <c>false</c>.</value>
    public bool IsDead
    {
        get { return isDead; }
    }
    /// <summary>
    /// 萌物特效Transform
    /// </summary>
    /// <value>The pet PO.</value>
    public Transform petPOSTrans
    {
        get {
            return _petPOSTrans;
        }
        set {
            _petPOSTrans = value;
            // Stores the anchor's starting local position, so PetAttackUpdate can lift the pet
            // away and later return it to exactly this spot.
            if(_petPOSTrans)
            {
                // init
                petbaseLocalPos = _petPOSTrans.transform.localPosition;
            }
        }
    }

    private Rigidbody2D CachedRigidbody
    {
		
        get
        {
            // A Unity null check, so a destroyed or missing rigidbody is looked up again on the
            // next access.
            if (!_cachedRigidbody)
            {
                _cachedRigidbody = GetComponent<Rigidbody2D>();
            }
            return _cachedRigidbody;
        }
    }
    /// <summary>
    /// Gets the random box skill.
    /// </summary>
    /// <value>The random box skill.</value>
	public Skill RandomBoxSkill
    {
        get;
        protected set;
    }
    /// <summary>
    /// Gets the extra item skill.
    /// </summary>
    /// <value>The extra item skill.</value>
    public Skill ExtraItemSkill
    {
        get;
        protected set;
    }
    /// <summary>
    /// Gets a value indicating whether this instance has reached goal.
    /// </summary>
    /// <value><c>true</c> if this instance has reached goal; otherwise, <c>false</c>.</value>
    public bool HasReachedGoal
    {
        get
        {
            return hasReachedGoal;
        }
    }
    /// <summary>
    /// 可否复活
    /// </summary>
    /// <value><c>true</c> if revivable; <c>false</c> otherwise.</value>
    public bool Revivable
    {
        get
        {
            // Example: with Attribute.ReviveTimes at 2, this is true after zero or one revives and
            // false after the second.
            return ReviveTimes < Attribute.ReviveTimes;
        }
    }
    /// <summary>
    /// 屬性
    /// </summary>
    /// <value>The attribute.</value>
    public PlayerAttribute Attribute
    {
        get { 
            return _attribute; 
        }
        set
        {
            // Handlers are detached from the outgoing attribute first, so a replaced
            // PlayerAttribute no longer calls into this racer.
            if(_attribute != null)
            {
                _attribute.UnregeisterEffectChange(EffectChange);
                _attribute.SkillTriggerCallback = null;
                _attribute.UnregeisterBuffEffectTriggered(BuffEffectTriggered);
            }
            _attribute = value;
            if (_attribute != null)
            {
                _attribute.RegeisterEffectChange(EffectChange);
                _attribute.SkillTriggerCallback = OnSkillTrigger;
                _attribute.RegeisterBuffEffectTriggered(BuffEffectTriggered);

                // Points the character skill and the attribute back at this racer, so skills fired
                // from the attribute know their caster and owner.
                if (_attribute.charaSkill != null)
                {
                    _attribute.charaSkill.Caster = this;
                }
                _attribute.CurrentPlayerControl = this;
            }
        }
    }
    /// <summary>
    /// 速度
    /// </summary>
    /// <value>The speed.</value>
    public float Speed
    {
        get 
        {
            // The owner reads live speed from its attribute and serializes it to others. Other
            // copies return _speed, which was cached when they were instantiated.
            if (photonView.isMine)
            {
                return _attribute.Speed;
            }
            else
            {
                return _speed;
            }
        }
    }
    /// <summary>
    /// 跳跃力
    /// </summary>
    /// <value>The jump force.</value>
    public float JumpForce
    {
        get
        {
            if (character)
            {
                return character.jumpForce;
            }
            else
            {
                return 0f;
            }
        }
    }
    /// <summary>
    /// 是否有磁铁
    /// </summary>
    /// <value><c>true</c> if this instance has magnet; otherwise, <c>false</c>.</value>
    public bool HasMagnet
    {
        get;
        protected set;
    }
    /// <summary>
    /// 磁力範圍
    /// </summary>
    /// <value>The magnet sqr range.</value>
    public float MagnetSqrRange
    {
        get;
        protected set;
    }

    public bool HasEnlarge
    {
        get;
        protected set;
    }
    /// <summary>
    /// 角色信息.
    /// </summary>
    /// <value>The player character.</value>
	public Character PlayerCharacter { get { return playerCharacter; } }
    /// <summary>
    /// 萌物信息
    /// </summary>
    /// <value>The player skateboard.</value>
    public Skateboard PlayerSkateboard { get { return playerSkateboard; } }

    /// <summary>
    /// 血量
    /// </summary>
    /// <value>The hp.</value>
    public float HP
    {
        get { return _hp; }
        set
        {
            // Only the owner changes HP, so remote copies keep their value and never reach Dead
            // from here. The owner spreads a death through the Dead RPC instead.
            if (photonView.isMine)
            {
                _hp = value;
                // The IsDead guard stops further damage after HP reaches zero from running Dead
                // again.
                if(_hp <= 0f && !IsDead)
                {
                    Dead(false);
                }
            }
        }
    }
    /// <summary>
    /// 最大血量
    /// </summary>
    /// <value>The max HP.</value>
    public float MaxHP
    {
        get
        {
            // Reads 0 until an attribute is assigned. Awake assigns one, so in practice this
            // follows the current attribute's HP.
            return Attribute == null ? 0 : Attribute.HP;
        }
    }
    /// <summary>
    /// 是否走在空中地板上
    /// </summary>
    /// <value><c>true</c> if walking on air floor; otherwise, <c>false</c>.</value>
    public bool WalkingOnAirFloor
    {
        get { return _walkingOnAirFloor; }
        protected set
        {
            _walkingOnAirFloor = value;
            // Turning the air floor on always enables the infinity floor. Turning it off disables
            // the floor only while the character is not invincible, so invincibility keeps it on.
            if (_walkingOnAirFloor)
            {
                GameManager.Instance.MainLevelControl.TriggerInfinityFloor(true);
            }
            else
            {
                if (!character.Invincible)
                {
                    GameManager.Instance.MainLevelControl.TriggerInfinityFloor(false);
                }
            }
        }
    }
    /// <summary>
    /// 是否是NPC.
    /// </summary>
    /// <value><c>true</c> if this instance is NP; otherwise, <c>false</c>.</value>
    public bool IsNPC
    {
        get;
        protected set;
    }
    /// <summary>
    /// 本机自己的控制角色
    /// </summary>
    public bool IsSelf
    {
        get
        {
            // An NPC can be owned by this client, for example through Takeover or by being spawned
            // here, but it is still never treated as self.
            return photonView.isMine && !IsNPC;
        }
    }

    #region skill meter

	public float MainSkillMeterValue
	{
		get
		{
			// The meter is optional; without it the value reads 0 and writes are dropped.
			if(MainSkillMeter)
			{
				return MainSkillMeter.FillValue;
			}
			return 0f;
		}
		set
		{
			if(MainSkillMeter)
			{
				MainSkillMeter.FillValue = value;
			}
		}
	}
	
	public bool MainSkillMeterIsShow
	{
		get
		{
			if(MainSkillMeter)
			{
				return MainSkillMeter.gameObject.activeInHierarchy;
			}
			return false;
		}
		set
		{
			if(MainSkillMeter)
			{
				MainSkillMeter.gameObject.SetActive(value);
			}
		}
	}
	
	public SkillMeterEffect MainSkillMeter;

    /// <summary>
    /// Prepares the racer for a UI view. The character moves to the UI layer, the renderers get the
    /// Default sorting layer and the given order, and physics is frozen so the model stays in
    /// place.
    /// </summary>
    public void SetToUIMode(int sortingOrder)
    {
        if (charGO)
        {
            NGUITools.SetLayer(charGO, LayerMask.NameToLayer("UI"));
        }
        SpriteRenderer charRenderer = charGO ? charGO.GetComponent<SpriteRenderer>() : null;
        if (charRenderer)
        {
            charRenderer.sortingLayerName = "Default";
            charRenderer.sortingOrder = sortingOrder;
        }

        if (boardGO)
        {
            SpriteRenderer[] renderers = boardGO.GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer renderer in renderers)
            {
                // Children named Board keep their existing layer and sorting order.
                if (renderer.gameObject.name == "Board")
                {
                    continue;
                }
                renderer.gameObject.layer = LayerMask.NameToLayer("UI");
                renderer.sortingLayerName = "Default";
                renderer.sortingOrder = sortingOrder;
            }
        }
        var sortOrderSettings = charGO ? charGO.GetComponentsInChildren<RendererSortOrderSetting>(true) : new RendererSortOrderSetting[0];
        var len = sortOrderSettings.Length;
        for (int j = 0; j < len; j++)
        {
            sortOrderSettings[j].SetSortOrder("Default", 0);
        }
        // Kinematic, so gravity and collisions do not move the model while it is shown in UI.
        CachedRigidbody.isKinematic = true;
    }

    /// <summary>
    /// Undoes SetToUIMode for play. The local player draws above others: order 1 versus 0, or 1
    /// versus -2 for RendererSortOrderSetting. Physics is re-enabled, the object is detached from
    /// its parent and the head arrow is added.
    /// </summary>
    public void SetToPlayMode()
    {
        if (charGO)
        {
            NGUITools.SetLayer(charGO, LayerMask.NameToLayer("Characters"));
        }
        SpriteRenderer charRenderer = charGO ? charGO.GetComponent<SpriteRenderer>() : null;
        if (charRenderer)
        {
            charRenderer.sortingLayerName = "Characters";
            charRenderer.sortingOrder = IsSelf ? 1 : 0;
        }

        if (boardGO)
        {
            SpriteRenderer[] renderers = boardGO.GetComponentsInChildren<SpriteRenderer>(true);
            foreach (SpriteRenderer renderer in renderers)
            {
                if (renderer.gameObject.name == "Board")
                {
                    continue;
                }
                renderer.gameObject.layer = LayerMask.NameToLayer("Default");
                renderer.sortingLayerName = "Characters";
                renderer.sortingOrder = IsSelf ? 1 : 0;
            }
        }
        var sortOrderSettings = charGO ? charGO.GetComponentsInChildren<RendererSortOrderSetting>(true) : new RendererSortOrderSetting[0];
        var len = sortOrderSettings.Length;
        for (int j = 0; j < len; j++)
        {
            sortOrderSettings[j].SetSortOrder("Characters", IsSelf ? 1 : -2);
        }
        CachedRigidbody.isKinematic = false;
        // With the parent cleared, a local position of zero places the racer at the world origin.
        gameObject.transform.parent = null;
        gameObject.transform.localPosition = Vector3.zero;
        AddColorArrow();
    }

    void AddColorArrow()
    {
        // The arrow is created once; later calls keep the existing one.
        if (headArrow == null)
        {
            headArrow = UnityEngine.Object.Instantiate(ResourceCenter.Load("Prefabs/SpeedRunning2_new/role_remind")) as GameObject;
            if (headArrow)
            {
                SpriteRenderer arrowSprite = headArrow.GetComponentInChildren<SpriteRenderer>();
                string arrowName = string.Empty;
                // Color index 1 and any out-of-range value both use arrowhead4; indices 2, 3 and 4
                // use arrowhead1, arrowhead2 and arrowhead3.
                switch (m_colorIdx)
                {
                    case 1:
                        arrowName = "arrowhead4";
                        break;
                    case 2:
                        arrowName = "arrowhead1";
                        break;
                    case 3:
                        arrowName = "arrowhead2";
                        break;
                    case 4:
                        arrowName = "arrowhead3";
                        break;
                    default:
                        arrowName = "arrowhead4";
                        break;
                }
                arrowSprite.sprite = SpriteResourceLoader.GetPlatformColorSprite(arrowName);
                // Parented to the racer at zero offset and unit scale, so the arrow follows it.
                headArrow.transform.parent = transform;
                headArrow.transform.localPosition = Vector3.zero;
                headArrow.transform.localScale = Vector3.one;
            }

        }
    }
    #endregion

    void Awake()
    {
        character = GetComponent<PlatformerCharacter2D>();
        // Assigning a default PlayerAttribute here means Attribute is non-null, with its handlers
        // registered, before OnPhotonInstantiate runs. Remote and NPC copies then replace it
        // there.
        Attribute = new PlayerAttribute();
        updateAction = BaseUpdate;

        if(OtherPlayerTriggerReceiver)
        {
            // The optional contact trigger reports touching colliders to OtherPlayerEnter, which
            // can start a buff exchange.
            OtherPlayerTriggerReceiver.callBack = OtherPlayerEnter;
        }
		if(MainSkillMeter)
		{
			MainSkillMeter.gameObject.SetActive(false);
		}
    }

    void Update()
    {
        // Runs the delegate chain first, then switches the AI component on only while running
        // under auto control. For the local player, horizontal speed also drives the background
        // scroll.
        updateAction();
        if(IsRunning && IsAutoControl)
        {
            if(!autoControlComponent)
            {
                autoControlComponent = AutoControl.CreateAutoControl(this);
                // The AI setting row is attached only when AISettingID is not zero.
                if(AISettingID != 0)
                {
                    autoControlComponent.AIExtraEffectData = DataTableManager.GetData(EnumDataTables.AISettingData, AISettingID) as AIData;
                }
            }
            autoControlComponent.enabled = true;
        }
        else if(autoControlComponent)
        {
            autoControlComponent.enabled = false;
        }

        if(IsRunning && IsSelf)
        {
            UnitySingleton<BackgroundManager>.Instance.ScrollSpeedRateChange(CachedRigidbody.velocity.x * GameSetting.BackGroundMoveSpeedRate);
        }
    }

    /// <summary>
    ///  同步数据
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="info"></param>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            // Writer and reader must keep the same order: position first, then speed.
            stream.SendNext(CachedRigidbody.position);
			stream.SendNext(Speed);
        }
        else
        {
            correctPlayerPos = (Vector2)stream.ReceiveNext();
            correctPlayerSpeed = (float)stream.ReceiveNext();
            // The send timestamp lets FixedUpdate work out how old this sample is.
            lastSyncedTime = info.timestamp;
        }
    }

    void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        // Without instantiation data the object is a human player whose choices come from the
        // sender's custom properties. With data it is an NPC described by that data.
        if (photonView.instantiationData == null)
        {
            // 拿自己的选择的角色.
            charID = System.Convert.ToUInt16(info.sender.customProperties["CI"]);
            // 拿自己的选择的萌物.
            petID = System.Convert.ToUInt16(info.sender.customProperties["PI"]);
            // 拿自己的FB Id.
            playerFBID = info.sender.customProperties["FB"].ToString();
            //拿自己的GUID
            playerGUID = System.Convert.ToString(info.sender.customProperties["ID"]);
            // 拿颜色
            m_colorIdx = System.Convert.ToInt32(info.sender.customProperties["CL"]);
            // Keys read: CI character, PI pet, FB and ID identifiers, CL color and NM name. FB and
            // NM are read with ToString, so a missing entry for those two throws here.
            playerName = info.sender.customProperties["NM"].ToString();

            // 拿ID.
            m_id = info.sender.ID;
            playerCharacter = new Character(charID, 1);
            playerSkateboard = new Skateboard(petID, 1);
            // Here only non-owners build an Attribute, from a level 1 character and board with no
            // treasures. The owner keeps the one it already has.
            if (!photonView.isMine)
            {
                Attribute = new PlayerAttribute(playerCharacter, playerSkateboard, new Treasure[0]);
                _speed = Attribute.Speed;
            }
        }
        else
        {
            // The data order is fixed: player ID, character ID, pet ID, color index, AI setting
            // ID. A conversion failure is only logged, and fields read before it keep their
            // values.
            int i = 0;
            try
            {
                m_id = System.Convert.ToInt32(photonView.instantiationData[i++]);
                charID = System.Convert.ToUInt16(photonView.instantiationData[i++]);
                petID = System.Convert.ToUInt16(photonView.instantiationData[i++]);
                m_colorIdx = System.Convert.ToInt32(photonView.instantiationData[i++]);
                AISettingID = System.Convert.ToInt32(photonView.instantiationData[i++]);
                playerName = string.Format("NPC LV {0}", AISettingID);
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
            IsNPC = true;

            // Only the master client drives NPCs with the AI.
            if(PhotonNetwork.isMasterClient)
            {
                IsAutoControl = true;
            }

            playerFBID = string.Empty;
            playerGUID = string.Empty;

            // Takeover lets another client take over this NPC's view without the current owner's
            // approval.
            photonView.ownershipTransfer = OwnershipOption.Takeover;

            Treasure[] treasures = new Treasure[0];
            // A non-zero AI setting takes the character, board and treasure levels, plus three
            // treasure IDs, from the AI data row. Zero falls back to level 1 and no treasures.
            if(AISettingID != 0)
            {
                AIData ai_data = DataTableManager.GetData(EnumDataTables.AISettingData, AISettingID) as AIData;
                playerCharacter = new Character(charID, (int)ai_data.Human_lv);
                playerSkateboard = new Skateboard(petID, (int)ai_data.Skateboard_LV);
                treasures = new Treasure[]
                {
                    new Treasure(ai_data.Treasure_ID_1, (int)ai_data.Treasure_LV), 
                    new Treasure(ai_data.Treasure_ID_2, (int)ai_data.Treasure_LV), 
                    new Treasure(ai_data.Treasure_ID_3, (int)ai_data.Treasure_LV)
                };
            }
            else
            {
                playerCharacter = new Character(charID, 1);
                playerSkateboard = new Skateboard(petID, 1);
            }
            
            
            Attribute = new PlayerAttribute(playerCharacter, playerSkateboard, treasures);
            // NPCs start at full health; MaxHP reads the HP of the attribute just built.
            HP = MaxHP;
            if(!photonView.isMine)
            {
                _speed = Attribute.Speed;
            }
        }
        if (playerCharacter != null)
        {
            // Prefabs are looked up by texture name under Prefabs/Role and Prefabs/Pet. Each
            // loaded asset is then replaced by its instantiated copy, parented at zero offset and
            // unit scale.
            charGO = ResourceCenter.Load("Prefabs/Role/" + playerCharacter.HumanTextureName) as GameObject;
        }
        if (playerSkateboard != null)
        {
            boardGO = ResourceCenter.Load("Prefabs/Pet/" + playerSkateboard.SkateboardTextureName) as GameObject;
        }
        if (charGO)
        {
            charGO = Instantiate(charGO) as GameObject;
            charGO.transform.parent = transform;
            charGO.transform.localPosition = Vector3.zero;
            charGO.transform.localScale = Vector3.one;
        }
        if (boardGO)
        {
            boardGO = Instantiate(boardGO) as GameObject;
            boardGO.transform.parent = transform;
            boardGO.transform.localPosition = Vector3.zero;
            boardGO.transform.localScale = Vector3.one;
			// Setting petPOSTrans through its property also records the anchor's base local
			// position.
			petPOSTrans = boardGO.transform.FindChild("PetPos");
        }
        PlatformerCharacter2D pc2d = gameObject.GetComponent<PlatformerCharacter2D>();
        if (pc2d)
        {
            // The animator and sprite renderer live on the children just instantiated, so they can
            // only be picked up after that.
            pc2d.IniAnimatorFromChild();
            pc2d.IniSpriteRendererFromChild();
        }
        // Any copy not owned here, and every NPC even if owned here, is tagged OtherPlayer.
        if(!photonView.isMine || IsNPC)
        {
            // 标记敌人, 以便AI抓取
            gameObject.tag = "OtherPlayer";
        }
        // Adds this racer to the shared NetworkPlayers list, which skill targeting and the ID
        // lookups in the RPCs search.
        MultiplayerManager.Instance.AddToNetworkPlayers(this);
    }
    /// <summary>
    /// 每帧更新的參數
    /// </summary>
    void BaseUpdate()
    {
        // buff and skill clock
        Attribute.UpdateBuff(LastingTypes.Time, Time.deltaTime);
        Attribute.UpdateSkillCharge(SkillChargeTypes.Time, Time.deltaTime);

        // Fill ratio of coins toward the character skill; for example, 30 coins against a
        // requirement of 50 shows 0.6. A requirement of 0 or less leaves the meter empty and never
        // coin-charges the skill.
        MainSkillMeterValue = Attribute.CurrentCharacter.CoinChargeRequirement > 0 ? (float)GainCoinCount / Attribute.CurrentCharacter.CoinChargeRequirement : 0f;
        // When coins reach the requirement, the count resets and the character skill fires, but
        // not while dead or disabled. In that case the count keeps growing and the skill fires on
        // the first frame both conditions clear.
        if (Attribute.CurrentCharacter.CoinChargeRequirement > 0 &&
            GainCoinCount >= Attribute.CurrentCharacter.CoinChargeRequirement && !IsDead && !Attribute.IsDisable)
        {
            GainCoinCount = 0;
            Attribute.TriggerCharaSkill();
        }
    }
    /// <summary>
    /// 萌物特效运动更新
    /// </summary>
    void PetAttackUpdate()
    {
        // While the attack window is open, the anchor eases toward a raised point. That point is
        // the screen's vertical middle when a main camera exists, and otherwise two units above
        // its base.
        if (Time.time < petAttackEnd)
        {
            if (petPOSTrans)
            {
                Vector3 endPosition;
                if(Camera.main)
                {
                    endPosition = petPOSTrans.parent.TransformPoint(petbaseLocalPos);
                    endPosition.y = Camera.main.ScreenToWorldPoint(new Vector2(0, Screen.height * 0.5f)).y;
                }
                else
                {
                    endPosition = petPOSTrans.parent.TransformPoint(petbaseLocalPos + Vector3.up * 2);
                }
                // 萌物
                petPOSTrans.position = Vector3.Lerp(petPOSTrans.position, endPosition, petAttackTimer);
				// The factor grows each frame and Lerp clamps it at 1, so the anchor closes in
				// faster and, from half a second on, sits exactly on the end point.
				petAttackTimer += Time.deltaTime * 2f;
            }
        }
        else
        {
            // 時間過後 停止特效
            for (int i = 0; i < petCastEffect.Length; i++)
            {
                if (petCastEffect[i])
                    petCastEffect[i].SetActive(false);
            }
            if (petPOSTrans)
            {
                // This task leaves the chain only once the anchor is exactly back at its base.
                // Until then it moves back at 4.5 units per second plus the body's vertical speed,
                // so it keeps up during jumps and falls.
                if (petPOSTrans.transform.localPosition == petbaseLocalPos)
                {
                    updateAction -= PetAttackUpdate;
                    character.PetAttack(false);
                    // 通知角色攻擊結束
                }
                else
                {
                    petPOSTrans.transform.localPosition = Vector3.MoveTowards(petPOSTrans.transform.localPosition, petbaseLocalPos,
                        (Mathf.Abs(CachedRigidbody.velocity.y) + 4.5f) * Time.deltaTime);
                }
            }
            else
            {
                // Without an anchor there is nothing to return, so the attack ends at once.
                updateAction -= PetAttackUpdate;
                character.PetAttack(false);
            }
        }
    }

    

    /// <summary>
    /// PhotonNetwork.time of the last received sample. Together with correctPlayerSpeed it drives
    /// extrapolation on remote copies.
    /// </summary>
    private double lastSyncedTime;

    private float correctPlayerSpeed;

    void FixedUpdate()
    {
        if (startRunning)
        {
            if (!UnitySingleton<TutorialManager>.Instance.IsInTutorial && !photonView.isMine)
            {
                
                // Remote copies chase where the owner should be now: the last position pushed
                // right by speed times (ping in seconds plus sample age). Example: 100 ms ping, a
                // 0.05 s old sample and speed 8 put the target 1.2 units ahead. With a 0.02 s
                // step, the body then covers 0.16 of the gap.
                float lag = PhotonNetwork.GetPing() * 0.001f;
                float timeSinceLastUpdate = (float)(PhotonNetwork.time - lastSyncedTime);
                float timeToCorrect = lag + timeSinceLastUpdate;
                Vector2 correctedPos = correctPlayerPos + Vector2.right * correctPlayerSpeed * timeToCorrect;
                Vector2 newPos = Vector2.Lerp(CachedRigidbody.position, correctedPos, Time.deltaTime * correctPlayerSpeed);
                CachedRigidbody.position = newPos;

                float targetY = CachedRigidbody.position.y;
                // A remote copy never goes below GROUND_Y and loses its vertical speed when
                // clamped.
                if (targetY < GROUND_Y)
                {
                    targetY = GROUND_Y;

                    CachedRigidbody.velocity = new Vector2(CachedRigidbody.velocity.x, 0f);
                    CachedRigidbody.position = new Vector2(CachedRigidbody.position.x, targetY);
                }
            }

            if(IsNPC)
            {
                if (CachedRigidbody.position.y < MIN_Y)
                {
                    CachedRigidbody.velocity = new Vector2(CachedRigidbody.velocity.x, 0f);
                    CachedRigidbody.position = new Vector2(CachedRigidbody.position.x, GROUND_Y);
                }
            }
        }
		else if(!photonView.isMine)
		{
			// Non-owned copies that are not running keep their vertical motion but are held still
			// horizontally.
			CachedRigidbody.velocity = new Vector2(0, CachedRigidbody.velocity.y);
		}

        if (!startRunning)
        {
            return;
        }
        else
        {
            // 執行人物模組更新
            PlatformerCharacter2D.MoveTypes moveType = character.Move(1f, slide, jump);
            switch(moveType)
            {
                case PlatformerCharacter2D.MoveTypes.Jump:
                    Attribute.UpdateBuffTrigger(BuffTriggerTypes.OnJump, 1f);
                    break;
                case PlatformerCharacter2D.MoveTypes.DoubleJump:
                    Attribute.UpdateBuffTrigger(BuffTriggerTypes.OnDoubleJump, 1f);
                    Attribute.UpdateBuffTrigger(BuffTriggerTypes.OnLeaveGround, true);
                    break;
            }
            if (moveType == PlatformerCharacter2D.MoveTypes.Slide)
            {
                Attribute.UpdateBuffTrigger(BuffTriggerTypes.OnSlide, true);
                Attribute.UpdateBuffTrigger(BuffTriggerTypes.OnKeepSliding, Time.deltaTime);
            }
            else
            {
                Attribute.UpdateBuffTrigger(BuffTriggerTypes.OnSlide, false);
            }
            // A jump is a one-step request, cleared after each move so it fires only once.
            jump = false;
        }
    }
    /// <summary>
    /// 开始執行
    /// </summary>
    [ContextMenu("StartRunning")]
    public void StartRunning() {
        startRunning = true;
    }
    /// <summary>
    /// 停止執行
    /// </summary>
    [ContextMenu("StopRunning")]
    public void StopRunning()
    {
        startRunning = false;
        // A zero-input move stops the character; any pending jump flag is passed along unchanged.
        character.Move(0f, false, jump);
    }
    /// <summary>
    /// 设置跳起状态, float两段跳.
    /// </summary>
    /// <param name="isJump">If set to <c>true</c> is jump.</param>
    public void Jump(bool isJump) {
        // Disabled players ignore input. Under ControlConfusion, the jump input drives sliding
        // instead, and a release stops the slide.
        if(Attribute.IsDisable)
        {
            return;
        }
        if(!Attribute.ControlConfusion)
        {
			if (isJump)
            {
                Jump();
            }
        }
        else
        {
			SetSlide (isJump);
        }
    }

    [RPC]
    public void Jump()
    {        
		// Used as an RPC: the owner sets its own flag and forwards the call, so other copies jump
		// on their next physics step. Forwarded copies do not resend it.
		jump = true;
        if (photonView.isMine)
        {
            photonView.RPC("Jump", PhotonTargets.Others);
        }
    }
    /// <summary>
    /// 设置滑行状态
    /// </summary>
    /// <param name="isSliding">If set to <c>true</c> is sliding.</param>
    public void Slide(bool isSliding)
    {
        if (Attribute.IsDisable)
        {
            return;
        }
        // Under ControlConfusion, a slide press becomes a jump and a release does nothing.
        if (Attribute.ControlConfusion)
        {
            if (isSliding) Jump();
            return;
        }

		SetSlide (isSliding);
    }

	private void SetSlide (bool isSliding)
	{
		// Only a real change goes through OnSlideChange, which sets slide and drops through the
		// platform. The colliders are then switched here, locally.
		if (slide != isSliding )
        {
			OnSlideChange(isSliding);
        }
        slide = isSliding;
        if (StandCollider)
        {
            StandCollider.enabled = !slide;
        }
        if (SlideCollider)
        {
            SlideCollider.enabled = slide;
        }
        if(slide)
        {
            character.GoDownPlatform();
        }
	}

    [RPC]
    void OnSlideChange(bool isSliding)
    {
        // Runs on the owner via SetSlide and on other copies via the forwarded RPC. It updates
        // only the flag and the platform drop; other copies' colliders are not switched here.
        slide = isSliding;
        if (slide)
        {
            character.GoDownPlatform();
        }

        if (photonView.isMine)
        {
            photonView.RPC("OnSlideChange", PhotonTargets.Others, isSliding);
        }
    }

    void EffectChange(BuffEffect eff, bool buffIsAdd, bool effectExist)
    {
        // Called by PlayerAttribute when a buff is added or removed; buffIsAdd says which, and
        // effectExist whether the effect is now active. It starts or stops the matching gameplay
        // effect, keeps shared buff visuals counted, and finally syncs the disabled state.
        switch (eff.EffectType)
        {
            case BuffEffectTypes.Sprint:
                if (effectExist)
                {
                    character.PlaySpeedBoost();
                    WalkingOnAirFloor = true;
                    GameManager.Instance.MainLevelControl.ShowHighSpeedEffect(true);
                }
                else
                {
                    character.StopSpeedBoost();
                    // The high-speed screen effect is turned off only when HighSprint is not also
                    // running; the HighSprint branch checks Sprint the same way.
                    if (!Attribute.HasBuff(BuffEffectTypes.HighSprint))
                    {
                        GameManager.Instance.MainLevelControl.ShowHighSpeedEffect(false);
                    }
                }
                break;
            case BuffEffectTypes.HighSprint:
                if (effectExist)
                {
                    character.PlayHighSpeedBoost();
                    // The magnet range is stored squared so it can be compared with squared
                    // distances; for example, a range of 3 is stored as 9.
                    MagnetSqrRange = Attribute.CurrentMegnetRange * Attribute.CurrentMegnetRange;
                    WalkingOnAirFloor = true;
                    GameManager.Instance.MainLevelControl.ShowHighSpeedEffect(true);
                }
                else
                {
                    character.StopHighSpeedBoost();
                    if (!Attribute.HasBuff(BuffEffectTypes.Sprint))
                    {
                        GameManager.Instance.MainLevelControl.ShowHighSpeedEffect(false);
                    }
                }
                break;
            case BuffEffectTypes.Magnet:
                if (effectExist)
                {
                    character.MagnetStart();
                    HasMagnet = true;
                    MagnetSqrRange = Attribute.CurrentMegnetRange * Attribute.CurrentMegnetRange;
                }else
                {
                    character.MagnetEnd();
                    HasMagnet = false;
                }
                break;
            case BuffEffectTypes.Enlarge:
                // Enlarge state mirrors effectExist directly. JustGround reads it to shake the
                // camera on landing.
                HasEnlarge = effectExist;
                if (effectExist)
                {
                    character.EnlargeStart(Attribute.SizeChangeValue);
                }
                else
                {
                    character.EnlargeEnd();
                }
                break;
            case BuffEffectTypes.SpecileBackground:
                // The skill background is a local screen effect, so only the owner shows or hides
                // it.
                if (photonView.isMine)
                {
                    if (buffIsAdd)
                    {
                        GameManager.Instance.MainLevelControl.ShowSkillBackground(Attribute.EffectBackgroundID);
                    }
                    else
                    {
                        GameManager.Instance.MainLevelControl.HideSkillBackground();
                    }
                }
                break;
            case BuffEffectTypes.CreateFollowSkillObject:
                // Each follow object gets a fresh caster ID before it is shown.
                CasterIDStep();
                ShowFollowSkillEffectObject(buffIsAdd, eff, m_lastCasterId, PhotonNetwork.time);
                break;
            case BuffEffectTypes.SpeedBonus:

                break;
            case BuffEffectTypes.EncounterCloneBuff:
                if (buffIsAdd)
                {
                    CloneBuffList.Add(eff);
                }
                else
                {
                    CloneBuffList.Remove(eff);
                }
                // The contact trigger is flashed every time an exchange list changes.
                if (OtherPlayerTriggerReceiver)
                {
                    OtherPlayerTriggerReceiver.FlashCollider();
                }
                break;
            case BuffEffectTypes.EncounterShiftBuff:
                if (buffIsAdd)
                {
                    ShiftBuffList.Add(eff);
                }
                else
                {
                    ShiftBuffList.Remove(eff);
                }
                if (OtherPlayerTriggerReceiver)
                {
                    OtherPlayerTriggerReceiver.FlashCollider();
                }
                break;
            case BuffEffectTypes.TimeBomb:
                Skill skill = eff.Source as Skill;
                if (skill != null)
                {
                    // A time bomb joins the shift list when EffectFollow is 2 and the clone list
                    // when it is 3; Contains prevents adding the same buff twice. Any other value
                    // keeps it off both lists.
                    switch (skill.EffectFollow)
                    {
                        case 2:
                            if (buffIsAdd)
                            {
                                if (!ShiftBuffList.Contains(eff))
                                {
                                    ShiftBuffList.Add(eff);
                                }
                            }
                            else
                            {
                                ShiftBuffList.Remove(eff);
                            }
                            break;
                        case 3:
                            if (buffIsAdd)
                            {
                                if (!CloneBuffList.Contains(eff))
                                {
                                    CloneBuffList.Add(eff);
                                }
                            }
                            else
                            {
                                CloneBuffList.Remove(eff);
                            }
                            break;
                    }
                }
                break;
           case BuffEffectTypes.TimeBombExplosion:
                // The explosion visual plays only when the buff is added, at this racer's current
                // position.
                if (!buffIsAdd)
                {
                    break;
                }
                skill = eff.Source as Skill;
                if (skill != null)
                {
                    GameObject obj = GameManager.Instance.MainLevelControl.LoadSkillObject(skill.SkillHitEffect);
                    if (obj)
                    {
                        obj.SetActive(false);
                        obj.transform.position = transform.position;
                        obj.SetActive(true);
                    }
                }
                break;
        }
        // 移除buff
        if (!effectExist)
        {
            switch (eff.EffectType)
            {
                case BuffEffectTypes.MinMagnet:
                    break;
                case BuffEffectTypes.Enlarge:
                case BuffEffectTypes.Sprint:
                case BuffEffectTypes.HighSprint:
                    // When Sprint and HighSprint are both gone, including the case where Enlarge
                    // is the buff that ended, the air floor turns off. Unless Enlarge is still
                    // running, GetInvincible then gives a short flash with the infinity floor on.
                    if (!(Attribute.HasBuff(BuffEffectTypes.Sprint)) && !(Attribute.HasBuff(BuffEffectTypes.HighSprint)))
                    {
                        WalkingOnAirFloor = false;
                        if (!Attribute.HasBuff(BuffEffectTypes.Enlarge))
                        {
                            GetInvincible();
                        }
                    }
                    break;
                case BuffEffectTypes.Transform:

                    break;
            }
        }
        // 效果允许
        if (!string.IsNullOrEmpty(eff.EffectGameObject) && eff.EffectType != BuffEffectTypes.CreateFollowSkillObject)
        {
            EffectInfo<GameObject> buffView;
            if (!continueEffect.TryGetValue(eff.EffectGameObject, out buffView))
            {
                if (buffIsAdd)
                {
                    buffView = new EffectInfo<GameObject>(eff);
                    buffView.displayGO = GameManager.Instance.MainLevelControl.EffectPool.GetGameObjectInstance(eff.EffectGameObject);
                    if (buffView.displayGO)
                    {
                        buffView.displayGO.transform.parent = transform;
                        buffView.displayGO.transform.localPosition = Vector3.zero;
                        buffView.displayGO.transform.localScale = Vector3.one;
                        character.AddAnimator(buffView.displayGO);
                        Skill skill = eff.Source as Skill;
                        if (skill != null)
                        {
                            // For EffectFollow 2 and 3, the visual's collider is hooked to
                            // OtherPlayerEnter with this racer as the target. Touching the visual
                            // therefore counts as touching this racer.
                            switch (skill.EffectFollow)
                            {
                                case 2:
                                case 3:
                                    Collider2D col = buffView.displayGO.GetComponentInChildren<Collider2D>();
                                    if (!col)
                                    {
                                        break;
                                    }
                                    TriggerEnter2DReceiver receiver = col.GetComponentInChildren<TriggerEnter2DReceiver>();
                                    if (!receiver)
                                    {
                                        receiver = col.gameObject.AddComponent<TriggerEnter2DReceiver>();
                                    }
                                    receiver.CallBackTarget = gameObject;
                                    receiver.callBack = OtherPlayerEnter;
                                    break;
                            }
                        }
                    }
                    // The entry is added even if the pool returned nothing, so later adds and
                    // removes still count against this name.
                    continueEffect.Add(eff.EffectGameObject, buffView);
                }
            }
            else
            {
                if (buffIsAdd)
                {
                    buffView.AddRequire(eff);
                }
                else
                {
                    buffView.RemoveRequire(eff);
                    if (!buffView.RequirementExist)
                    {
                        continueEffect.Remove(eff.EffectGameObject);
                        if (buffView.displayGO)
                        {
                            GameManager.Instance.MainLevelControl.EffectPool.RecycleInstance(buffView.displayGO);
                            character.RemoveAnimator(buffView.displayGO);
                            // The receiver is unhooked before the pooled visual is reused, so it
                            // no longer reports to this racer.
                            TriggerEnter2DReceiver receiver = buffView.displayGO.GetComponentInChildren<TriggerEnter2DReceiver>();
                            if (receiver)
                            {
                                receiver.callBack = null;
                                receiver.CallBackTarget = null;
                            }
                        }
                    }
                }
            }
            // The BuffObserver on the visual is given the first buff still requiring it.
            if (buffIsAdd && buffView.displayGO)
            {
                BuffObserver observer = buffView.displayGO.GetComponent<BuffObserver>();
                if (observer)
                {
                    observer.Buff = buffView.GetFirstRequire();
                }
            }
        }

        // Runs after every change, so the character's disabled state follows the attribute.
        character.DisableState(Attribute.IsDisable);
    }

    void BuffEffectTriggered(BuffEffectTypes effectType, float value)
    {
        switch (effectType)
        {
            case BuffEffectTypes.RegenHP:
                HP += value;
                break;
            case BuffEffectTypes.RegHPPercentage:
                // Percentage regeneration scales with max HP; for example, 0.1 with MaxHP 200
                // heals 20.
                HP += MaxHP * value;
                break;
            case BuffEffectTypes.TimeBombExplosion:
            case BuffEffectTypes.Explosion:
                // The shield takes explosion damage first. A shield of 30 hit for 50 drops to -20
                // and 20 reaches HP; hit for 10, it drops to 20 and nothing reaches HP.
                if (Attribute.CurrentShield > 0)
                {
                    Attribute.CurrentShield -= value;
                    value = Mathf.Max(0f, -Attribute.CurrentShield);
                }
                if (value > 0)
                {
                    HP -= value;
                    character.Damaged();
                    if (PlayerDamageCallback != null)
                    {
                        PlayerDamageCallback(this);
                    }
                }
                break;
            case BuffEffectTypes.CommonHPCost:
                // CommonHPCost skips the shield, the damage animation and the damage callback.
                HP -= value;
                break;
        }
    }

    public void GetMagnet()
    {
        Attribute.GainMagnet();
    }

    public void GetSpeedBoostItem()
    {
        Attribute.GainSprint();
    }

    public void GetEnlargeItem()
    {
        Attribute.GainEnlarge();
    }

    public void GainHighSprint()
    {
        Attribute.GainHighSprint();
    }

    /// <summary>
    /// Briefly protects the racer: turns the infinity floor on and flashes the character with an
    /// argument of 3.
    /// </summary>
    public void GetInvincible()
    {
        GameManager.Instance.MainLevelControl.TriggerInfinityFloor(true);
        character.Flash(3);
    }

    #region beging bumped
    public void Bumped(GameObject target)
    {
        // Handles contact with an obstacle. It counts only if the two centers are no farther apart
        // than the sum of both bounds' diagonals, using the slide or stand collider to match the
        // current pose.
        float dis = Vector3.Distance(target.transform.position, transform.position);
        float touchDistance = slide ? SlideCollider.bounds.size.magnitude : StandCollider.bounds.size.magnitude;
        if (target.GetComponent<Collider2D>())
        {
            touchDistance += target.GetComponent<Collider2D>().bounds.size.magnitude;
        }
        if (dis > touchDistance)
        {
            return;
        }
        // The obstacle-touch trigger fires before the invincibility check, so touch-based buffs
        // still run while the racer is protected.
        Attribute.UpdateBuffTrigger(BuffTriggerTypes.OnTouchObstacle, 1f);

        if (Attribute.HasBuff(BuffEffectTypes.ObstacleInvincible))
        {
            return;
        }
        // Damage is 1 unless the level has an NPC; then GameFormula computes it from the NPC's
        // level and attack against this racer's level and defense. Attribute.Bumped may change the
        // value and decides the outcome.
        float damageValue = 1;
        if (GameManager.Instance.MainLevelControl && GameManager.Instance.MainLevelControl.npc != null)
        {
            damageValue = GameFormula.DamagValue(GameManager.Instance.MainLevelControl.npc.MobLV,
                        GameManager.Instance.MainLevelControl.npc.Atk,
                        Attribute.CharaLV,
                        (uint)Attribute.Def);
        }
        BumpedResultType result = Attribute.Bumped(ref damageValue);
        if (result == BumpedResultType.Damage)
        {
            // Same shield rule as explosions: a shield of 5 hit for 8 leaves 3 for HP.
            if (Attribute.CurrentShield > 0)
            {
                Attribute.CurrentShield -= damageValue;
                damageValue = Mathf.Max(0f, -Attribute.CurrentShield);
            }
            character.Damaged();
            HP -= damageValue;
            if (PlayerDamageCallback != null)
            {
                PlayerDamageCallback(this);
            }
        }
        else if (result == BumpedResultType.Destroy || result == BumpedResultType.BumpAway)
        {
            // A destroyed or bumped obstacle is knocked away. Its colliders turn off, a rigidbody
            // is added if needed, and it gets an impulse of six times (horizontal speed, random up
            // to 0.8 of it upward); it is destroyed after 2 s. For example, speed 5 gives a force
            // of (30, 0 to 24).
            ObstacleRoot oRoot = target.GetComponent<ObstacleRoot>();
            if (oRoot != null && oRoot.Root != null)
            {
                GameObject objRoot = oRoot.Root;
                Collider2D[] cols = objRoot.GetComponentsInChildren<Collider2D>(true);
                var colLen = cols.Length;
                for (int i = 0; i < colLen; i++)
                {
                    cols[i].enabled = false;
                }
                Rigidbody2D rigi = objRoot.GetComponent<Rigidbody2D>();
                if (rigi == null)
                {
                    rigi = objRoot.AddComponent<Rigidbody2D>();
                }
                rigi.gravityScale = 0.5f;
                rigi.AddForceAtPosition(new Vector2(CachedRigidbody.velocity.x, UnityEngine.Random.Range(0f, CachedRigidbody.velocity.x * 0.8f)) * 6, transform.position, ForceMode2D.Impulse);
                Destroy(objRoot, 2f);
            }
        }
    }
    #endregion

    // 玩家死掉啦

    [RPC]
    public void Dead(bool reviveAtTop)
    {
        // Used as an RPC, run first on the owner and then on the others. Every copy stops, freezes
        // physics and clears buffs removed on death. Only the owner plays the death animation,
        // informs the dead callback and forwards the call.
        petAttackEnd = 0;
        StopRunning();
        isDead = true;
        CachedRigidbody.isKinematic = true;
        Attribute.RemoveBuff_DeadEvent();
        if (photonView.isMine)
        {
            character.Dead();
            if (PlayerDeadCallback != null)
            {
                PlayerDeadCallback(this, reviveAtTop);
            }
            photonView.RPC("Dead", PhotonTargets.Others, reviveAtTop);
        }
    }

    [ContextMenu("Revive")]
    [RPC]
    public void Revive(Vector3 respawnPosition)
    {
        // Every copy counts revives, so Revivable agrees across clients.
        ReviveTimes++;

        character.Revive();

        isDead = false;

        // Placed before physics is re-enabled, so the body starts from the respawn point.
        CachedRigidbody.position = respawnPosition;
        CachedRigidbody.isKinematic = false;

        if (photonView.isMine)
        {
            // Revive HP is a flat amount plus a share of max HP, for example 20 + 200 * 0.25 = 70.
            // It is set through the HP property, which only the owner applies.
            HP = Attribute.ReviveHP + Attribute.HP * Attribute.ReviveHPRate;
            photonView.RPC("Revive", PhotonTargets.Others, respawnPosition);
        }
    }
    #region revive

    [RPC]
    public void OnReviveStartRunning()
    {
        // Used as an RPC after revival: the racer runs again, the background scrolls and the racer
        // is briefly protected. The owner forwards the call.
        StartRunning();
        UnitySingleton<BackgroundManager>.Instance.StartScroll();
        GetInvincible();

        if (photonView.isMine)
        {
            photonView.RPC("OnReviveStartRunning", PhotonTargets.Others);
        }
    }
    #endregion endof oncevive



    public void JustGround()
    {
        // Called when the character lands. An enlarged racer shakes the camera, and the
        // leave-ground trigger is cleared.
        if (HasEnlarge)
        {
            GameManager.Instance.MainLevelControl.LevelCamera.Shake();
        }
        Attribute.UpdateBuffTrigger(BuffTriggerTypes.OnLeaveGround, false);
    }

    /// <summary>
    /// 萌物攻擊
    /// attackType 1的時候 是攻撃前方的敌人
    /// attackType 2的時候, 攻击身后的敌人
    /// attackType 3 全方位攻击
    /// </summary>
    /// <param name="attackType">Attack type.</param>
    public void PetAttack(int attackType)
    {
        // Needs an enemy and an attack type from 1 to 3, which indexes PetAttackEffect and
        // PetCastEffect at type - 1.
        if (GameManager.Instance.MainLevelControl.Enemy == null)
        {
            return;
        }
        if (attackType < 1 || attackType > 3)
        {
            return;
        }
        GameObject obj = null;
        if (GameManager.Instance.MainLevelControl.EffectPool)
        {
            obj = GameManager.Instance.MainLevelControl.EffectPool.GetGameObjectInstance(Attribute.PetAttackEffect[attackType - 1]);
        }
        if (!obj)
        {
            return;
        }
        Projectile proj = obj.GetComponent<Projectile>();
        if (!proj)
        {
            // A pooled object without a Projectile component gets one, so any effect can be
            // launched.
            proj = obj.AddComponent<Projectile>();
        }
        if (proj.DurationType == DurationTypes.SpeedAdd)
        {
            // SpeedAdd projectiles move at least 2 units per second faster than the racer.
            proj.moveSpeed = Mathf.Max(proj.moveSpeed, Speed + 2f);
        }
        obj.layer = 13;
        proj.intTag = attackType;
        if (petPOSTrans)
        {// 绕着身体走, 最后攻击

            // The cast effect for this type is shown only if it is not already active; every
            // type's effect is hidden first.
            if (!petCastEffect[attackType - 1] || !petCastEffect[attackType - 1].activeSelf)
            {
                // 停止其他的effect
                for (int i = 0; i < petCastEffect.Length; i++)
                {
                    if (petCastEffect[i])
                        petCastEffect[i].SetActive(false);
                }
                if (!petCastEffect[attackType - 1])
                {
                    int effectIndex = attackType - 1;
                    petCastEffect[effectIndex] = GameManager.Instance.MainLevelControl.EffectPool.GetGameObjectInstance(Attribute.PetCastEffect[effectIndex]);
                    if (petCastEffect[effectIndex])
                    {
                        Vector3 pScale = petCastEffect[effectIndex].transform.localScale;
                        petCastEffect[effectIndex].transform.parent = petPOSTrans;
                        petCastEffect[effectIndex].transform.localScale = pScale;
                        petCastEffect[effectIndex].transform.localPosition = Vector3.zero;
                        petCastEffect[effectIndex].SetActive(true);
                    }
                }
                else
                {
                    petCastEffect[attackType - 1].SetActive(true);
                }
            }
            // With an anchor, the projectile starts from the pet's position; otherwise it starts
            // from the racer.
            proj.StartMove(petPOSTrans.position, GameManager.Instance.MainLevelControl.Enemy, 
                true, GameManager.Instance.MainLevelControl.ProjectileObjectFinished);
        }
        else
        {// 直接攻擊
            proj.StartMove(transform.position, GameManager.Instance.MainLevelControl.Enemy, 
                true, GameManager.Instance.MainLevelControl.ProjectileObjectFinished);
        }
        // Removing before adding keeps PetAttackUpdate in the chain exactly once, however many
        // attacks are made.
        updateAction -= PetAttackUpdate;
        updateAction += PetAttackUpdate;
        // A new attack inside a running window keeps the lift progress; only after the window has
        // ended does the lift restart from 0. Each attack sets the window to end one second from
        // now.
        if (petAttackEnd < Time.time)
        {
            petAttackTimer = 0;
        }
        petAttackEnd = Time.time + 1.0f;
        character.PetAttack(true);
    }
    /// <summary>
    /// 更新缓冲区.
    /// </summary>
    /// <param name="type">Type.</param>
    /// <param name="value">Value.</param>
    public void UpdateBuffer(LastingTypes type, float value)
    {
        Attribute.UpdateBuff(type, value);
    }

    public void CharaAttack(int attackType)
    {
        // Shows the character cast effect for type 1 to 3 and hides the others. Each type's
        // instance is taken from the pool once and then reused.
        if (attackType < 1 || attackType > 3)
        {
            return;
        }
        // 停止其他的effect
        for (int i = 0; i < charaCastEffect.Length; i++)
        {
            if (charaCastEffect[i])
                charaCastEffect[i].SetActive(false);
        }
        if (!charaCastEffect[attackType - 1])
        {
            int effectIndex = attackType - 1;
            charaCastEffect[effectIndex] = GameManager.Instance.MainLevelControl.EffectPool.
                GetGameObjectInstance(Attribute.CharaCastEffect[effectIndex]);
            if (charaCastEffect[effectIndex])
            {
                Vector3 pScale = charaCastEffect[effectIndex].transform.localScale;
                charaCastEffect[effectIndex].transform.parent = transform;
                charaCastEffect[effectIndex].transform.localScale = pScale;
                charaCastEffect[effectIndex].transform.localPosition = Vector3.zero;
                charaCastEffect[effectIndex].SetActive(true);
            }
        }
        else
        {
            charaCastEffect[attackType - 1].SetActive(true);
        }
    }

    /// <summary>
    /// 停止角色攻撃
    /// </summary>
    public void CharaStopAttack()
    {
        for (int i = 0; i < charaCastEffect.Length; i++)
        {
            if (charaCastEffect[i])
                charaCastEffect[i].SetActive(false);
        }
    }

    public void AuraEffect(Aura aura)
    {
        _attribute.AddAuraEffect(aura);
    }

    public void ClearAuraEffect(Aura aura)
    {
        _attribute.RemoveAuraEffect(aura);
    }

    private void CasterIDStep()
    {
        // Example: ID 3 and a last caster ID of 30005 give 30006, and a start value of 0 gives
        // 30001. A value received from another player, such as 50007, continues at 30008. The
        // counter wraps from 9999 back to 0 within the block.
        m_lastCasterId = ID * CasterIDMask + (m_lastCasterId + 1) % CasterIDMask;
    }

    void OnSkillTrigger(Skill sk)
    {
        // Owner-only handler for skills fired by the attribute. It picks a target by move type and
        // sends PlaySkill to every client, including this one.
        if (!photonView.isMine)
        {
            return;
        }
        CasterIDStep();

        int targetID = 0;
        int attackerID = ID;

        switch (sk.SkillMoveType)
        {
            // Move type 4 targets the nearest other player not yet at the goal and not behind this
            // racer in x. With no such player the target ID stays 0.
            case 4:
                // 锁定目标 最近的玩家
                {
                    float distance = float.MaxValue;
                    PlayerControl target = null;
                    foreach (PlayerControl player in MultiplayerManager.NetworkPlayers)
                    {
                        if (player == this)
                        {
                            continue;
                        }
                        if (player.HasReachedGoal)
                        {
                            continue;
                        }
                        if (player.transform.position.x < transform.position.x)
                        {
                            continue;
                        }
                        float playerDistance = Vector3.Distance(player.transform.position, this.transform.position);
                        if (distance > playerDistance)
                        {
                            target = player;
                            distance = playerDistance;
                        }
                    }

                    targetID = target == null ? 0 : target.ID;
                }
                break;
            // Types 8 and 9 target the other player furthest right among those not at the goal.
            // The search starts at x 0, so only players with x above 0 can be picked.
            case 8:
            case 9:
                // 锁定目标 最前方的玩家
                {
                    PlayerControl target = null;
                    float playerX = 0;
                    foreach (PlayerControl player in MultiplayerManager.NetworkPlayers)
                    {
                        if (player == this)
                        {
                            continue;
                        }
                        if (player.HasReachedGoal)
                        {
                            continue;
                        }
                        if (player.transform.position.x > playerX)
                        {
                            target = player;
                            playerX = player.transform.position.x;
                        }
                    }
                    targetID = target == null ? 0 : target.ID;
                }
                break;
        }
        // Position, caster ID, attacker and target travel with the call, so every client spawns
        // the same objects.
        photonView.RPC("PlaySkill", PhotonTargets.All, (int)sk.ID, transform.position, m_lastCasterId, attackerID, targetID);
    }

    [RPC]
    void PlaySkill(int skillID, Vector3 startPosition, int casterID, int attackerID, int targetID, PhotonMessageInfo info)
    {
        // Uses the send time when it is available, and Time.time in offline mode.
        double timestamp = PhotonNetwork.time;
        if (info != null)
        {
            timestamp = info.timestamp;
        }
        if (PhotonNetwork.offlineMode)
        {
            timestamp = Time.time;
        }
        // Skills are cached per ID in usedSkill with this racer as caster, so repeated casts reuse
        // the same Skill.
        Skill sk = usedSkill.Find((Skill skill) => { return skill.ID == skillID; });
        if (sk == null)
        {
            sk = new Skill((ushort)skillID);
            sk.Caster = this;
            usedSkill.Add(sk);
        }
        m_lastCasterId = casterID;
        // The owner already triggered the skill locally. Other copies trigger it with an offset of
        // send time minus now, which is zero or negative for calls sent earlier.
        if (!photonView.isMine)
        {
            Attribute.TriggerSkill(sk, (float)(timestamp - PhotonNetwork.time));
        }
        // Move types: 2 shows the effect on the caster; 5 on every other player; 7 gives every
        // other player the Other buff but shows the visual only for the local player; 3 drops a
        // carrier at the caster; 4, 6 and 8 launch a projectile; 9 affects only the chosen target.
        // Follow effects are added as buffs instead of spawned objects.
        switch (sk.SkillMoveType)
        {
            case 2:
                if (string.IsNullOrEmpty(sk.SkillGameObject))
                {
                    return;
                }
                if (!sk.IsFollowEffect)
                {
                    ShowSkillEffectObject(sk, gameObject, m_lastCasterId, timestamp);
                }
                break;
            case 5:
                if (string.IsNullOrEmpty(sk.SkillGameObject))
                {
                    return;
                }
                if (sk.IsFollowEffect)
                {
                    foreach (PlayerControl player in MultiplayerManager.NetworkPlayers)
                    {
                        if (player == this)
                        {
                            continue;
                        }
                        player.Attribute.AddBuff(sk.GetSkillObjectEffect());
                    }
                }
                else
                {
                    foreach (PlayerControl player in MultiplayerManager.NetworkPlayers)
                    {
                        if (player == this)
                        {
                            continue;
                        }
                        ShowSkillEffectObject(sk, player.gameObject, m_lastCasterId, timestamp);
                    }
                }
                break;
            case 7:
                if (string.IsNullOrEmpty(sk.SkillGameObject))
                {
                    return;
                }
                if (sk.IsFollowEffect)
                {
                    foreach (PlayerControl player in MultiplayerManager.NetworkPlayers)
                    {
                        if (player == this)
                        {
                            continue;
                        }
                        player.Attribute.AddBuff(sk.GetBuffEffect(EffectTargetTypes.Other));
                        if (player != MultiplayerManager.Instance.MyPlayer)
                        {
                            continue;
                        }
                        player.Attribute.AddBuff(sk.GetSkillObjectEffect());
                    }
                }
                else
                {
                    foreach (PlayerControl player in MultiplayerManager.NetworkPlayers)
                    {
                        if (player == this)
                        {
                            continue;
                        }
                        player.Attribute.AddBuff(sk.GetBuffEffect(EffectTargetTypes.Other));
                        if (player != MultiplayerManager.Instance.MyPlayer)
                        {
                            continue;
                        }
                        ShowSkillEffectObject(sk, player.gameObject, m_lastCasterId, timestamp);
                    }
                }

                break;
            case 3:
                //预设道具类型 WaitingProp
                GameObject go = GameManager.Instance.MainLevelControl.LoadSkillObject(sk.SkillGameObject);
                if (go)
                {
                    go.layer = 13;
                    go.SetActive(false);
                    go.transform.position = transform.position;
                    go.SetActive(true);
                    SkillCarrier carrier = go.GetComponent<SkillCarrier>();
                    if (carrier)
                    {
                        carrier.CarrySkill = sk;
                        carrier.SetSkillCarrierID(m_lastCasterId);
                        LevelControl.AllSkillCarriers.Add(carrier);
                    }
                }
                break;
            case 4:
            case 6:
            case 8:
                //预设道具类型PropProgram
                go = GameManager.Instance.MainLevelControl.LoadSkillObject(sk.SkillGameObject);
                if (go)
                {
                    go.layer = 13;
                    // 投影类型实体
                    Projectile prog = go.GetComponent<Projectile>();
                    // The target is looked up by ID; an ID of 0, or one not in the list, leaves it
                    // null.
                    PlayerControl target = MultiplayerManager.NetworkPlayers.Find((PlayerControl targetPlayer) =>
                    {
                        return targetPlayer.ID == targetID;
                    });
                    if (prog)
                    {
                        prog.CarrySkill = sk;
                        prog.SetSkillCarrierID(m_lastCasterId);
                        prog.SetAttackerID(attackerID);
                        prog.SetCreationTime(timestamp);
                        if (target)
                        {
                            prog.StartMove(startPosition, target.gameObject, true, GameManager.Instance.MainLevelControl.OnProjectileFinished);
                        }
                        else
                        {
                            // Without a target, the projectile flies right. SpeedSynced ones
                            // travel moveSpeed * 3 and are destroyed after 3 s; others travel 10
                            // units and live for their duration.
                            if (prog.DurationType == DurationTypes.SpeedSynced)
                            {
                                Destroy(prog.gameObject, 3);
                                prog.StartMove(startPosition, startPosition + Vector3.right * prog.moveSpeed * 3, GameManager.Instance.MainLevelControl.OnProjectileFinished);
                            }
                            else
                            {
                                Destroy(prog.gameObject, prog.duration);
                                prog.StartMove(startPosition, startPosition + Vector3.right * 10, GameManager.Instance.MainLevelControl.OnProjectileFinished);
                            }
                        }
                        // Every spawned carrier is listed, so OnSkillCarrierHit can find it by ID.
                        LevelControl.AllSkillCarriers.Add(prog);
                    }
                }

                break;
            case 9:
                if (string.IsNullOrEmpty(sk.SkillGameObject))
                {
                    return;
                }
                PlayerControl tg = MultiplayerManager.NetworkPlayers.Find((PlayerControl targetPlayer) =>
                {
                    return targetPlayer.ID == targetID;
                });
                if (tg)
                {
                    if (sk.IsFollowEffect)
                    {
                        tg.Attribute.AddBuff(sk.GetSkillObjectEffect());
                    }
                    else
                    {
                        ShowSkillEffectObject(sk, tg.gameObject, m_lastCasterId, timestamp);
                    }
                }
                break;
        }
    }

    public void ShowFollowSkillEffectObject(bool isShow, BuffEffect buff, int castID, double timestamp)
    {
        // Shows or hides the follow object of a CreateFollowSkillObject buff. One object is kept
        // per effect name and caster, counting the buffs that need it. While any remain it tracks
        // this racer; otherwise it stops playing.
        if (buff.EffectType != BuffEffectTypes.CreateFollowSkillObject)
        {
            return;
        }

        long buffHashCode = 0;
        if (buff.EffectGameObject != null)
        {
            // Key layout: the effect-name hash is shifted into the upper 32 bits and the caster
            // hash goes in the lower 32. The uint cast stops a negative caster hash from filling
            // the upper bits with ones.
            buffHashCode = ((long)buff.EffectGameObject.GetHashCode()) << 32;
        }
        if (buff.Source is Skill)
        {
            Skill skill = buff.Source as Skill;
            if (skill.Caster != null)
            {
                buffHashCode |= (uint)skill.Caster.GetHashCode();
            }
        }

        EffectInfo<SkillObject> skillView;
        // A missing entry, or one whose object was destroyed, is rebuilt, but only when showing.
        if (!SkillEffectObjects.TryGetValue(buffHashCode, out skillView) || !skillView.displayGO)
        {
            if (!isShow)
            {
                return;
            }
            GameObject go = GameManager.Instance.MainLevelControl.LoadSkillObject(buff.EffectGameObject);
            if (!go)
            {
                return;
            }
            SkillObject skillObject = go.GetComponent<SkillObject>();
            if (!skillObject)
            {
                if (buff.EffectType == BuffEffectTypes.CreateFollowSkillObject)
                {
                    skillObject = go.AddComponent<SkillObject>();
                }
                else
                {
                    Rigidbody2D rigidBody2d = go.GetComponent<Rigidbody2D>();
                    if (!rigidBody2d)
                    {
                        rigidBody2d = go.AddComponent<Rigidbody2D>();
                        rigidBody2d.isKinematic = true;
                    }

                    if (!go.GetComponent<Collider2D>())
                    {
                        BoxCollider2D _boxCollider = go.AddComponent<BoxCollider2D>();
                        Bounds _renderBound = HelpMathTool.GetWorldRenderBound(go);
                        _boxCollider.offset = go.transform.InverseTransformPoint(_renderBound.center);
                        _boxCollider.size = new Vector2(_renderBound.size.x / go.transform.lossyScale.x, _renderBound.size.y / go.transform.lossyScale.y);
                    }

                    skillObject = go.AddComponent<FunctionalSkillObject>();
                    (skillObject as FunctionalSkillObject).FunctionType = FunctionalSkillObject.FunctionTypes.DestroyObstacle;
                }
            }
            // The carrier is tagged with the given caster ID and listed, so hits can be matched
            // back to it.
            SkillCarrier carrier = skillObject.GetComponent<SkillCarrier>();
            if (carrier)
            {
                carrier.CarrySkill = buff.Source as Skill;
                carrier.SetSkillCarrierID(castID);
                if (carrier is Projectile)
                {
                    (carrier as Projectile).SetCreationTime(timestamp);
                }
                LevelControl.AllSkillCarriers.Add(carrier);
            }

            // An existing entry keeps its requirement count and just receives the new object.
            if (skillView == null)
            {
                skillView = new EffectInfo<SkillObject>(buff);
                SkillEffectObjects.Add(buffHashCode, skillView);
            }
            skillView.displayGO = skillObject;
            // Kept inactive until StartPlay below.
            skillObject.gameObject.SetActive(false);
        }
        if (isShow)
        {
            skillView.AddRequire(buff);
        }
        else
        {
            skillView.RemoveRequire(buff);
        }

        if (skillView.RequirementExist)
        {
            skillView.displayGO.Target = gameObject;
            skillView.displayGO.TrackingTarget = true;
            // Offset from the racer by EffectValue1 horizontally and by EffectValue2 from a fixed
            // base height.
            skillView.displayGO.RelativeX = 0 + buff.EffectValue1;
            skillView.displayGO.transform.position = new Vector3(transform.position.x + buff.EffectValue1, -0.73f + buff.EffectValue2, 1f);
            skillView.displayGO.CarrySkill = buff.Source as Skill;
            skillView.displayGO.TargetPlayerID = ID;
            skillView.displayGO.StartPlay();
        }
        else
        {
            skillView.displayGO.StopPlay();
        }
    }


    public void ShowSkillEffectObject(Skill skill, GameObject target, int castID, double timestamp)
    {
        // Spawns a skill's object at the target, offset by SkillMoveTypevalue01 horizontally and
        // SkillMoveTypevalue02 from a fixed base height, and registers its carrier.
        GameObject go = GameManager.Instance.MainLevelControl.LoadSkillObject(skill.SkillGameObject);
        if (go)
        {
            SkillCarrier carrier = go.GetComponent<SkillCarrier>();
            if (carrier)
            {
                carrier.CarrySkill = skill;
                carrier.SetSkillCarrierID(m_lastCasterId);
                if (carrier is Projectile)
                {
                    (carrier as Projectile).SetCreationTime(timestamp);
                }
                LevelControl.AllSkillCarriers.Add(carrier);
            }
            // Deactivated before moving and reactivated after, so its enable logic runs again at
            // the new spot.
            go.SetActive(false);
            go.transform.position = new Vector3(target.transform.position.x + skill.SkillMoveTypevalue01, -0.73f + skill.SkillMoveTypevalue02, 1f);
            go.SetActive(true);
        }
    }

    [RPC]
    void OnSkillCarrierHit(int skillCarrierId, int attackerId, int victimId, float damage)
    {
        // Used as an RPC on the victim's copies. It applies the carrier's Other buff unless the
        // victim has reached the goal, plays the hit effect for 3 s and removes the carrier. The
        // owner forwards the call.
        SkillCarrier skillCarrier = LevelControl.AllSkillCarriers.Find((SkillCarrier carrier) =>
        {
            return carrier.ID == skillCarrierId;
        });

        if (skillCarrier)
        {
            if (!hasReachedGoal)
            {
                Attribute.AddBuff(skillCarrier.CarrySkill.GetBuffEffect(EffectTargetTypes.Other));
            }
            GameObject go = GameManager.Instance.MainLevelControl.LoadSkillObject(skillCarrier.CarrySkill.SkillHitEffect);
            if (go)
            {
                go.SetActive(false);
                go.transform.position = transform.position;
                go.SetActive(true);
                Destroy(go, 3);
            }
            LevelControl.AllSkillCarriers.Remove(skillCarrier);
            Destroy(skillCarrier.gameObject);
        }
        // PhotonNetwork.player.ID is the local client's ID, so only the attacker's client counts
        // the damage and points its mini camera at the victim.
        if (!hasReachedGoal && PhotonNetwork.player.ID == attackerId)
        {
            GameManager.Instance.MainLevelControl.CountMyDamageToOthers(damage);
            PlayerControl player = MultiplayerManager.NetworkPlayers.Find((PlayerControl networkPlayer) =>
            {
                return networkPlayer.ID == victimId;
            });
            if(player != null)
            {
                GameManager.Instance.MainLevelControl.SetMiniCamera(player);
            }
        }

        if (photonView.isMine)
        {
            photonView.RPC("OnSkillCarrierHit", PhotonTargets.Others, skillCarrierId, attackerId, victimId, damage);
        }

    }

    public void ReachedGoal()
    {
        hasReachedGoal = true;
    }

    public void HitBySkillCarrier(SkillCarrier skillCarrier)
    {
        // Owner-only: works out the damage value counted for the attacker and passes the hit on to
        // OnSkillCarrierHit.
        if (!photonView.isMine)
        {
            return;
        }

        float damageValue = skillCarrier.CarrySkill.SkillValue01_1;
        // For explosions, the shield's share is taken off and the rest is capped at current HP.
        // Shield 30, hit 50 and HP 15 give min(15, 20) = 15. Other types count the full value, and
        // the shield is not changed here.
        if (skillCarrier.CarrySkill.EffectType == BuffEffectTypes.Explosion || skillCarrier.CarrySkill.EffectType == BuffEffectTypes.TimeBombExplosion)
        {
            float shieldLeft = Attribute.CurrentShield;
            if (shieldLeft > 0)
            {
                shieldLeft -= skillCarrier.CarrySkill.SkillValue01_1;
                damageValue = Mathf.Max(0f, -shieldLeft);
            }
            if (damageValue > 0)
            {
                damageValue = Math.Min(_hp, damageValue);
            }
        }
        OnSkillCarrierHit(skillCarrier.ID, skillCarrier.AttackerID, ID, damageValue);

    }

    public void HitBySkill(Skill skill)
    {
        // Applies a direct skill hit. It adds the skill's Other buff and computes the counted
        // damage the same way as HitBySkillCarrier. The damage is counted if the local client is
        // the attacker, and the owner forwards the hit by ID.
        if (skill == null)
        {
            return;
        }
        // Attacker ID stays 0 when the caster is not a PlayerControl.
        int attackerID = 0;
        if (skill.Caster is PlayerControl)
        {
            attackerID = (skill.Caster as PlayerControl).ID;
        }

        Attribute.AddBuff(skill.GetBuffEffect(EffectTargetTypes.Other));
        float damageValue = skill.SkillValue01_1;
        if (skill.EffectType == BuffEffectTypes.Explosion || skill.EffectType == BuffEffectTypes.TimeBombExplosion)
        {
            float shieldLeft = Attribute.CurrentShield;
            if (shieldLeft > 0)
            {
                shieldLeft -= skill.SkillValue01_1;
                damageValue = Mathf.Max(0f, -shieldLeft);
            }
            if (damageValue > 0)
            {
                damageValue = Math.Min(_hp, damageValue);
            }
        }
        if (PhotonNetwork.player.ID == attackerID)
        {
            GameManager.Instance.MainLevelControl.CountMyDamageToOthers(damageValue);
        }

        if (photonView.isMine)
        {
            photonView.RPC("HitBySkill", PhotonTargets.Others, (int)skill.ID, attackerID, ID);
        }
    }

    [RPC]
    public void HitBySkill(int ID, int attackerId, int victimId)
    {
        // RPC receiver: rebuilds the skill from its ID, with the caster found by attacker ID, and
        // points the attacker's mini camera at the victim. It then applies the hit; on non-owners
        // the forward inside HitBySkill does not fire again.
        Skill skill = new Skill((ushort)ID);
        skill.Caster = MultiplayerManager.NetworkPlayers.Find((PlayerControl player) =>
        {
            return player.ID == attackerId;
        });
        if (PhotonNetwork.player.ID == attackerId)
        {
            PlayerControl player = MultiplayerManager.NetworkPlayers.Find((PlayerControl networkPlayer) =>
            {
                return networkPlayer.ID == victimId;
            });
            if (player != null)
            {
                GameManager.Instance.MainLevelControl.SetMiniCamera(player);
            }
        }
        HitBySkill(skill);
    }

    public void RegisterDamageCallBack(Action<PlayerControl> callback)
    {
        // Removing first means registering twice still leaves a single entry.
        PlayerDamageCallback -= callback;
        PlayerDamageCallback += callback;
    }

    public void UnregisterDamageCallBack(Action<PlayerControl> callback)
    {
        PlayerDamageCallback -= callback;
    }

    public void RegisterDeadCallBack(Action<PlayerControl, bool> callback)
    {
        PlayerDeadCallback -= callback;
        PlayerDeadCallback += callback;
    }

    public void UnregisterDeadCallBack(Action<PlayerControl, bool> callback)
    {
        PlayerDeadCallback -= callback;
    }

    private void OnDestroy()
    {
        if (Attribute != null)
        {
            Attribute.UnregeisterEffectChange(EffectChange);
            Attribute.UnregeisterBuffEffectTriggered(BuffEffectTriggered);
            // The skill callback is cleared only if it still points at this handler.
            if (Attribute.SkillTriggerCallback == (Action<Skill>)OnSkillTrigger) Attribute.SkillTriggerCallback = null;
        }
    }

    public void OnDrawGizmos()
    {
        if (HasMagnet)
        {
            // Editor view of the magnet; the sphere uses the unsquared range.
            Gizmos.color = new Color(0f, 0f, 0.5f, 0.5f);
            Gizmos.DrawSphere(GetComponent<Collider2D>().bounds.center, Attribute.CurrentMegnetRange);
        }
    }
    public void GainENBoost(float baseValue, Energyboost.ValueTypes type)
    {
        // Value type: (base + bonus) * (1 + rate); for example, 20, 5 and 0.2 heal 30. Otherwise
        // the base is first taken as a share of max HP: 0.1 of 200 is 20, which then also heals
        // 30.
        if (type == Energyboost.ValueTypes.Value)
        {
            HP += (baseValue + Attribute.HPRestoreBonus) * (1 + Attribute.HPRestoreBonusRate);
        }
        else
        {
            float restoreValue = baseValue * MaxHP;
            HP += (restoreValue + Attribute.HPRestoreBonus) * (1 + Attribute.HPRestoreBonusRate);
        }
    }

    public void SetRandomBoxSkill(ushort skillID)
    {
        Skill sk = new Skill(skillID);
        // If the constructed skill's ID differs from the requested one, the ID was not accepted
        // and the current skill is kept.
        if (sk.ID != skillID)
        {
            return;
        }
        RandomBoxSkill = sk;
        RandomBoxSkill.Caster = this;
    }

    public void UseRandomBoxSkill()
    {
        if (IsDead || Attribute.IsDisable)
        {
            return;
        }
        Attribute.TriggerSkill(RandomBoxSkill);
        // The random-box skill is one-shot and cleared after use.
        RandomBoxSkill = null;
    }

    public void SetExtraItemSkill(ushort skillID)
    {
        Skill sk = new Skill(skillID);
        if (sk.ID != skillID)
        {
            return;
        }
        ExtraItemSkill = sk;
        ExtraItemSkill.Caster = this;
    }

    public void UseExtraItemSkill()
    {
        if (IsDead || Attribute.IsDisable)
        {
            return;
        }

        // Unlike the random-box skill, the extra item skill is kept after use.
        Attribute.TriggerSkill(ExtraItemSkill);
    }

    public void UsePetSkill(int index)
    {
        // Fires only for an existing pet skill index with enough orbs, and that slot's count
        // resets to 0.
        if (index >= 0 && index < Attribute.petSkills.Length && GainOrbCounts[index] >= Attribute.PetSkillChargeRequireOrbs)
        {
            GainOrbCounts[index] = 0;
            Attribute.TriggerSkill(Attribute.petSkills[index]);
        }
    }

    public void UseSkill(ushort skillID)
    {
        Skill sk = new Skill(skillID);
        if (sk.ID != skillID)
        {
            return;
        }
        Attribute.TriggerSkill(sk);
    }

    public void SetInfiniteRevive()
    {
        // Adds two permanent buffs with no source: a ReviveHPModify with an infinite value and a
        // MaxRevive. What they change is decided by PlayerAttribute.
        Attribute.AddBuff(new BuffEffect(null, BuffEffectTypes.ReviveHPModify, false, float.PositiveInfinity, 0, LastingTypes.Forever, 0));
        Attribute.AddBuff(new BuffEffect(null, BuffEffectTypes.MaxRevive, false, 2, 1, LastingTypes.Forever, 0));
    }

    void OtherPlayerEnter(TriggerEnter2DReceiver receiver, Collider2D collider)
    {
        // Owner-only contact handler for other racers or their follow visuals. Colliders on layer
        // 10 are ignored.
        if (collider.gameObject.layer == 10)
        {
            return;
        }
        if (!photonView.isMine)
        {
            return;
        }
        PlayerControl player = collider.GetComponent<PlayerControl>();
        if (!player)
        {
            // A hit on a follow visual resolves to its owner through CallBackTarget.
            TriggerEnter2DReceiver colliderReceiver = collider.GetComponent<TriggerEnter2DReceiver>();
            if (colliderReceiver && colliderReceiver.CallBackTarget)
            {
                player = colliderReceiver.CallBackTarget.GetComponent<PlayerControl>();
            }
        }

        if (player)
        {
            // Only the racer with the lower ID handles a contact, so each pair is exchanged once;
            // for example, with IDs 2 and 5 only 2 sends.
            if (ID >= player.ID)
            {
                return;
            }
            // Nothing is exchanged when neither side has shift or clone buffs.
            if (ShiftBuffList.Count == 0 && CloneBuffList.Count == 0 && player.ShiftBuffList.Count ==0 && player.CloneBuffList.Count == 0)
            {
                return;
            }
            double nextEffectTime = 0;
            // Per-player throttle: a contact within PlayerEncounterInteval of the last accepted
            // one is ignored, and an accepted contact pushes the time forward.
            if (EncounterPlayerAvailableTime.TryGetValue(player.ID, out nextEffectTime))
            {
                if (PhotonNetwork.time < nextEffectTime)
                {
                    return;
                }
                EncounterPlayerAvailableTime[player.ID] = PhotonNetwork.time + PlayerEncounterInteval;
            }
            else
            {
                EncounterPlayerAvailableTime.Add(player.ID, PhotonNetwork.time + PlayerEncounterInteval);
            }

            // Sent to All, so every client runs the same exchange on its own copies.
            photonView.RPC("PlayerEncounter", PhotonTargets.All, player.ID);
        }
    }

    [RPC]
    void PlayerEncounter(int playerID)
    {
        // The other player is looked up by ID; if it is not in the list, nothing is exchanged.
        PlayerControl player = MultiplayerManager.NetworkPlayers.Find((PlayerControl networkPlayer) =>
                    {
                        return networkPlayer.ID == playerID;
                    });
        if (!player)
        {
            return;
        }
        // The lists are copied first because removing buffs changes them through EffectChange.
        // Shift buffs then leave both players, and each player receives the other's shift and
        // clone buffs. Clone buffs stay with their owner.
        BuffEffect[] shiftBuffs = ShiftBuffList.ToArray();
        BuffEffect[] cloneBuffs = CloneBuffList.ToArray();
        BuffEffect[] otherShiftBuffs = player.ShiftBuffList.ToArray();
        BuffEffect[] otherCloneBuffs = player.CloneBuffList.ToArray();

        Attribute.RemoveBuff(shiftBuffs);
        player.Attribute.RemoveBuff(otherShiftBuffs);

        PlayerEncounter_BuffProcess(otherShiftBuffs, otherCloneBuffs);
        player.PlayerEncounter_BuffProcess(shiftBuffs, cloneBuffs);

    }

	public void PlayerEncounter_BuffProcess (BuffEffect[] otherShiftBuffs, 
	                                               BuffEffect[] otherCloneBuffs)
	{
		// TimeBomb buffs pass over as the same instance. Others become the source skill's
		// Other-target buff, and buffs with no skill source are dropped.
		foreach (BuffEffect buff in otherShiftBuffs)
		{
			if (buff.EffectType == BuffEffectTypes.TimeBomb)
			{
				Attribute.AddBuff(buff);
			}
			else
			{
				Skill skill = buff.Source as Skill;
				if (skill != null)
				{
					Attribute.AddBuff(skill.GetBuffEffect(EffectTargetTypes.Other));
				}
			}
		}
		foreach (BuffEffect buff in otherCloneBuffs)
		{
			if (buff.EffectType == BuffEffectTypes.TimeBomb)
			{
				Attribute.AddBuff(buff);
			}
			else
			{
				Skill skill = buff.Source as Skill;
				if (skill != null)
				{
					Attribute.AddBuff(skill.GetBuffEffect(EffectTargetTypes.Other));
				}
			}
		}
	}



    #region Revive
    /// <summary>
    /// Countdown shared by ReviveDelay (0.5 s) and ReviveUpdate (1 s).
    /// </summary>
    private float ReviveEffectTime = 1f;

    private Vector3 m_respawnPosition = Vector3.zero;
    public void StartRunRevive(bool reviveAtTop)
    {
        // Starts revival. After 0.5 s the racer revives at its current position, or at y 0.7 when
        // reviveAtTop is set. One second later it starts running through OnReviveStartRunning.
        ReviveEffectTime = 0.5f;

        updateAction += ReviveDelay;

        m_respawnPosition = transform.position;

        if (reviveAtTop)
        {
            m_respawnPosition.y = 0.7f;
        }
    }

    private void ReviveDelay()
    {
        ReviveEffectTime -= Time.deltaTime;
        if (ReviveEffectTime <= 0)
        {
            // Revive is an RPC that the owner forwards, so the respawn reaches all copies.
            Revive(m_respawnPosition);

            // The timer is reset for the second phase before the tasks are swapped.
            ReviveEffectTime = 1f;
            updateAction -= ReviveDelay;
            updateAction += ReviveUpdate;
        }
    }
    private void ReviveUpdate()
    {
        ReviveEffectTime -= Time.deltaTime;
        if (ReviveEffectTime <= 0)
        {
            // Calls the parameterless overload, which leaves the chain and restarts running.
            Revive();
        }
    }
    private void Revive()
    {
        // Removed first so the restart runs only once.
        updateAction -= ReviveUpdate;
        OnReviveStartRunning();
    }
    #endregion
}
