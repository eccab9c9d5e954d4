/*
 * Runs one multiplayer race level for the local player. Start loads ability and level data, builds
 * the player's attribute, and sets up the camera, countdown, flag, enemy list, effect pool and
 * helper objects; it then streams level scenes in a coroutine. Update waits on the network clock
 * until the shared start time, starts every player, handles the start-boost key window, spawns
 * enemies one at a time and runs any per-frame work queued in updateFunction. Orb and balloon
 * pickups trigger pet or big-character attacks, and projectile hits are turned into damage on the
 * current enemy, whose death schedules the next spawn. A death can hand over to a relay character,
 * and LeaveStage writes results to PlayerPrefs before the scene changes; UI code follows changes
 * through the Oberver* registrations.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SpeedRunning.Config;

public class LevelControl : MonoBehaviour
{
    #region ID const value

    //STARTBOOST
    private const ushort CONSTID_STARTBOOST = 5;
    //跳躍起跳點彌補值
    private const ushort CONSTID_ALLOWABLETIME = 6;

    #endregion

    #region Static & Const Variable

    //死亡音效
    private const string DEAD_SOUND_EFFECT="Sound/se_dead";

    #endregion

    #region Variable

    public GameObject Player;
    public PlayerControl MainPlayerControl;
    /// <summary>
    /// Static, so it is shared by every LevelControl and outlives a single level;
    /// OnProjectileFinished removes finished projectiles from it.
    /// </summary>
    public static List<SkillCarrier> AllSkillCarriers = new List<SkillCarrier>();
    /// <summary>
    /// Built in IniMainPlayerControlAttribute and handed on to the relay character in
    /// IniRelayCharacter, so both characters share one attribute object. It stays null until Start
    /// has run, which is why IsPlayerSkillReady checks it.
    /// </summary>
    private PlayerAttribute mainAttribute;
    private bool finished;

    private UIManager _uiManager;

    /// <summary>
    /// Invoked by the CollectedCoins setter with the new total boxed as object.
    /// </summary>
    private Action<object> coinChangeCallBack;
    /// <summary>
    /// 道具的個數
    /// </summary>
    public uint CollectedCoins
    {
        get { return collectedCoins; }
        set
        {
            // Every assignment raises the callback, even an unchanged value, and the += in
            // GainObject and BuffEffectTriggered goes through this setter.
            collectedCoins = value;
            if (coinChangeCallBack != null)
            {
                coinChangeCallBack(collectedCoins);
            }
        }
    }
    private uint collectedCoins;

    /// <summary>
    /// Grows every frame in Update by the level's experience rate; LeaveStage adds the flat and
    /// rate bonuses before saving it as a whole number.
    /// </summary>
    public float GainedExp;//金幣

    /// <summary>
    /// 主角所擁有的最大生命值
    /// </summary>
    public float MaxEnergy
    {
        get
        {
            if (MainPlayerControl == null)
                return 0;
            return MainPlayerControl.MaxHP;
        }

    }
    /// <summary>
    /// 主角目前的生命值
    /// </summary>
    public float CurrentEnergy
    {
        get
        {
            if (MainPlayerControl == null)
                return 0;
            return MainPlayerControl.HP;
        }

    }
    /// <summary>
    /// 主角是否處於存活狀態
    /// 主角生命值大於零時返回 true,否則返回 false
    /// </summary>
    public bool IsAlive
    {
        get
        {
            // Also false when no player is assigned, because CurrentEnergy returns 0 in that case.
            return CurrentEnergy > 0;
        }
    }
    /// <summary>
    /// 遊戲是否已結束
    /// true 遊戲結束
    /// false 遊戲未結束
    /// </summary>
    public bool IsFinished
    {
        get { return finished; }
    }

    /// <summary>
    /// Receives the ratio CurrentEnergy / MaxEnergy every frame from Update, for example 0.4 when
    /// HP is 40 of 100.
    /// </summary>
    private Action<object> energyChangeCallBack;

    private Action<object> scoreChangeCallBack;
    /// <summary>
    /// 記錄玩家分數
    /// </summary>
    public uint CurrentScore
    {
        get { return currentScore; }
    }

    /// <summary>
    /// 玩家排名
    /// </summary>
    public int PlayerRank
    {
        get { return playerRank; }
    }

    /// <summary>
    /// Set only by CalculateFinalScore, which also reports it through scoreChangeCallBack.
    /// </summary>
    private uint currentScore;//目前分數

    /// <summary>
    /// Stays 0 until SetPlayerRank reports the local player's rank; a rank of 0 or above 3 earns no
    /// rank bonus in CalculateFinalScore.
    /// </summary>
    private int playerRank;

    private double reachGoalTime;//終點時的時間

    /// <summary>
    /// Invoked by the LevelProgress setter; Update assigns 0 every frame, so listeners are called
    /// once per frame with 0.
    /// </summary>
    private Action<object> levelProgressCallBack;

    private float _levelProgress;
    /// <summary>
    /// 主角進度，以 0 ~ 100 表示
    /// </summary>
    public float LevelProgress
    {
        get { return _levelProgress; }
        set { _levelProgress = value; if (levelProgressCallBack != null) levelProgressCallBack(_levelProgress); }
    }

    /// <summary>
    /// 攝影機Class
    /// </summary>
    private CameraControl m_LevelCamera;

    /// <summary>
    /// 攝影機(CameraControl)
    /// </summary>
    public CameraControl LevelCamera { get { return m_LevelCamera; } }

    /// <summary>
    /// These defaults are replaced in Start by table lookups; an `as` cast that does not match
    /// leaves the field null.
    /// </summary>
    private AbilityData abilityHP = new AbilityData();

    private AbilityData abilityBalloon = new AbilityData();

    private AbilityData abilityCoin = new AbilityData();

    private LVData currentLVData = new LVData();

    /// <summary>
    /// Camera-local end point for big attack effects, computed in Start just beyond the right
    /// screen edge at the big character's height.
    /// </summary>
    private Vector3 bigEffectEndLoaclPos = Vector3.zero;

    /// <summary>
    /// Element indexes 1 to 3 queued by special orbs; each "hit" animation event of the big
    /// character dequeues one and launches its effect.
    /// </summary>
    private Queue<int> bigEffectQueue = new Queue<int>();

    /// <summary>
    /// 用來獨立管理 Update 相關工作的物件
    /// </summary>
    private Action updateFunction;

    /// <summary>
    /// Seconds the level waits after a non-revivable death before leaving; WaitingRelay counts it
    /// down in place and nothing resets it.
    /// </summary>
    [SerializeField]
    private float waitingRelayDuration;

    /// <summary>
    /// One-shot flag: UseBoost grants the sprint at most once, and LeaveStage saves the flag as
    /// "player-useboost".
    /// </summary>
    private bool useBoost;

    /// <summary>
    /// One-shot flag: set when the relay character takes over, checked first in PlayerDead, and
    /// saved by LeaveStage as "player-userelay".
    /// </summary>
    private bool useRelay;

    #region 敵人相關

    /// <summary>
    /// 遇到的敵人數量
    /// </summary>
    private int EnemyCounter;

    /// <summary>
    /// 背景切換次數
    /// </summary>
    private int backGroundChangeCounter;

    private Action<object> enemyChangeCallBack;

    /// <summary>
    /// 遊戲裡每個不同的敵人
    /// DebutLevel:遇到的時機
    /// </summary>
    private List<MobDebut> EnemyList;

    /// <summary>
    /// 畫面上目前的敵人
    /// </summary>
    private NPCControl EnemyControl;

    public GameObject Enemy { get; protected set; }
    public NPC npc { get; protected set; }

    /// <summary>
    /// 生成敵人時間的軸
    /// </summary>
    private float SpawnTime;
    public float SpawnDelay;

    private int comboCounter;

    /// <summary>
    /// Recomputed on each orb or balloon pickup as comboCounter × 0.001 and added as a share of
    /// attack in the damage formulas; a combo of 50 gives 0.05, or +5 points on an attack of 100.
    /// </summary>
    private float comboBonus;

    /// <summary>
    /// Counts normal orbs; each one is worth 3 points in CalculateFinalScore.
    /// </summary>
    private int orbCounter;

    private float lastDistance;

    /// <summary>
    /// Created in Start; objects it lacks are built by LoadEffect, and used effects go back through
    /// RecycleInstance.
    /// </summary>
    public GameObjectPool EffectPool { get; protected set; }

    private GameObject Mask;

    /// <summary>
    /// Camera child that holds the big character instance; SetBigCharaGameObject replaces the child
    /// when the character changes.
    /// </summary>
    private GameObject bigCharaRoot;
    private GameObject bigCharaGO;
    private Animator bigCharaAnim;

    /// <summary>
    /// A 10 × 1 box collider on the floor layer kept 3.15 units below the camera centre; it is
    /// inactive until TriggerInfinityFloor(true).
    /// </summary>
    private GameObject InfinityFloor;

    private GameObject SkillEffectBackground = null;

    private GameObject HighSpeedEffect = null;

    /// <summary>
    /// Camera-local position; z 10 puts the countdown in front of the camera.
    /// </summary>
    private Vector3 countDownGoPosition = new Vector3(0, 0, 10);
    private GameObject CountDownTimeGo;

    private Vector3 flagPosition = new Vector3(3f, 0.0f, 10.0f);
    public GameObject UFO_Flag;

    private bool gameStarted;

    /// <summary>
    /// Network time read from the room property "ST"; it keeps its default 0 when not connected or
    /// in offline mode.
    /// </summary>
    private double StartRunningTime;

    private ushort startBoostSkillID;

    /// <summary>
    /// Half-width in seconds of the window around StartRunningTime in which a key press counts as a
    /// start boost.
    /// </summary>
    private float startBoostAllowTime;

    /// <summary>
    /// Network time before which start-boost key presses are ignored; it is set to PositiveInfinity
    /// once the boost fires so no later press can fire it again.
    /// </summary>
    private float startBoostBlockInput;

    /// <summary>
    /// Result of the last qualifying key press; StartGame reads it to fire a boost that was pressed
    /// before the start.
    /// </summary>
    private bool triggerStartBoost;

    private Destroyer SceneDestroyer;

    private bool isSlidePressed;

    /// <summary>
    /// Player ID to finishing rank; SetPlayerRank keeps only the first rank reported for each ID,
    /// and GetCurrentRank treats listed players as finished.
    /// </summary>
    private Dictionary<int, int> _goalResult = new Dictionary<int, int>();

    public int[] GainOrbCounts
    {
        get
        {
            // Null without a player; GetPetSkillChargeProgress relies on that to return 0.
            if (MainPlayerControl)
                return MainPlayerControl.GainOrbCounts;
            else
                return null;
        }

    }

    public int GainCoinCount
    {
        get
        {
            if (MainPlayerControl)
                return MainPlayerControl.GainCoinCount;
            else
                return 0;
        }
    }

    #endregion

    #endregion
    #region Unity Message

    void Start()
    {
        // Only an online room supplies the shared start time; the "ST" property must hold a double
        // or this unboxing cast throws.
        if (PhotonNetwork.connected && !PhotonNetwork.offlineMode)
        {
            StartRunningTime = (double)PhotonNetwork.room.customProperties["ST"];
        }

        _uiManager = UnitySingleton<UIManager>.Instance;
        _uiManager.HideUI(UIType.UserInfoUI);

        #region Initial variable and load necessary data

        //遊戲不是結束狀態
        finished = false;

        //玩家血條
        abilityHP = DataTableManager.GetData(EnumDataTables.Ability, GameConfig.GetHPAbilityID(UnitySingleton<GameManager>.Instance.HpBonusLevel)) as AbilityData;

        //玩家排行榜
        abilityBalloon = DataTableManager.GetData(EnumDataTables.Ability, GameConfig.GetScoreAbilityID(UnitySingleton<GameManager>.Instance.BallonBonusLevel)) as AbilityData;

        //玩家商店加金幣
        abilityCoin = DataTableManager.GetData(EnumDataTables.Ability, GameConfig.GetMoneyAbilityID(UnitySingleton<GameManager>.Instance.CoinBonusLevel)) as AbilityData;

        //玩家Lv數
        currentLVData = DataTableManager.GetData(EnumDataTables.LV, UnitySingleton<GameManager>.Instance.Level) as LVData;

        #endregion

        #region Player

        // The local player must already exist in MultiplayerManager; everything below in Start
        // dereferences it.
        MainPlayerControl = MultiplayerManager.Instance.MyPlayer;

        if (UnitySingleton<TutorialManager>.Instance.IsInTutorial)
        {
            MainPlayerControl.SetToPlayMode();
        }

        Player = MainPlayerControl.gameObject;

        #endregion

        // Must run after the player is assigned and after abilityHP and currentLVData are loaded,
        // because it reads both to build the HP buffs.
        IniMainPlayerControlAttribute();

        #region Level_Camera

        // Camera.main must carry a CameraControl; its Target makes it follow the local player.
        m_LevelCamera = Camera.main.GetComponent<CameraControl>();

        m_LevelCamera.Target = Player.transform;

        #endregion

        // The countdown is parented to the camera and hidden; Update activates it during the last
        // 3 seconds before the start.
        CountDownTimeGo = GameObject.Instantiate(ResourceCenter.Load("Prefabs/SpeedRunning2_new/321GO")) as GameObject;
        if (CountDownTimeGo)
        {
            CountDownTimeGo.SetActive(false);
            CountDownTimeGo.transform.parent = Camera.main.transform;
            CountDownTimeGo.transform.localPosition = countDownGoPosition;
        }
        // No flag is created in the tutorial; PlayUFOFlagAnim returns early when it is null.
        if (!UnitySingleton<TutorialManager>.Instance.IsInTutorial)
        {
            UFO_Flag = GameObject.Instantiate(ResourceCenter.Load("Prefabs/SpeedRunning2_new/UFO_Flag")) as GameObject;
            if (UFO_Flag)
            {
                UFO_Flag.transform.position = flagPosition;
                UFOFlagControl ufoC = UFO_Flag.GetComponent<UFOFlagControl>();
                ufoC.StopAnim();
            }


        }


        #region Enemy

        // Sets the first spawn SpawnDelay seconds after Start, but Update also needs gameStarted,
        // so an earlier time just spawns on the first frame after the start.
        SpawnTime = Time.time + SpawnDelay;
        EnemyList = new List<MobDebut>();

        // Entries that are not MobDebut are skipped; an empty list means no enemy is ever spawned.
        List<object> debutList = DataTableManager.GetAllDataOfOneType(EnumDataTables.MobDebut);
        foreach (object i in debutList)
        {
            if (i is MobDebut)
                EnemyList.Add(i as MobDebut);
        }
        #endregion

        // The pool is created here, so pooled effects are only available after Start has run.
        EffectPool = gameObject.AddComponent<GameObjectPool>();
        EffectPool.GameObjectLoadAction = LoadEffect;
        EffectPool.DestroyPoolWhenClear = true;

        // Takes the bottom-right screen corner at depth 10, moves it 3 units further right,
        // converts it to camera-local space and forces y to -0.22, the same height as bigCharaRoot
        // below, so big attacks travel horizontally off screen.
        bigEffectEndLoaclPos = Camera.main.transform.InverseTransformPoint(Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0f, 10f)) + Vector3.right * 3f);
        bigEffectEndLoaclPos.y = -0.22f;
        bigCharaRoot = new GameObject("bigCharaRoot");
        bigCharaRoot.transform.parent = Camera.main.transform;
        bigCharaRoot.transform.localPosition = new Vector3(-6.7f, -0.22f, 10f);
        bigCharaRoot.transform.localScale = Vector3.one;
        // Needs mainAttribute, which IniMainPlayerControlAttribute set above.
        SetBigCharaGameObject();

        InfinityFloor = new GameObject("InfinityFloor");
        BoxCollider2D coll = InfinityFloor.AddComponent<BoxCollider2D>();
        coll.size = new Vector2(10, 1);
        InfinityFloor.transform.parent = m_LevelCamera.transform;
        InfinityFloor.transform.localPosition = new Vector3(0, -3.15f, 0);
        InfinityFloor.layer = LayerConst.FLOOR_LAYER;
        InfinityFloor.SetActive(false);

        // The speedline effect sits one unit in front of the camera and stays hidden until
        // ShowHighSpeedEffect(true).
        HighSpeedEffect = ResourceCenter.Load(string.Format("Prefabs/Effect/{0}", "speedline")) as GameObject;
        if (HighSpeedEffect)
        {
            HighSpeedEffect = GameObject.Instantiate(HighSpeedEffect) as GameObject;
            HighSpeedEffect.transform.parent = m_LevelCamera.transform;
            HighSpeedEffect.transform.localPosition = Vector3.forward;
            HighSpeedEffect.SetActive(false);
        }

        // Pause changes call GameIsPause from here on; OnDestroy removes the registration.
        UnitySingleton<GameManager>.Instance.WatchGameIsPause(GameIsPause);

        _uiManager.ShowUI(UIType.MultiPlayerLevelUI);

        //主角吃到的道具技能
        if (MainPlayerControl.RandomBoxSkill != null)
        {
            MultiPlayerLevelUIControl.SetRandomBoxSkillIcon(MainPlayerControl.RandomBoxSkill.SkillIcon);
        }
        else
        {
            MultiPlayerLevelUIControl.SetRandomBoxSkillIcon(string.Empty);
        }
        // Runs after the attribute and UI exist, since store items may give a random-box skill
        // whose icon goes to the level UI.
        SetExtraItemEffect();

        // Example: an allowable-time constant of 3 gives startBoostAllowTime 0.3, so presses from
        // 0.3 s before to 0.3 s after the start count.
        startBoostSkillID = (ushort)(DataTableManager.GetData(EnumDataTables.Constant, CONSTID_STARTBOOST) as ConstantData).Numerical;
        startBoostAllowTime = (DataTableManager.GetData(EnumDataTables.Constant, CONSTID_ALLOWABLETIME) as ConstantData).Numerical * 0.1f;
        startBoostBlockInput = 0;
        #region 預載所有角色並快取
        // Starts asynchronous loads of every skill effect the players or random boxes may use, so
        // later synchronous loads find them ready.
        PreLoadAllSkillObject();
        #endregion

        SceneDestroyer = FindObjectOfType<Destroyer>();
        // Keeps loading level scenes until the final goal exists.
        StartCoroutine(LoadAllScene());
    }


    /// <summary>
    /// Called once by Update when the network clock reaches StartRunningTime. It starts every
    /// network player and hooks deaths only for those this client owns, resumes background
    /// scrolling, fires a start boost pressed before the start, then uses the stored extra item
    /// skill and the boost item.
    /// </summary>
    public void StartGame()
    {
        foreach (PlayerControl pc in MultiplayerManager.NetworkPlayers)
        {

            pc.SetInfiniteRevive();
            pc.StartRunning();
            if (pc.photonView.isMine)
            {
                pc.RegisterDeadCallBack(PlayerDead);
            }
        }

        UnitySingleton<BackgroundManager>.Instance.StartScroll();

        if (triggerStartBoost)
        {
            // The boost is skipped when the stored extra item skill is already that skill, so the
            // same skill is not fired twice at the start.
            if (MainPlayerControl.ExtraItemSkill == null || MainPlayerControl.ExtraItemSkill.ID != startBoostSkillID)
            {
                MainPlayerControl.UseSkill(startBoostSkillID);
            }
        }

        MainPlayerControl.UseExtraItemSkill();
        UseBoost();
        MainPlayerControl.MainSkillMeterIsShow = true;

        if (UnitySingleton<TutorialManager>.Instance.IsInTutorial)
        {
            MainPlayerControl.SetInfiniteRevive();
            MainPlayerControl.StartRunning();
            MainPlayerControl.RegisterDeadCallBack(PlayerDead);
        }
    }

    /// <summary>
    /// Builds the local PlayerAttribute from GameManager's character, skateboard and equipped
    /// treasures, then adds permanent buffs: one for each of item slots 0 to 2 that is in use, the
    /// HP ability bonus and the player-level HP bonus.
    /// </summary>
    private void IniMainPlayerControlAttribute()
    {
        mainAttribute = new PlayerAttribute(
         UnitySingleton<GameManager>.Instance.CurrentCharacter,
         UnitySingleton<GameManager>.Instance.CurrentSkateboard,
         UnitySingleton<GameManager>.Instance.GetCurrentEquipedTreasures());

        //增加道具的HpBonus effect
        if (UnitySingleton<GameManager>.Instance.GetItemUsing(0))
        {
            BuffEffect newBuff = new BuffEffect(null, BuffEffectTypes.ModifyStats_HP, false, 1f, GameSetting.HPBonusItemValue, LastingTypes.Forever, 0);
            mainAttribute.AddBuff(newBuff);
        }
        //增加道具的TimeBonus effect
        if (UnitySingleton<GameManager>.Instance.GetItemUsing(1))
        {
            BuffEffect newBuff = new BuffEffect(null, BuffEffectTypes.TimeStop, false, 2f, GameSetting.TimeBonusItemValue, LastingTypes.Forever, 0);
            mainAttribute.AddBuff(newBuff);
        }
        //增加道具的ExpBonus effect
        if (UnitySingleton<GameManager>.Instance.GetItemUsing(2))
        {
            BuffEffect newBuff = new BuffEffect(null, BuffEffectTypes.ExtraExp, false, 2f, GameSetting.EXPBonusItemValue, LastingTypes.Forever, 0);
            mainAttribute.AddBuff(newBuff);
        }
        BuffEffect effectBuff = new BuffEffect(null, BuffEffectTypes.ModifyStats_HP, false, 1f, (float)abilityHP.AbilityValue01, LastingTypes.Forever, 0);
        mainAttribute.AddBuff(effectBuff);
        BuffEffect playerLVBuff = new BuffEffect(null, BuffEffectTypes.ModifyStats_PlayerLvHp, false, currentLVData.PlayerLvHp, 0, LastingTypes.Forever, 0);
        mainAttribute.AddBuff(playerLVBuff);

        MainPlayerControl.Attribute = mainAttribute;
        // HP is set only after all buffs are added, so the player starts at the buffed maximum.
        MainPlayerControl.HP = MainPlayerControl.MaxHP;


        MainPlayerControl.RegisterDeadCallBack(PlayerDead);
        MainPlayerControl.RegisterDamageCallBack(PlayerDamaged);
    }

    /// <summary>
    /// 將開局額外道具的初始化內容貯存起來
    /// 等所有初始化作業都已經完成時再將內容讀取出來並開始執行
    /// </summary>
    private void SetExtraItemEffect()
    {
        for (int i = 1; i <= 3; i++)
        {
            if (UnitySingleton<GameManager>.Instance.GetOrderStoreItemID(i) != 0)
            {
                StoreData data = DataTableManager.GetData(EnumDataTables.Store, UnitySingleton<GameManager>.Instance.GetOrderStoreItemID(i)) as StoreData;
                switch (data.SkillCategory)
                {
                    case 1:
                        GainRandomBox(data.RandomSkill_ID);
                        break;
                    case 2:
                        MainPlayerControl.SetExtraItemSkill(data.StoreSkill);
                        break;
                    case 3:
                        MainPlayerControl.UseSkill(data.StoreSkill);
                        break;
                }
                //使用解除OrderStoreItem裝備避免重新執行RUN的時候SetExtraItemEffect又使用
                UnitySingleton<GameManager>.Instance.SetOrderStoreItemID(i, 0);
            }
        }
    }

    /// <summary>
    /// Called once by Update when the race starts; does nothing in the tutorial, where no flag
    /// exists.
    /// </summary>
    public void PlayUFOFlagAnim()
    {
        if (UFO_Flag == null)
            return;

        UFOFlagControl ufoFlagCtrl = UFO_Flag.GetComponent<UFOFlagControl>();
        ufoFlagCtrl.StartAnim();

    }


    /// <summary>
    /// Creates another runner through PlayerControlGenerater with its own attribute at full HP,
    /// starts it and routes its deaths to PlayerDead.
    /// </summary>
    private void IniOtherPlayerControl(Character chara, Skateboard skateboard, Treasure[] treasures)
    {
        PlayerControl otherControl = PlayerControlGenerater.GetPlayer(chara, skateboard);
        PlayerAttribute otherAttribute = new PlayerAttribute(
            chara,
            skateboard,
            treasures);
        otherControl.Attribute = otherAttribute;
        otherControl.HP = otherControl.MaxHP;
        otherControl.StartRunning();
        otherControl.RegisterDeadCallBack(PlayerDead);
    }


    /// <summary>
    /// Prints the seconds left before the start as a plain label while waiting.
    /// </summary>
    private void OnGUI()
    {
        if (PhotonNetwork.time < StartRunningTime)
        {
            GUILayout.Label((StartRunningTime - PhotonNetwork.time).ToString());
        }
    }

    /// <summary>
    /// Unity3D MonoBehaviour Object的Update方法
    /// </summary>
    void Update()
    {
        if (!gameStarted)
        {
            // gameStarted is set right after StartGame, so StartGame runs only once.
            if (PhotonNetwork.time >= StartRunningTime)
            {
                StartGame();
                gameStarted = true;
                PlayUFOFlagAnim();
            }
            else if (StartRunningTime - PhotonNetwork.time < 3 && CountDownTimeGo && CountDownTimeGo.activeSelf == false)
            {
                CountDownTimeGo.SetActive(true);
                Animator anim = CountDownTimeGo.GetComponent<Animator>();
                float normalizedTime = (3f - (float)(StartRunningTime - PhotonNetwork.time)) / 3f;
                anim.Play("Action", -1, normalizedTime);
            }
        }

        //起跑之前用箭頭健來發射道具加速，同時也可以作為上坡跳躍使用
        if ((PhotonNetwork.time <= StartRunningTime + startBoostAllowTime) && startBoostBlockInput < PhotonNetwork.time && (UnityEngine.Input.anyKeyDown))
        {
            //當按下時會暫時關閉input事件，避免重覆發射，或是殺掉上坡動作
            startBoostBlockInput = (float)PhotonNetwork.time + startBoostAllowTime * 2f;

            // Distance from the start in either direction. With a 0.5 s window, a press 0.3 s
            // early qualifies; a press 0.8 s early does not and blocks input until 0.2 s after the
            // start, which still leaves time to press within the window.
            double delay = Math.Abs(StartRunningTime - PhotonNetwork.time);
            triggerStartBoost = (delay < startBoostAllowTime);

            // After the start a qualifying press fires the boost here, because StartGame has
            // already run.
            if (gameStarted && triggerStartBoost == true)
            {
                if (MainPlayerControl.ExtraItemSkill == null || MainPlayerControl.ExtraItemSkill.ID != startBoostSkillID)
                {
                    MainPlayerControl.UseSkill(startBoostSkillID);
                    //發射後再設定 startBoostBlockInput變數，讓它永遠不可以再被設定
                    startBoostBlockInput = float.PositiveInfinity;
                }
            }
        }

        // The remaining per-frame work needs a player.
        if (MainPlayerControl == null)
            return;

        LevelProgress = 0;
        if (energyChangeCallBack != null) energyChangeCallBack(CurrentEnergy / MaxEnergy);
        // An enemy spawns only after the start, before the finish, when none is alive, the list is
        // not empty and SpawnTime has passed.
        if (gameStarted && !finished && Enemy == null && EnemyList.Count > 0 && Time.time >= SpawnTime) SpawnEnemy();


        if (updateFunction != null)
        {
            updateFunction();
        }

        lastDistance = Player.transform.position.x;

        // Experience grows by PlayerLvValue per second; a rate of 2 over 60 seconds adds 120.
        GainedExp += currentLVData.PlayerLvValue * Time.deltaTime;
    }

    void LateUpdate()
    {
        // Only the master client moves the shared cleanup object and trims level pieces. It finds
        // the rearmost player's x, keeps the Destroyer 10 units behind it, and removes the front
        // level design object once that player is more than LevelLength past the level's smallest
        // x; for example, LevelLength 100, smallest x 0 and player x 150 removes it, because 150 −
        // 100 > 0.
        if (PhotonNetwork.isMasterClient)
        {
            float minX = float.MaxValue;
            foreach (var pc in MultiplayerManager.NetworkPlayers)
            {
                minX = Mathf.Min(minX, pc.transform.position.x);
            }
            if (SceneDestroyer)
            {
                SceneDestroyer.transform.position = new Vector3(minX - 10f, SceneDestroyer.transform.position.y, SceneDestroyer.transform.position.z);
            }
            // A NegativeInfinity minimum is treated as nothing to remove.
            if (!float.IsNegativeInfinity(LevelDesign.AllLevelDesignMinX) && minX - LevelManager.LevelLength > LevelDesign.AllLevelDesignMinX)
            {
                LevelDesign.RemoveMostFrontLevelDesignObject();
            }
        }
    }

    /// <summary>
    /// Hides the level UI, removes the pause registration and disconnects from the multiplayer
    /// session when the level object goes away.
    /// </summary>
    public void OnDestroy()
    {
        if (_uiManager != null)
        {
            _uiManager.HideUI(UIType.MultiPlayerLevelUI);
        }
        UnitySingleton<GameManager>.Instance.StopWatchGameIsPause(GameIsPause);

        MultiplayerManager.Instance.Disconnect();
    }


    #endregion

    /// <summary>
    /// Once set, spawning, death handling and big-character effects stop, though UseRelay clears it
    /// again.
    /// </summary>
    public void HasFinished()
    {
        finished = true;
    }

    public void PlayerJump(bool isJump)
    {
        MainPlayerControl.Jump(isJump);
    }

    public void PlayerSlide(bool isSliding)
    {
        MainPlayerControl.Slide(isSliding);
    }
    /// <summary>
    /// 觸發主角專有技能
    /// </summary>
    public void UsePlayerSkill()
    {
        if (IsAlive == true && !mainAttribute.IsDisable)
        {
            mainAttribute.TriggerCharaSkill();
        }
    }

    public bool IsPlayerSkillReady()
    {
        if (mainAttribute == null)
        {
            return false;
        }
        return mainAttribute.IsCharaSkillReady();
    }

    /// <summary>
    /// 玩家寵物技能蓄力進度
    /// </summary>
    /// <param name="index">寵物技能的index</param>
    /// <returns></returns>
    public float GetPetSkillChargeProgress(int index)
    {
        if (GainOrbCounts != null && index >= 0 && index < 3)
        {
            return (float)GainOrbCounts[index] / (float)mainAttribute.PetSkillChargeRequireOrbs;
        }
        return 0f;
    }

    /// <summary>
    /// 通知主角死亡，產生死亡動畫
    /// </summary>
    /// <param name="reviveAtTop">true: 從平台上重生 false:從平台下重生</param>
    public void PlayerDead(bool reviveAtTop)
    {
        if (!finished)
        {
            //防止暫停遊戲後死亡,而暫停沒解除.
            if (!UnitySingleton<GameManager>.Instance.gameIsPause)
                Time.timeScale = 1.0f;

            UnitySingleton<BackgroundManager>.Instance.StopScroll();
            // UseRelay sets useRelay only when it actually swaps characters, so checking it again
            // tells whether the relay took over.
            if (!useRelay) { UseRelay(); if (useRelay) return; }
            if (!MainPlayerControl.Revivable) { updateFunction += WaitingRelay; return; }
            MainPlayerControl.StartRunRevive(reviveAtTop);
        }

    }

    /// <summary>
    /// Routes the local player's death to the main handler; other players this client owns, such as
    /// AI runners it took over, are revived directly, and the rest are left alone.
    /// </summary>
    private void PlayerDead(PlayerControl player, bool reviveAtTop)
    {
        if (player == MainPlayerControl)
        {
            PlayerDead(reviveAtTop);
        }
        else if (player.photonView.isMine)
        {
            player.StartRunRevive(reviveAtTop);
        }

    }

    /// <summary>
    /// Only the local player's damage shakes the camera and flashes the red screen effect.
    /// </summary>
    private void PlayerDamaged(PlayerControl player)
    {
        if (player == MainPlayerControl)
        {
            LevelCamera.Shake();
            UnitySingleton<UIManager>.Instance.DamageRed.TriggerEffect();
        }
    }



    /// <summary>
    /// Records the first rank reported for each player; when the ID is this client's player, the
    /// rank is also kept and saved to PlayerPrefs as "player-rank" on every call.
    /// </summary>
    public void SetPlayerRank(int playerId, int newRank)
    {
        if (!_goalResult.ContainsKey(playerId))
        {
            _goalResult.Add(playerId, newRank);
        }
        if (PhotonNetwork.player.ID == playerId)
        {
            playerRank = newRank;
            PlayerPrefs.SetInt("player-rank", playerRank);
        }
    }

    /// <summary>
    /// 計算最後總分
    /// </summary>
    /// <param name="goaltime">正式開始時間</param>
    public void CalculateFinalScore(double goaltime)
    {
        reachGoalTime = goaltime;
        int extraScore = 0;
        switch (playerRank)
        {
            case 1:
                extraScore = 3000;
                break;
            case 2:
                extraScore = 2000;
                break;
            case 3:
                extraScore = 1000;
                break;
        }
        currentScore = (uint)(30600 - 100 * (int)(reachGoalTime - StartRunningTime) + (int)(100 * totalDamage) + 3 * orbCounter + extraScore);
        if (scoreChangeCallBack != null) scoreChangeCallBack(currentScore);
    }

    /// <summary>
    /// Leaves with the default two-second delay before the scene change.
    /// </summary>
    public void LeaveStage()
    {
        LeaveStage(2f);
    }

    /// <summary>
    /// Stops the run, marks the level finished and clears any pause. The tutorial just ends;
    /// otherwise score, coins, experience and item use are saved to PlayerPrefs. Finally the level
    /// roots are reset and the scene change is scheduled after delayTime.
    /// </summary>
    public void LeaveStage(float delayTime)
    {
        UnitySingleton<BackgroundManager>.Instance.StopScroll();
        MainPlayerControl.StopRunning();
        HasFinished();

        //防止暫停遊戲後死亡,而暫停沒解除.
        UnitySingleton<GameManager>.Instance.PauseGame(false);
        SharedMsgUI.Instance.Closed();
        //如果是新手教學的狀況下
        if (UnitySingleton<TutorialManager>.Instance.IsInTutorial)
        {
            UnitySingleton<TutorialManager>.Instance.EndTutorial();
        }
        else
        {
            PlayerPrefs.SetInt("player-cachedresult", 1);
            PlayerPrefs.SetString("player-score", CurrentScore.ToString());

            PlayerPrefs.SetString("player-collectedcoins", CollectedCoins.ToString());
            // The flat bonus is added before the rate applies to the total: 100 exp with bonus 20
            // and rate 0.5 becomes 120, then 180, saved as a whole number.
            GainedExp += mainAttribute.EXPBonus;
            GainedExp += GainedExp * mainAttribute.EXPBonusRate;
            PlayerPrefs.SetString("player-gainedexp", ((uint)GainedExp).ToString());
            PlayerPrefs.SetInt("player-useboost", useBoost == true ? 1 : 0);
            PlayerPrefs.SetInt("player-userelay", useRelay == true ? 1 : 0);
        }
        UnitySingleton<LevelManager>.Instance.SetLevelRootPos(Vector3.zero);
        UnitySingleton<LevelManager>.Instance.SetCurrentLevelRoot(null);
        UnitySingleton<LevelManager>.Instance.SetPreviousLevelRoot(null);

        StartCoroutine(DelayChangeScene(delayTime));
    }

    /// <summary>
    /// 起跑加速
    /// </summary>
    public void UseBoost()
    {
        if (UnitySingleton<TutorialManager>.Instance.IsInTutorial)
        {
            if (!useBoost)
            {
                useBoost = true;
                MainPlayerControl.GainHighSprint();
            }
        }
        else
        {
            if (!useBoost && UnitySingleton<GameManager>.Instance.GetItemUsing(3))
            {
                useBoost = true;
                MainPlayerControl.GainHighSprint();
            }
        }
    }

    /// <summary>
    /// 死前接力
    /// </summary>
    public void UseRelay()
    {
        if (!useRelay && UnitySingleton<GameManager>.Instance.GetItemUsing(4) && UnitySingleton<GameManager>.Instance.CurrentRelayCharacter != null)
        {
            AudioController.PlayBGM();
            useRelay = true;
            updateFunction -= WaitingRelay;
            finished = false;
            IniRelayCharacter();
        }
    }

    /// <summary>
    /// Counts down waitingRelayDuration each frame; when it drops below zero it removes itself,
    /// pauses the music, plays the death sound and leaves the stage.
    /// </summary>
    private void WaitingRelay()
    {
        waitingRelayDuration -= Time.deltaTime;
        if (waitingRelayDuration < 0)
        {
            updateFunction -= WaitingRelay;
            AudioController.PauseBGM();
            AudioController.PlaySE2D(ResourceCenter.Load(DEAD_SOUND_EFFECT) as AudioClip);
            LeaveStage();
        }
    }

    /// <summary>
    /// Creates the relay runner with the current skateboard, switches the shared attribute to the
    /// relay character and rebuilds the big character, then places the runner 3 units behind and 3
    /// units above the old one.
    /// </summary>
    private void IniRelayCharacter()
    {
        Character relayChara = UnitySingleton<GameManager>.Instance.CurrentRelayCharacter;
        PlayerControl relayControl = PlayerControlGenerater.GetPlayer(relayChara, UnitySingleton<GameManager>.Instance.CurrentSkateboard);

        mainAttribute.ChangeCharacter(relayChara);
        SetBigCharaGameObject();

        relayControl.transform.position = Player.transform.position + new Vector3(-3, 3);
        relayControl.Attribute = mainAttribute;
        // The relay keeps the old player's ID and takes its index in NetworkPlayers, so ranking
        // and progress lookups by ID find the new control; the old control must be in that list.
        relayControl.ID = MainPlayerControl.ID;
        MultiplayerManager.NetworkPlayers[MultiplayerManager.NetworkPlayers.IndexOf(MainPlayerControl)] = relayControl;

        Collider2D playerCollider = Player.GetComponent<Collider2D>();
        // The old body stops colliding and simulating, and is destroyed after 3 seconds.
        playerCollider.enabled = false;
        playerCollider.attachedRigidbody.isKinematic = true;
        Destroy(Player, 3);

        // Callbacks move from the old control to the new one before MainPlayerControl is
        // reassigned, so the old player's events no longer reach this level.
        MainPlayerControl.UnregisterDeadCallBack(PlayerDead);
        MainPlayerControl.UnregisterDamageCallBack(PlayerDamaged);
        MainPlayerControl = relayControl;
        MainPlayerControl.RegisterDeadCallBack(PlayerDead);
        MainPlayerControl.RegisterDamageCallBack(PlayerDamaged);
        Player = relayControl.gameObject;
        MainPlayerControl.StartRunning();
        MainPlayerControl.GetInvincible();

        m_LevelCamera.Target = Player.transform;
        UnitySingleton<BackgroundManager>.Instance.StartScroll();
        // The relay starts at a fraction of its maximum HP, for example half when RelayEnergyRate
        // is 0.5, and CheckBigEffect resumes any queued big attacks.
        MainPlayerControl.HP = MainPlayerControl.MaxHP * GameSetting.RelayEnergyRate;
        CheckBigEffect();
    }

    /// <summary>
    /// 撿到道具時可以立即使用
    /// </summary>
    public void UseRandomBoxSkill()
    {
        MainPlayerControl.UseRandomBoxSkill();
        if (MainPlayerControl.RandomBoxSkill == null)
        {
            MultiPlayerLevelUIControl.SetRandomBoxSkillIcon(string.Empty);
        }
    }

    /// <summary>
    /// 撿球可以存下來,稍後使用
    /// </summary>
    public void UsePetSkill(int index)
    {
        if (GetPetSkillChargeProgress(index) >= 1)
        {
            MainPlayerControl.UsePetSkill(index);
        }
    }

    /// <summary>
    /// Waits delayTime in scaled time; LeaveStage clears any pause first, so the wait runs at
    /// normal speed.
    /// </summary>
    IEnumerator DelayChangeScene(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        UnitySingleton<GameManager>.Instance.LeaveRunScene();
        //如果是新手教學的狀況下
        if (UnitySingleton<TutorialManager>.Instance.IsInTutorial)
        {
            UnitySingleton<TutorialManager>.Instance.EndTutorial();
        }
    }

    /// <summary>
    /// Once the player passes x 90000, both the player and the level are moved back by the player's
    /// x, putting the player at 0 with the level in the same place relative to it.
    /// </summary>
    public void CheckPosition()
    {
        if (MainPlayerControl.transform.position.x > 90000)
        {
            float offset = -MainPlayerControl.transform.position.x;
            MainPlayerControl.transform.Translate(new Vector3(offset, 0, 0));
            UnitySingleton<LevelManager>.Instance.MoveLevelPosition(new Vector3(offset, 0, 0));
        }
    }

    public void OberverScore(Action<object> callBack)
    {
        // Removing before adding means registering the same delegate twice leaves a single
        // subscription; the other Oberver methods do the same.
        scoreChangeCallBack -= callBack;
        scoreChangeCallBack += callBack;
    }

    public void StopOberverScore(Action<object> callBack)
    {
        scoreChangeCallBack -= callBack;
    }

    public void OberverCoin(Action<object> callBack)
    {
        coinChangeCallBack -= callBack;
        coinChangeCallBack += callBack;
    }

    public void StopOberverCoin(Action<object> callBack)
    {
        coinChangeCallBack -= callBack;
    }
    /// <summary>
    /// 觀察血條變化
    /// </summary>
    /// <param name="callBack"></param>
    public void OberverPercentageOfEnergy(Action<object> callBack)
    {
        energyChangeCallBack -= callBack;
        energyChangeCallBack += callBack;
    }
    /// <summary>
    /// 停止觀察血條變化
    /// </summary>
    /// <param name="callBack"></param>
    public void StopOberverPercentageOfEnergy(Action<object> callBack)
    {
        energyChangeCallBack -= callBack;
    }
    /// <summary>
    /// 觀察玩家進度是否有變化
    /// </summary>
    public void OberverLevelProgress(Action<object> callBack)
    {
        levelProgressCallBack -= callBack;
        levelProgressCallBack += callBack;
    }
    /// <summary>
    /// 停止觀察玩家進度是否有變化
    /// </summary>
    public void StopOberverLevelProgress(Action<object> callBack)
    {
        levelProgressCallBack -= callBack;
    }

    /// <summary>
    /// 觀察戰鬥裡的敵人是否有變化
    /// </summary>
    public void OberverEnemy(Action<object> callBack)
    {
        enemyChangeCallBack -= callBack;
        enemyChangeCallBack += callBack;
    }
    /// <summary>
    /// 停止觀察戰鬥裡的敵人是否有變化
    /// </summary>
    public void StopOberverEnemy(Action<object> callBack)
    {
        enemyChangeCallBack -= callBack;
    }

    /// <summary>
    /// 敵人變換
    /// </summary>
    private void SendEnemyChange()
    {
        if (enemyChangeCallBack != null)
            enemyChangeCallBack(npc);
    }

    //寵物Buffer
    public void UpdatePlayerBuffer(LastingTypes type, float value)
    {
        if (MainPlayerControl != null)
        {
            MainPlayerControl.UpdateBuffer(type, value);
        }
    }

    /// <summary>
    /// Only pickups by the local player count. Balloons trigger a random pet attack type from 1 to
    /// 3, and only while an enemy is alive. A coin adds ceil((level money + coin ability + flat
    /// bonus) × (1 + rate)): 2 + 3 + 1 at rate 0.25 gives 7.5, so 8. Special coins scale values[0]
    /// the same way but truncate. SkillDurationExtend lengthens the character skill's buff by
    /// values[0].
    /// </summary>
    public void GainObject(PlayerControl playerControl, CollectionTypes type, params float[] values)
    {
        if (!playerControl || !playerControl.IsSelf)
            return;
        switch (type)
        {
            case CollectionTypes.Balloon:
            case CollectionTypes.Balloon_Medium:
            case CollectionTypes.Balloon_Large:
                if (Enemy != null)
                {
                    comboBonus = comboCounter * 0.001f;
                    int attackType = UnityEngine.Random.Range(0, 3) + 1;
                    MainPlayerControl.PetAttack(attackType);
                }
                break;
            case CollectionTypes.Coin:
                CollectedCoins += (uint)Math.Ceiling(((float)(currentLVData.PlayerLvMoney + abilityCoin.AbilityValue01) + mainAttribute.CoinBonus) * (1f + mainAttribute.CoinBonusRate));
                playerControl.GainCoinCount++;
                break;
            case CollectionTypes.Coin_Special:
                if (values.Length > 0)
                {
                    CollectedCoins += (uint)((values[0] + mainAttribute.CoinBonus) * (1f + mainAttribute.CoinBonusRate));
                }
                break;
            case CollectionTypes.SkillDurationExtend:
                if (values.Length > 0)
                {
                    mainAttribute.ExtendBuffDuration(mainAttribute.charaSkill, values[0]);
                }
                break;
            case CollectionTypes.Score:
                break;
        }
    }

    /// <summary>
    /// Only the local player's orbs count. Normal orbs add to orbCounter and to one slot of
    /// GainOrbCounts: wind goes to slot 1, water to slot 2 and fire to slot 0. Special orbs queue
    /// element index 1 (wind), 2 (water) or 3 (fire), start the character attack and show the big
    /// character, whose animation then launches the effect.
    /// </summary>
    public void GainOrb(PlayerControl playerControl, Orb.OrbType type)
    {
        if (!playerControl || !playerControl.IsSelf)
            return;
        switch (type)
        {
            case Orb.OrbType.Water:
            case Orb.OrbType.Fire:
            case Orb.OrbType.Wind:
                orbCounter++;
                comboBonus = comboCounter * 0.001f;
                int index = 0;
                switch (type)
                {
                    case Orb.OrbType.Wind:
                        index = 1;
                        playerControl.GainOrbCounts[1]++;
                        break;
                    case Orb.OrbType.Water:
                        index = 2;
                        playerControl.GainOrbCounts[2]++;
                        break;
                    case Orb.OrbType.Fire:
                        index = 3;
                        playerControl.GainOrbCounts[0]++;
                        break;
                }
                break;
            case Orb.OrbType.WaterSpecial:
            case Orb.OrbType.FireSpecial:
            case Orb.OrbType.WindSpecial:
                index = 0;
                switch (type)
                {
                    case Orb.OrbType.WindSpecial:
                        index = 1;
                        break;
                    case Orb.OrbType.WaterSpecial:
                        index = 2;
                        break;
                    case Orb.OrbType.FireSpecial:
                        index = 3;
                        break;
                }
                bigEffectQueue.Enqueue(index);
                MainPlayerControl.CharaAttack(index);

                CheckBigEffect();
                break;
        }
    }

    /// <summary>
    /// 撿到電池道具
    /// </summary>
    public void GainENBoost(float baseValue, Energyboost.ValueTypes type)
    {
        MainPlayerControl.GainENBoost(baseValue, type);
    }
    /// <summary>
    /// 撿到隨機技能盒道具
    /// </summary>
    public void GainRandomBox()
    {
        if (MainPlayerControl.RandomBoxSkill != null)
        {//撿到隨機技能道具時有技能存起來不換技能
            return;
        }
        int nowRank = GetCurrentRank();
        if (nowRank == MultiplayerManager.NetworkPlayers.Count)
        {
            nowRank = MultiplayerManager.MaxPlayersPerRoom;
        }
        GainRandomBox(nowRank);
    }
    /// <summary>
    /// Weighted pick: the weights are summed, a value in [0, sum] is drawn, and weights are
    /// subtracted in order until the value falls inside one. With weights 50, 30 and 20, a draw of
    /// 65 passes the first (65 − 50 = 15) and lands in the second. If nothing is picked, such as
    /// with an empty table, the UI is left unchanged.
    /// </summary>
    private void GainRandomBox(int randomBoxID)
    {
        List<object> randomBoxProbabilityData = DataTableManager.GetData(EnumDataTables.RandomBox, randomBoxID) as List<object>;
        if (randomBoxProbabilityData == null)
            return;

        List<RandomBoxData> allRandomSkill = new List<RandomBoxData>();
        List<string> allRandomSkillIcon = new List<string>();

        foreach (object o in randomBoxProbabilityData)
        {
            if (o is RandomBoxData)
            {
                allRandomSkill.Add(o as RandomBoxData);
            }
        }
        ///隨機數只能為大於0之數
        float sum = 0;
        for (int i = 0; i < allRandomSkill.Count; i++)
        {
            sum += allRandomSkill[i].SkillProbability;

            SkillData tempSkillData = DataTableManager.GetData(EnumDataTables.Skill, allRandomSkill[i].RandomSkillName) as SkillData;
            if (!string.IsNullOrEmpty(tempSkillData.SkillIcon))
            {
                allRandomSkillIcon.Add(tempSkillData.SkillIcon);
            }
        }
        float odds = UnityEngine.Random.Range(0, sum);
        for (int i = 0; i < allRandomSkill.Count; i++)
        {
            if (odds < allRandomSkill[i].SkillProbability)
            {
                MainPlayerControl.SetRandomBoxSkill(allRandomSkill[i].RandomSkillName);
                break;
            }
            else
            {
                odds -= allRandomSkill[i].SkillProbability;
            }
        }

        if (MainPlayerControl.RandomBoxSkill == null)
        {
            return;
        }
        // With more than one candidate icon the UI also gets the full list together with the
        // chosen icon.
        if (allRandomSkillIcon.Count > 1)
        {
            MultiPlayerLevelUIControl.SetRandomBoxSkillIcon(MainPlayerControl.RandomBoxSkill.SkillIcon, allRandomSkillIcon);
        }
        else
        {
            MultiPlayerLevelUIControl.SetRandomBoxSkillIcon(MainPlayerControl.RandomBoxSkill.SkillIcon);
        }
    }

    /// <summary>
    /// Returns a finished projectile to the effect pool.
    /// </summary>
    public void ProjectileObjectFinished(Projectile pobj)
    {
        if (pobj)
            EffectPool.RecycleInstance(pobj.gameObject);
    }

    /// <summary>
    /// A one-slot buffer reused by every linecast so no array is allocated per hit; the mask
    /// selects layer 12 only.
    /// </summary>
    RaycastHit2D[] hit = new RaycastHit2D[1];
    int enemyMask = 1 << 12;

    /// <summary>
    /// Set as the enemy's trigger callback in SpawnEnemy. A linecast from the projectile to the
    /// enemy centre gives the first layer-12 surface point as the impact point; if it hits nothing,
    /// the projectile's own position is used.
    /// </summary>
    private void ProjectileObjectHit(NPCControl npcc, Collider2D other)
    {
        //使用 2DLAYout 的LINE cast 有一種可能在飛彈碰觸到怪時，射線方位上不正確怪的情形發生，可能是怪的Color剛好存才在Y軸上，Y軸的位置太肥貼了关到什麼就才什麼，所以使用2DRaycast的方式解決此問題
        if (Physics2D.LinecastNonAlloc(other.transform.position, npcc.transform.position, hit, enemyMask) > 0)
        {
            ProjectileObjectHitHandle(npcc, other.gameObject, hit[0].point);
        }
        else
        {
            ProjectileObjectHitHandle(npcc, other.gameObject, other.transform.position);
        }
    }

    /// <summary>
    /// Reads the projectile's tag from Projectile.intTag or from a TriggerEnter2DReceiver, and tag
    /// 0 is ignored. Tags 1 to 3 stop the projectile and return it to the pool after its particle
    /// lifetime, or 0.5 s without particles; higher tags only lose their collider and keep moving.
    /// </summary>
    private void ProjectileObjectHitHandle(NPCControl npcc, GameObject pogo, Vector3 hitPos)
    {
        if (!pogo) return;
        float destroyDelay = 0.5f;
        int intTag = 0;
        ParticleSystem ps = pogo.GetComponent<ParticleSystem>();
        if (ps)
        {
            destroyDelay = ps.startLifetime;
        }
        Projectile po = pogo.GetComponent<Projectile>();
        if (po)
        {
            if (po.intTag <= 3)
            {
                po.Stop();
            }
            else
            {
                Collider2D poCollider = pogo.GetComponent<Collider2D>();
                if (poCollider) poCollider.enabled = false;
            }
            intTag = po.intTag;
        }
        else
        {
            TriggerEnter2DReceiver receiver = pogo.GetComponent<TriggerEnter2DReceiver>();
            if (receiver)
            {
                intTag = receiver.Tag;
            }
        }
        if (intTag == 0) return;
        ProjectileObjectHit(npcc, intTag, hitPos, pogo.transform.right);

        if (po && po.intTag <= 3)
            EffectPool.RecycleInstance(pogo, destroyDelay);
    }

    /// <summary>
    /// Damage applies only when the hit object is the current enemy. Tags 1 to 3 are pet attacks
    /// for elements 0 to 2 and tags 4 to 6 are character attacks. Damage is base + ceil(base ×
    /// element bonus) + ceil(base × own element bonus) + ceil(base × combo): 100 attack with
    /// bonuses 0.5, 0.1 and 0.05 gives 165 before DamagValue applies levels and defence.
    /// </summary>
    private void ProjectileObjectHit(NPCControl npcc, int intTag, Vector3 pos, Vector3 poRight)
    {
        string effect = string.Empty;
        if (npcc == EnemyControl && EnemyControl != null && npc != null)
        {
            int damage = 0;
            int ele = intTag - 1;
            if (intTag > 0 && intTag <= 3)
            {
                damage = mainAttribute.PetAtk;
                damage += Mathf.CeilToInt(mainAttribute.PetAtk * GameFormula.GetElementAttackBonus(ele, (npc.MobElement - 1)));
                damage += Mathf.CeilToInt(mainAttribute.PetAtk * mainAttribute.PetEleBonus[ele]);
                damage += Mathf.CeilToInt(mainAttribute.PetAtk * comboBonus);
                damage = GameFormula.DamagValue(mainAttribute.PetLV, damage, npc.MobLV, npc.Def);

                effect = mainAttribute.PetHitEffect[ele];
                EnemyControl.Damaged(damage);
            }
            else if (intTag > 3 && intTag <= 6)
            {
                ele = intTag - 4;
                damage = mainAttribute.CharaAtk;
                damage += Mathf.CeilToInt(mainAttribute.CharaAtk * GameFormula.GetElementAttackBonus(ele, npc.MobElement - 1));
                damage += Mathf.CeilToInt(mainAttribute.CharaAtk * mainAttribute.CharaEleBonus[ele]);
                damage += Mathf.CeilToInt(mainAttribute.CharaAtk * comboBonus);
                damage = GameFormula.DamagValue(mainAttribute.CharaLV, damage, npc.MobLV, npc.Def);

                effect = mainAttribute.CharaHitEffect[ele];
                EnemyControl.BigDamaged(damage);
            }

            SendEnemyChange();

            if (Camera.main)
            {
                // The sign of the element bonus picks the HUD style: negative for a weak match,
                // neutral for none, positive for a strong match.
                switch (Math.Sign(GameFormula.GetElementAttackBonus(ele, npc.MobElement - 1)))
                {
                    case -1:
                        HUDManager.ShowValue(HUDManager.HUDValueType.NEGATIVE, damage, Camera.main.WorldToScreenPoint(pos));
                        break;
                    case 0:
                        HUDManager.ShowValue(HUDManager.HUDValueType.NONE, damage, Camera.main.WorldToScreenPoint(pos));
                        break;
                    case 1:
                        HUDManager.ShowValue(HUDManager.HUDValueType.POSITIVE, damage, Camera.main.WorldToScreenPoint(pos));
                        break;
                }

            }

            // On a kill the next spawn is set SpawnDelay seconds ahead, 0.5 s more when the
            // background changes. The body is made dynamic and pushed along the projectile's
            // direction with a force of damage, its animation and collider stop, and the object is
            // destroyed after 3 s. Clearing the references lets Update spawn the next enemy.
            if (npc.CurrentHP <= 0)
            {
                SpawnTime = Time.time + SpawnDelay;

                if (backGroundChangeCounter == GameSetting.EnemyGroup)
                {
                    SpawnTime += 0.5f;
                    backGroundChangeCounter = 0;
                    UnitySingleton<BackgroundManager>.Instance.NextBackground();
                }
                Rigidbody2D ebody = Enemy.GetComponent<Rigidbody2D>();
                ebody.isKinematic = false;
                ebody.constraints = RigidbodyConstraints2D.FreezeRotation;
                ebody.AddForceAtPosition(poRight * damage, pos);

                if (EnemyControl.animator)
                {
                    EnemyControl.animator.enabled = false;
                }

                if (EnemyControl.GetComponent<Collider2D>())
                {
                    EnemyControl.GetComponent<Collider2D>().enabled = false;
                }


                Destroy(Enemy, 3);
                Enemy = null;
                EnemyControl = null;
                npc = null;
            }
        }

        // The hit effect is restarted by toggling it off and on at the impact point, faces back
        // along the projectile's path, and returns to the pool after 0.4 s.
        GameObject po = EffectPool.GetGameObjectInstance(effect);
        if (!po)
        {
            return;
        }
        po.SetActive(false);
        po.transform.position = pos;
        po.transform.right = -poRight;
        po.SetActive(true);

        EffectPool.RecycleInstance(po, 0.4f);
    }


    /// <summary>
    /// Picks the next debut entry in order: with 3 entries, counters 0, 1, 2 and 3 pick entries 0,
    /// 1, 2 and 0. It makes sure the enemy has an NPCControl and a Rigidbody2D, which stays
    /// kinematic until the enemy dies, then hooks projectile hits and announces the change.
    /// </summary>
    private void SpawnEnemy()
    {
        MobDebut debut = EnemyList[EnemyCounter++ % EnemyList.Count];
        Enemy = GameObject.Instantiate(ResourceCenter.Load("Prefabs/Mob/" + debut.MobObject)) as GameObject;
        EnemyControl = Enemy.GetComponent<NPCControl>() ? Enemy.GetComponent<NPCControl>() : Enemy.AddComponent<NPCControl>();
        if (!Enemy.GetComponent<Rigidbody2D>()) Enemy.AddComponent<Rigidbody2D>().isKinematic = true;
        npc = new NPC(debut);
        EnemyControl.npcData = npc;
        EnemyControl.player = Player;
        EnemyControl.TriggerEnterCallBack = ProjectileObjectHit;
        backGroundChangeCounter++;
        SendEnemyChange();
    }

    #region 替主角製造拍打效果
    /// <summary>
    /// Replaces the big character under bigCharaRoot with the prefab named by the attribute,
    /// registers its animation events and keeps it hidden until CheckBigEffect shows it.
    /// </summary>
    private void SetBigCharaGameObject()
    {
        if (mainAttribute == null || mainAttribute == null)
            return;

        if (bigCharaGO)
        {
            Destroy(bigCharaGO);
        }
        bigCharaGO = ResourceCenter.Load("Prefabs/Role/" + mainAttribute.BigCharaObject) as GameObject;
        if (bigCharaGO)
        {
            bigCharaGO = GameObject.Instantiate(bigCharaGO) as GameObject;
            bigCharaGO.transform.parent = bigCharaRoot.transform;
            bigCharaGO.transform.localScale = Vector3.one;
            AnimationEventReceiver anim = bigCharaGO.GetComponent<AnimationEventReceiver>();
            if (!anim)
            {
                anim = bigCharaGO.AddComponent<AnimationEventReceiver>();
            }
            anim.RegisterEvent(AnimationClipTag);
            bigCharaGO.SetActive(false);
            bigCharaAnim = bigCharaGO.GetComponent<Animator>();
        }
    }

    /// <summary>
    /// On "hit", dequeues one element index from 1 to 3 and launches that character attack effect
    /// from the big character to the off-screen end point, tagged index + 3 so it counts as a
    /// character attack and parented to the camera so it keeps its place on screen. On "end", the
    /// big character is hidden and the attack stops if the queue is empty; otherwise the next
    /// queued attack plays.
    /// </summary>
    private void AnimationClipTag(string tag)
    {
        switch (tag.ToLower())
        {
            case "hit":
                if (bigEffectQueue.Count == 0)
                {
                    break;
                }
                int effectIndex = bigEffectQueue.Dequeue();
                if (effectIndex < 1 || effectIndex > 3)
                {
                    break;
                }
                GameObject effectObject = null;
                if (EffectPool)
                {
                    effectObject = EffectPool.GetGameObjectInstance(mainAttribute.CharaAttackEffect[effectIndex - 1]);
                }
                if (!effectObject)
                {
                    break;
                }
                Projectile effectPO = effectObject.GetComponent<Projectile>();
                if (!effectPO)
                {
                    // Effects without a Projectile get one that lasts 1.5 seconds.
                    effectPO = effectObject.AddComponent<Projectile>();
                    effectPO.DurationType = DurationTypes.Time;
                    effectPO.duration = 1.5f;
                }
                if (effectPO.DurationType == DurationTypes.Hit)
                {
                    // Effects that end on a hit get a move speed of at least 1, so a speed of 0
                    // becomes 1 and 2.5 stays 2.5.
                    effectPO.moveSpeed = Mathf.Max(effectPO.moveSpeed, 1f);
                }
                if (effectPO.GetComponent<Collider2D>())
                {
                    effectPO.GetComponent<Collider2D>().enabled = true;
                }
                NGUITools.SetLayer(effectObject, 13);
                effectPO.intTag = effectIndex + 3;
                effectPO.MoveSpace = Space.Self;
                effectPO.transform.parent = Camera.main.transform;//效果物件在螢幕上不會變位

                if (effectPO.GetComponent<Renderer>())
                {
                    //把寄件根據入腳點擺放到撲人身上
                    Vector3 posOffset = effectPO.transform.position - effectPO.GetComponent<Renderer>().bounds.center;
                    effectPO.StartMove(Camera.main.transform.InverseTransformPoint(bigCharaGO.transform.position) + posOffset, bigEffectEndLoaclPos + posOffset, BigAttackEffectEnd);
                }
                else
                {
                    effectPO.StartMove(Camera.main.transform.InverseTransformPoint(bigCharaGO.transform.position), bigEffectEndLoaclPos, BigAttackEffectEnd);
                }
                break;
            case "end":
                if (bigEffectQueue.Count == 0)
                {
                    bigCharaGO.SetActive(false);
                    if (MainPlayerControl)
                    {
                        MainPlayerControl.CharaStopAttack();
                    }
                }
                else
                {
                    MainPlayerControl.CharaAttack(bigEffectQueue.Peek());
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Called when a big attack effect finishes moving; returns it to the pool.
    /// </summary>
    private void BigAttackEffectEnd(Projectile po)
    {
        EffectPool.RecycleInstance(po.gameObject);
    }
    #endregion

    /// <summary>
    /// The pool's loader: it instantiates the prefab from Prefabs/Effect and stamps the requested
    /// name as the instance ID, or returns null when there is no such prefab.
    /// </summary>
    private GameObject LoadEffect(string name)
    {
        GameObject go = ResourceCenter.Load(string.Format("Prefabs/Effect/{0}", name)) as GameObject;
        if (go)
        {
            go = GameObject.Instantiate(go) as GameObject;
            GameObjectInstance goInstance = go.GetComponent<GameObjectInstance>();
            if (!goInstance)
            {
                goInstance = go.AddComponent<GameObjectInstance>();
            }
            goInstance.ID = name;
        }
        return go;
    }

    /// <summary>
    /// Fills the pool with 100 instances each of the wind, fire and ice bullet effects.
    /// </summary>
    private void InitPetAttackEffect()
    {
        #region WindEffect
        for (int i = 0; i < 100; i++)
        {
            GameObject go = LoadEffect("bullet_wind");
            EffectPool.RecycleInstance(go);
        }
        #endregion

        #region FireEffect
        for (int i = 0; i < 100; i++)
        {
            GameObject go = LoadEffect("bullet_fire");
            EffectPool.RecycleInstance(go);
        }
        #endregion

        #region IceEffect
        for (int i = 0; i < 100; i++)
        {
            GameObject go = LoadEffect("bullet_ice");
            EffectPool.RecycleInstance(go);
        }
        #endregion

    }

    /// <summary>
    /// Preloads the character, pet and treasure skills of every network player that has an
    /// attribute, plus every skill in random-box tables 1 to MaxPlayersPerRoom, the same range
    /// GainRandomBox can request.
    /// </summary>
    private void PreLoadAllSkillObject()
    {
        #region 角色相關技能
        foreach (PlayerControl playerCtrl in MultiplayerManager.NetworkPlayers)
        {
            if (playerCtrl.Attribute != null)
            {
                PreLoadSkillObject(playerCtrl.Attribute.charaSkill);

                if (playerCtrl.Attribute.petSkills != null)
                {
                    for (int i = 0; i < playerCtrl.Attribute.petSkills.Length; i++)
                    {
                        if (playerCtrl.Attribute.petSkills[i] != null)
                        {
                            PreLoadSkillObject(playerCtrl.Attribute.petSkills[i]);
                        }
                    }
                }

                if (playerCtrl.Attribute.currentTreasure != null)
                {
                    for (int i = 0; i < playerCtrl.Attribute.currentTreasure.Length; i++)
                    {
                        if (playerCtrl.Attribute.currentTreasure[i] != null)
                        {
                            PreLoadSkillObject(playerCtrl.Attribute.currentTreasure[i].SkillID);
                        }
                    }
                }
            }
        }
        #endregion

        #region 道具相關技能
        for (int i = 1; i <= MultiplayerManager.MaxPlayersPerRoom; i++)
        {
            List<object> randomBoxProbabilityData = DataTableManager.GetData(EnumDataTables.RandomBox, i) as List<object>;
            if (randomBoxProbabilityData == null)
                continue;
            foreach (object o in randomBoxProbabilityData)
            {
                if (o is RandomBoxData)
                {
                    PreLoadSkillObject((o as RandomBoxData).RandomSkillName);
                }
            }
        }
        #endregion
    }

    public void PreLoadSkillObject(ushort skillID)
    {
        PreLoadSkillObject(new Skill(skillID));
    }

    /// <summary>
    /// Starts asynchronous loads of the skill's main object, its hit effect and each extra effect,
    /// with no callback.
    /// </summary>
    public void PreLoadSkillObject(Skill skill)
    {
        if (skill == null)
        {
            return;
        }

        ResourceCenter.LoadAsync(string.Format("Prefabs/Effect/{0}", skill.SkillGameObject), null);
        ResourceCenter.LoadAsync(string.Format("Prefabs/Effect/{0}", skill.SkillHitEffect), null);

        for (int i = 0; i < skill.effectObject.Length; i++)
        {
            ResourceCenter.LoadAsync(string.Format("Prefabs/Effect/{0}", skill.effectObject[i]), null);
        }
    }

    /// <summary>
    /// Sprites are moved to the Foreground sorting layer with an order of at least 3: an order of 1
    /// becomes 3 and 5 stays 5.
    /// </summary>
    public GameObject LoadSkillObject(string name)
    {
        GameObject go = ResourceCenter.Load(string.Format("Prefabs/Effect/{0}", name)) as GameObject;
        if (go)
        {
            go = GameObject.Instantiate(go) as GameObject;
            foreach (SpriteRenderer spry in go.GetComponentsInChildren<SpriteRenderer>(true))
            {
                spry.sortingLayerName = "Foreground";
                spry.sortingOrder = Mathf.Max(3, spry.sortingOrder);
            }
            return go;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Only one skill background exists at a time; the ID is written with two digits, so 7 gives
    /// "Dynamic_Skills_07".
    /// </summary>
    public void ShowSkillBackground(ushort bgID)
    {
        if (SkillEffectBackground)
        {
            HideSkillBackground();
        }

        SkillEffectBackground = EffectPool.GetGameObjectInstance(string.Format("Dynamic_Skills_{0:00}", bgID));
        if (SkillEffectBackground)
        {
            SkillEffectBackground.transform.parent = m_LevelCamera.transform;
            SkillEffectBackground.transform.localPosition = Vector3.forward;
        }
    }

    public void HideSkillBackground()
    {
        if (SkillEffectBackground)
        {
            EffectPool.RecycleInstance(SkillEffectBackground);
            SkillEffectBackground = null;
        }
    }

    /// <summary>
    /// Freezes the big character's animator while paused; on resume it shows the big character
    /// again if attacks are still queued.
    /// </summary>
    private void GameIsPause(bool isPause)
    {
        if (bigCharaAnim)
        {
            bigCharaAnim.enabled = !isPause;
        }

        if (!isPause)
        {
            CheckBigEffect();
        }
    }

    public void ShowHighSpeedEffect(bool isShow)
    {
        if (HighSpeedEffect)
            HighSpeedEffect.SetActive(isShow);
    }

    /// <summary>
    /// Goes through GameManager's MainLevelControl rather than this instance. Convert.ToUInt32
    /// rounds halves to even, so 2.5 exp adds 2, while coins are rounded up first, so 2.5 coins add
    /// 3.
    /// </summary>
    private void BuffEffectTriggered(BuffEffectTypes effectType, float value)
    {
        switch (effectType)
        {
            case BuffEffectTypes.ExtraExp:
                UnitySingleton<GameManager>.Instance.MainLevelControl.GainedExp += System.Convert.ToUInt32(value);
                break;
            case BuffEffectTypes.ExtraCoin:
                UnitySingleton<GameManager>.Instance.MainLevelControl.CollectedCoins += System.Convert.ToUInt32(Mathf.Ceil(value));
                break;
        }
    }

    /// <summary>
    /// A finished player returns its stored rank. Otherwise the unfinished players are sorted by x
    /// in descending order, with missing players last, and the rank is the local player's place
    /// among them plus the number of finished players: with 2 finished and the local player
    /// second-furthest of the rest, 1 + 1 + 2 = 4.
    /// </summary>
    public int GetCurrentRank()
    {
        int result;
        if (_goalResult.TryGetValue(MainPlayerControl.ID, out result))
        {
            return result;
        }
        List<PlayerControl> otherPlayers = new List<PlayerControl>();
        foreach (PlayerControl pc in MultiplayerManager.NetworkPlayers)
        {
            if (!_goalResult.ContainsKey(pc.ID))
            {
                otherPlayers.Add(pc);
            }
        }
        otherPlayers.Sort((p1, p2) =>
        {
            if (p1 && p2)
            {
                return -p1.transform.position.x.CompareTo(p2.transform.position.x);
            }
            else if (p1)
            {
                return -1;
            }
            else if (p2)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
        );

        return otherPlayers.IndexOf(MainPlayerControl) + 1 + _goalResult.Count;
    }

    /// <summary>
    /// Progress is x divided by the current level length, so x 250 of 1000 gives 0.25; an unknown
    /// ID gives -1.
    /// </summary>
    public float GetPlayerProgress(int playerID)
    {
        PlayerControl target = MultiplayerManager.NetworkPlayers.Find(p => p.ID == playerID);
        if (target)
        {
            return target.transform.position.x / UnitySingleton<LevelManager>.Instance.CurrentLevelLength;
        }
        return -1f;

    }
    public void TriggerInfinityFloor(bool open)
    {
        if (InfinityFloor) InfinityFloor.SetActive(open);
    }

    /// <summary>
    /// Total damage dealt to other players; each unit is worth 100 points in CalculateFinalScore.
    /// </summary>
    private float totalDamage;
    public void CountMyDamageToOthers(float newDamage)
    {
        totalDamage += newDamage;
    }
    /// <summary>
    /// Player ID to the live mini camera for players ahead (right) or behind (left); each side has
    /// three viewport slot positions, listed below.
    /// </summary>
    private Dictionary<int, GameObject> miniCamerasRight = new Dictionary<int, GameObject>();//創立玩家分割畫面
    private Dictionary<int, GameObject> miniCamerasLeft = new Dictionary<int, GameObject>();//創立玩家分割畫面
    private int miniCameraNumber = 3;//創立玩家分割畫面

    private Vector2[] miniCameraPositionRight = new Vector2[]{new Vector2(0.89f, 0.71f),
        new Vector2(0.89f, 0.54f),new Vector2(0.78f, 0.63f)};

    private Vector2[] miniCameraPositionLeft = new Vector2[]{new Vector2(0.01f, 0.71f),
        new Vector2(0.01f, 0.53f),new Vector2(0.12f, 0.62f)};
    /// <summary>
    /// 創立玩家分割畫面
    /// </summary>
    /// <param name="target"></param>
    public void SetMiniCamera(PlayerControl target)
    {
        removeNullMiniCameras(ref miniCamerasRight);
        removeNullMiniCameras(ref miniCamerasLeft);

        Dictionary<int, GameObject> camerasDictionary = miniCamerasLeft;
        Vector2[] pos = miniCameraPositionLeft;

        bool isRight = false;
        if (target.transform.position.x > Player.transform.position.x)
        {
            isRight = true;
            camerasDictionary = miniCamerasRight;
            pos = miniCameraPositionRight;
        }
        List<GameObject> liveCameras = new List<GameObject>(camerasDictionary.Values);
        // A slot is free when no live camera's rect starts at that position; the rects are built
        // from these same array values, so exact equality matches them.
        int slot = Array.FindIndex(pos, p => !liveCameras.Exists(c => c.GetComponent<Camera>().rect.x == p.x && c.GetComponent<Camera>().rect.y == p.y));
        GameObject miniCamera = new GameObject("miniCamera");
        if (camerasDictionary.ContainsKey(target.ID))
        {
            camerasDictionary[target.ID] = miniCamera;
        }
        else
        {
            camerasDictionary.Add(target.ID, miniCamera);
        }

        Camera cameraComponent = miniCamera.AddComponent<Camera>();
        Camera mainCamera = Camera.main.GetComponent<Camera>();
        cameraComponent.CopyFrom(mainCamera);
        cameraComponent.depth = 1f;
        cameraComponent.rect = new Rect(pos[slot].x,
                                        pos[slot].y,
                                        0.1f, 0.14f);
        cameraComponent.clearFlags = CameraClearFlags.Depth;
        cameraComponent.orthographicSize = 1.0f;
        cameraComponent.cullingMask = 1 << LayerMask.NameToLayer("Characters") | 1 << LayerMask.NameToLayer("CharactersOnUpPlatform") | 1 << LayerMask.NameToLayer("CharactersOnMidPlatform");

        miniCamera.transform.parent = target.transform;
        miniCamera.transform.localPosition = new Vector3(0, 0, -10);
        miniCamera.transform.localScale = Vector3.one;

        UnityEngine.Object.Destroy(miniCamera, 3f);

        MultiPlayerLevelUIControl.ShowNotifyWindow(isRight, slot, 3f);
    }

    /// <summary>
    /// Removes the projectile from the shared carrier list, plays its skill's hit effect at its
    /// position for 3 seconds, and destroys it.
    /// </summary>
    public void OnProjectileFinished(Projectile projectile)
    {
        if (!projectile)
        {
            return;
        }

        AllSkillCarriers.Remove(projectile);

        GameObject effectGO = UnitySingleton<GameManager>.Instance.MainLevelControl.LoadSkillObject(projectile.CarrySkill.SkillHitEffect);
        if (effectGO)
        {
            effectGO.SetActive(false);
            effectGO.transform.position = projectile.transform.position;
            effectGO.SetActive(true);
            Destroy(effectGO, 3);
        }

        Destroy(projectile.gameObject);
    }

    /// <summary>
    /// Destroyed cameras compare equal to null in Unity, so entries end up here after their
    /// 3-second lifetime; keys are collected first because removing entries while enumerating a
    /// Dictionary throws.
    /// </summary>
    private void removeNullMiniCameras(ref Dictionary<int, GameObject> dictionary)
    {
        List<int> nullObjects = new List<int>();
        foreach (KeyValuePair<int, GameObject> pair in dictionary)
        {
            if (pair.Value == null)
            {
                nullObjects.Add(pair.Key);
            }
        }
        foreach (int key in nullObjects)
        {
            dictionary.Remove(key);
        }
    }

    /// <summary>
    /// Takes ownership of every NPC runner, switches it to automatic control, revives it if dead
    /// (reviving at the top when its y is below -2.505) and routes its later deaths to PlayerDead.
    /// </summary>
    public void TakeAIControl()
    {
        foreach (PlayerControl playerControl in MultiplayerManager.NetworkPlayers)
        {
            if (playerControl.IsNPC)
            {
                playerControl.photonView.RequestOwnership();
                playerControl.Attribute = playerControl.Attribute;
                playerControl.IsAutoControl = true;
                if (playerControl.IsDead)
                {
                    playerControl.StartRunRevive(playerControl.transform.position.y < -2.505f);
                }
                playerControl.RegisterDeadCallBack(PlayerDead);
            }
        }
    }
    /// <summary>
    /// Shows the big character when attacks are queued and the level is not finished; its animation
    /// events then work through the queue.
    /// </summary>
    private void CheckBigEffect()
    {
        if (!finished && bigEffectQueue.Count > 0)
        {
            bigCharaGO.SetActive(true);
        }
    }

    /// <summary>
    /// Loads level scenes one after another until Goal.FinalGoal exists. The name comes from the
    /// test scene setting, the tutorial sequence, the opening sequence or a random pick by
    /// difficulty. Each new root is placed one LevelLength after the current root, which becomes
    /// the previous root. NextScene lives outside the loop, so after the tutorial scenes run out
    /// the last name is reused. A frame passes between iterations.
    /// </summary>
    public IEnumerator LoadAllScene()
    {
        string NextScene = string.Empty;
        while (Goal.FinalGoal == null)
        {
            if (UnitySingleton<LevelManager>.Instance.TestScene)
            {
                NextScene = UnitySingleton<LevelManager>.Instance.TestSceneName;
            }
            else
            {
                #region 修改自動產生關卡部分
                if (UnitySingleton<TutorialManager>.Instance.IsInTutorial)
                {
                    if (!UnitySingleton<LevelManager>.Instance.TutorialSceneDone)
                    {
                        NextScene = UnitySingleton<LevelManager>.Instance.NextTutorialScene();
                    }
                }
                else if (!UnitySingleton<LevelManager>.Instance.BeginSceneDone)
                {
                    NextScene = UnitySingleton<LevelManager>.Instance.NextBeginScene();
                }
                else
                {
                    NextScene = UnitySingleton<LevelManager>.Instance.GetRandomSceneNameOfDifficulty();
                }

                #endregion
            }
            UnitySingleton<UIManager>.Instance.ShowDebugText(NextScene);
            UnitySingleton<LevelManager>.Instance.SetCurrentLevelName(NextScene);

            UnitySingleton<LevelManager>.Instance.SetLevelRootPos(
                UnitySingleton<LevelManager>.Instance.CurrentLevelRoot.transform.position +
                new Vector3(LevelManager.LevelLength, 0));

            UnitySingleton<LevelManager>.Instance.SetPreviousLevelRoot(UnitySingleton<LevelManager>.Instance.CurrentLevelRoot);

            if (!string.IsNullOrEmpty(NextScene))
            {
                yield return ResourceCenter.LoadLevelAdditiveAsync(NextScene);
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Pickup kinds handled by GainObject; Score is accepted there but changes nothing.
    /// </summary>
    public enum CollectionTypes
    {
        /// <summary>
        /// 金币
        /// </summary>
        Coin,
        /// <summary>
        /// 特殊金币
        /// </summary>
        Coin_Special,
        /// <summary>
        /// 气球
        /// </summary>
        Balloon,
        /// <summary>
        /// 中气球
        /// </summary>
        Balloon_Medium,
        /// <summary>
        /// 大气球
        /// </summary>
        Balloon_Large,
        SkillDurationExtend,
        Score
    }
}
