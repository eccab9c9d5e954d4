/*
 * Drives the in-race HUD for a multiplayer run. It maps each networked player to a marker on a
 * progress bar, shows the local rank and equipped treasures, tracks pet skill charge and a
 * random-box button, and forwards jump, slide, skill and leave input to the level controller
 * reached through GameManager. Setup happens in OnEnable. Every frame, Update calls the
 * updateAction delegate, which always holds BaseUpdate and, while a random-box roll animates, also
 * RandomBoxUpdate. Static methods reach the last awakened instance through a static field and do
 * nothing while it is unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;

public class MultiPlayerLevelUIControl : MonoBehaviour
{

    private const ushort UseItemHintFormat = 5236;
    private const ushort LeaveGameHint = 5237;

    /// <summary>
    /// Target of the static entry points. Awake assigns it, and it keeps pointing at the last
    /// instance that woke even if an earlier one is still alive.
    /// </summary>
    private static MultiPlayerLevelUIControl instance = null;

    [Serializable]
    public class RankDisplay
    {
        [HideInInspector]
        public int PlayerID;

        public GameObject RootGO;
        /// <summary>
        /// One progress-bar marker: RootGO is moved along the bar and PlayerIcon shows that
        /// player's character.
        /// </summary>
        public UISprite PlayerIcon;
    }

    [Serializable]
    public struct PetSkillIconButton
    {
        public UIButton Button;

        public UISprite FillMask;
        public UISprite FillIcon;
        public UISprite FadeIcon;

        public void SetIcon(string iconName)
        {
            if (FillIcon)
            {
                FillIcon.spriteName = iconName;
            }
            if (FadeIcon)
            {
                FadeIcon.spriteName = iconName;
            }
        }

        public void SetFillAmount(float value)
        {
            if (FillIcon)
            {
                FillIcon.fillAmount = value;
            }
            if (FillMask)
            {
                FillMask.fillAmount = value;
            }
        }
    }

    /// <summary>
    /// Marker positions for progress 0 and 1, in the local space of the markers' parent. BaseUpdate
    /// interpolates between them, and the editor gizmo draws the same line.
    /// </summary>
    public Vector3 RaceProgressStartPosition;
    public Vector3 RaceProgressEndPosition;

    [SerializeField]
    private RankDisplay selfRankDisplay;
    [SerializeField]
    private RankDisplay[] playerRankDisplay = new RankDisplay[] { };

    /// <summary>
    /// Player ID to marker, rebuilt by InitPlayer_Instance on each enable. Only players listed here
    /// are moved each frame.
    /// </summary>
    private Dictionary<int, RankDisplay> playerDisplay = new Dictionary<int, RankDisplay>();

    [SerializeField]
    private MultiStateSprite rankDisplayIcon;

    [SerializeField]
    private GameObject pauseUI;

    private System.Action<bool> actionControlUp;
    private System.Action<bool> actionControlDown;

    [SerializeField]
    private UISprite[] equipTreasure = new UISprite[] { };

    [SerializeField]
    private MultiStateSprite[] equipTreasureBorder = new MultiStateSprite[] { };

    [SerializeField]
    private GameObject ControlDevices;

    [SerializeField]
    private UIButton RandomBoxButton;
    [SerializeField]
    private UISprite RandomBoxButtonIcon;
    /// <summary>
    /// Tween on the random-box icon, found in Awake. It is rewound and disabled when a roll starts
    /// and replayed when the roll settles.
    /// </summary>
    private UITweener RandomBoxButtonIconEffect;
    private float randomBoxDuration;
    /// <summary>
    /// Seconds until the next random icon swap during a roll; it is reset to 0.05 after each swap.
    /// </summary>
    private float randomBoxChangeIconDuration;
    private string randomBoxItemIconName;
    private List<string> randomBoxItemIcons = new List<string>();

    [SerializeField]
    private UIButton useSkillBtn;

    [SerializeField]
    private PetSkillIconButton[] PetSkillButtons = new PetSkillIconButton[] { };

    [SerializeField]
    private GameObject[] HitNotifyWindowsRight = new GameObject[] { };
    [SerializeField]
    private GameObject[] HitNotifyWindowsLeft = new GameObject[] { };

    void Awake()
    {
        if (instance != null)
        {
            CommonFunction.DebugError("MultiPlayerLevelUIControl duplicate instance");
        }

        instance = this;

        if (RandomBoxButtonIcon)
        {
            RandomBoxButtonIconEffect = RandomBoxButtonIcon.GetComponent<UITweener>();
        }

        // Update calls this delegate every frame with no null check, so it has to be set here
        // before the first Update.
        updateAction = BaseUpdate;
    }

    void OnEnable()
    {
        // Coroutines stop when the object is deactivated, so a hit window shown at that moment
        // would stay on; all of them are hidden again on enable.
        foreach (GameObject item in HitNotifyWindowsRight)
        {
            item.SetActive(false);
        }

        foreach (GameObject item in HitNotifyWindowsLeft)
        {
            item.SetActive(false);
        }

        // Slot i shows the treasure equipped in slot i. An empty slot disables its sprite rather
        // than clearing the sprite name.
        for (int i = 0; i < equipTreasure.Length; i++)
        {
            Treasure treasure = UnitySingleton<GameManager>.Instance.GetCurrentEquipedTreasure(i);

            if (treasure != null)
            {
                equipTreasure[i].enabled = true;
                equipTreasure[i].spriteName = treasure.Icon;
            }
            else
            {
                equipTreasure[i].enabled = false;
            }
        }

        if (pauseUI)
        {
            pauseUI.gameObject.SetActive(false);
        }

        actionControlUp = JumpControl;
        actionControlDown = SlideControl;

        // In the tutorial the controls are always unmirrored. Otherwise the left-right setting
        // flips the control panel horizontally with an x scale of -1.
        if (UnitySingleton<TutorialManager>.Instance.IsInTutorial)
        {
            ControlDevices.transform.localScale = Vector3.one;
        }
        else
        {
            if (!GameSettingsManager.LeftRightControlOn)
                ControlDevices.transform.localScale = Vector3.one;
            else
                ControlDevices.transform.localScale = new Vector3(-1, 1, 1);
        }

        InitPlayer_Instance(MultiplayerManager.NetworkPlayers, PhotonNetwork.player.ID);

        Skill[] petSkills = UnitySingleton<GameManager>.Instance.MainLevelControl.MainPlayerControl.Attribute.petSkills;

        // Only as many buttons as both the skill list and the button array allow are set up. Each
        // starts with an empty fill and is wired to one shared handler, which finds its index from
        // UIButton.current.
        for (int i = 0; i < petSkills.Length && i < PetSkillButtons.Length; ++i)
        {
            PetSkillButtons[i].SetIcon(petSkills[i].SkillIcon);
            PetSkillButtons[i].SetFillAmount(0);
            EventDelegate.Set(PetSkillButtons[i].Button.onClick, PetSkillButtonClick);
        }
    }

    void OnDisable()
    {
    }

    void Update()
    {
        updateAction();
    }

    private System.Action updateAction;

    private void BaseUpdate()
    {
        if (useSkillBtn)
        {
            useSkillBtn.isEnabled = UnitySingleton<GameManager>.Instance.MainLevelControl.IsPlayerSkillReady();
        }

        // Charge is read per index, so button i must match pet skill i as set up in OnEnable.
        for (int i = 0; i < PetSkillButtons.Length; ++i)
        {
            PetSkillButtons[i].SetFillAmount(UnitySingleton<GameManager>.Instance.MainLevelControl.GetPetSkillChargeProgress(i));
        }

        foreach (var pair in playerDisplay)
        {
            float progress = UnitySingleton<GameManager>.Instance.MainLevelControl.GetPlayerProgress(pair.Key);
            // A negative progress hides the marker, and nothing here shows it again before the
            // next OnEnable. Vector3.Lerp clamps the fraction: 0.5 puts the marker halfway, and
            // anything above 1 stays at the end position.
            if (progress >= 0)
            {
                pair.Value.RootGO.transform.localPosition = Vector3.Lerp(RaceProgressStartPosition, RaceProgressEndPosition, progress);
            }
            else
            {
                pair.Value.RootGO.SetActive(false);
            }

        }

        // Rank is 1-based and the sprite states are 0-based, so first place selects state 0.
        rankDisplayIcon.SetState(UnitySingleton<GameManager>.Instance.MainLevelControl.GetCurrentRank() - 1);
    }

    /// <summary>
    /// Only pausing outside the tutorial opens the pause UI; false leaves it as it is.
    /// </summary>
    private void Pause(bool isPause)
    {
        if (isPause && !UnitySingleton<TutorialManager>.Instance.IsInTutorial)
        {
            if (pauseUI)
            {
                pauseUI.gameObject.SetActive(true);
            }
        }
    }

    public void PauseButtonClick()
    {
        if (pauseUI)
        {
            pauseUI.gameObject.SetActive(true);
        }
    }

    public void UnpauseButtonClick()
    {
        if (pauseUI)
        {
            pauseUI.gameObject.SetActive(false);
        }
    }

    public void LeaveButtonClick()
    {
        // Opens a confirmation dialog with LeaveComfirm passed as the callback and null for the
        // other slot, so leaving happens only through that callback.
        SharedMsgUI.Instance.ShowMsg(DataTableManager.GetString(LeaveGameHint), DataTableManager.GetString(5068), DataTableManager.GetString(5067), LeaveComfirm, null);
    }

    void LeaveComfirm()
    {
        if (pauseUI)
        {
            pauseUI.gameObject.SetActive(false);
        }

        UnitySingleton<GameManager>.Instance.MainLevelControl.LeaveStage(0.0f);
    }

	/// <summary>
	/// Press and release share one delegate per direction, called with true and false. The
	/// delegates are set in OnEnable, so input before the first enable is ignored.
	/// </summary>
	public void ControlUpPress()
	{
        if (actionControlUp != null)
		{
			actionControlUp(true);
		}
	}
	public void ControlUpRelease()
	{
        if (actionControlUp != null)
		{
			actionControlUp(false);
		}
	}
	public void ControlDownPress()
	{
        if (actionControlDown != null)
		{
			actionControlDown(true);
		}
	}
	public void ControlDownRelease()
	{
        if (actionControlDown != null)
		{
			actionControlDown(false);
		}
	}
	
	private void JumpControl(bool isPressed)
	{
		// The level controller may be absent, in which case the input is dropped.
		if(UnitySingleton<GameManager>.Instance.MainLevelControl != null) 
			UnitySingleton<GameManager>.Instance.MainLevelControl.PlayerJump(isPressed);
	}
	private void SlideControl(bool isPressed)
	{
		if(UnitySingleton<GameManager>.Instance.MainLevelControl != null)
			UnitySingleton<GameManager>.Instance.MainLevelControl.PlayerSlide(isPressed);
	}

    public void RandomBoxClick()
    {
        if (UnitySingleton<GameManager>.Instance.MainLevelControl != null)
            UnitySingleton<GameManager>.Instance.MainLevelControl.UseRandomBoxSkill();
    }

    private void PetSkillButtonClick()
    {
        for (int i = 0; i < PetSkillButtons.Length; ++i)
        {
            // The loop stops at the first button that matches the one raising the click, and that
            // button's index selects the pet skill.
            if (PetSkillButtons[i].Button == UIButton.current)
            {
                UnitySingleton<GameManager>.Instance.MainLevelControl.UsePetSkill(i);
                break;
            }
        }
    }

    /// <summary>
    /// Splits a sprite name into leading word characters and trailing digits, with group 2 holding
    /// the digits. For example, icon12 gives 12, which matches CharacterID 12 but not 2.
    /// </summary>
    static Regex characterIconRegex = new Regex(@"(\w*?)([0-9]+$)");
    /// <summary>
    /// The local player gets selfRankDisplay, while the others take playerRankDisplay slots in list
    /// order. Players beyond the available slots get no marker. A repeated player ID would make
    /// Dictionary.Add throw.
    /// </summary>
    private void InitPlayer_Instance(List<PlayerControl> players, int mainPlayerID)
    {
        playerDisplay.Clear();

        int idx = 0;
        foreach (PlayerControl pc in players)
        {
            RankDisplay display;
            if (pc.ID == mainPlayerID)
            {
                display = selfRankDisplay;
            }
            else
            {
                if (idx < playerRankDisplay.Length)
                {
                    display = playerRankDisplay[idx];
                    idx++;
                }
                else
                {
                    continue;
                }
            }

            playerDisplay.Add(pc.ID, display);

            if (display.PlayerIcon.atlas != null)
            {
                UISpriteData foundSpriteData = null;
                // Scans every sprite in the atlas without stopping, so when several names end in
                // the same number the last one in the list wins. With no match, the icon is
                // blanked.
                foreach (UISpriteData spriteData in display.PlayerIcon.atlas.spriteList)
                {
                    if (characterIconRegex.IsMatch(spriteData.name))
                    {
                        if (characterIconRegex.Match(spriteData.name).Groups[2].ToString().Equals(pc.Attribute.CharacterID.ToString()))
                        {
                            foundSpriteData = spriteData;
                        }
                    }
                }
                if (foundSpriteData != null)
                {
                    display.PlayerIcon.spriteName = foundSpriteData.name;
                }
                else
                {
                    display.PlayerIcon.spriteName = string.Empty;
                }
            }

            display.RootGO.SetActive(true);
        }

        // idx now counts the slots taken by other players; the remaining slots are hidden so
        // markers from an earlier race do not show.
        for (int i = idx; i < playerRankDisplay.Length; ++i)
        {
            playerRankDisplay[i].RootGO.SetActive(false);
        }
    }

    public static void SetRandomBoxSkillIcon(string skillIcon)
    {
        if (instance)
        {
            instance.SetRandomBoxSkillIcon_Instance(skillIcon);
        }
    }

    /// <summary>
    /// Immediate version: a non-empty icon shows and enables the button with that sprite, and a
    /// null or empty icon hides the button.
    /// </summary>
    private void SetRandomBoxSkillIcon_Instance(string skillIcon)
    {
        if (RandomBoxButton)
        {
            if (!string.IsNullOrEmpty(skillIcon))
            {
                RandomBoxButton.gameObject.SetActive(true);
                RandomBoxButton.isEnabled = true;

                if (RandomBoxButtonIcon)
                {
                    RandomBoxButtonIcon.spriteName = skillIcon;
                }
            }
            else
            {
                RandomBoxButton.gameObject.SetActive(false);
            }
        }
    }

    public static void SetRandomBoxSkillIcon(string skillIcon, List<string> randomList)
    {
        if (instance)
        {
            instance.SetRandomBoxSkillIcon_Instance(skillIcon, randomList);
        }
    }

    /// <summary>
    /// Rolling version: the button is shown but disabled, the final icon and candidate list are
    /// stored, and the tween is rewound. With candidates, RandomBoxUpdate runs for 2 seconds. With
    /// an empty list, the final icon is set at once and the button stays disabled.
    /// </summary>
    private void SetRandomBoxSkillIcon_Instance(string skillIcon, List<string> randomList)
    {
        if (RandomBoxButton)
        {
            if (!string.IsNullOrEmpty(skillIcon))
            {
                RandomBoxButton.gameObject.SetActive(true);
                RandomBoxButton.isEnabled = false;

                randomBoxItemIconName = skillIcon;
                randomBoxItemIcons.Clear();
                randomBoxItemIcons.AddRange(randomList);

                if (RandomBoxButtonIconEffect)
                {
                    RandomBoxButtonIconEffect.ResetToBeginning();
                    RandomBoxButtonIconEffect.enabled = false;
                }

                if (RandomBoxButtonIcon)
                {
                    if (randomList.Count > 0)
                    {
                        randomBoxDuration = 2.0f;
                        // Removing before adding keeps a single RandomBoxUpdate in the delegate
                        // even if a new roll starts during one; the new roll restarts the 2-second
                        // timer.
                        updateAction -= RandomBoxUpdate;
                        updateAction += RandomBoxUpdate;
                    }
                    else
                    {
                        RandomBoxButtonIcon.spriteName = skillIcon;
                    }
                }
            }
            else
            {
                RandomBoxButton.gameObject.SetActive(false);
            }
        }
    }

    private void RandomBoxUpdate()
    {
        randomBoxDuration -= Time.deltaTime;
        randomBoxChangeIconDuration -= Time.deltaTime;

        // Swaps at most once per frame, about every 0.05 seconds, so a 2-second roll shows roughly
        // 40 random candidates.
        if (randomBoxChangeIconDuration < 0)
        {
            randomBoxChangeIconDuration = 0.05f;

            RandomBoxButtonIcon.spriteName = randomBoxItemIcons[UnityEngine.Random.Range(0, randomBoxItemIcons.Count)];
        }

        // When the timer runs out, the handler removes itself, enables the button, shows the
        // stored final icon and replays the tween.
        if (randomBoxDuration < 0)
        {
            RandomBoxButton.isEnabled = true;

            updateAction -= RandomBoxUpdate;
            RandomBoxButtonIcon.spriteName = randomBoxItemIconName;

            if (RandomBoxButtonIconEffect)
            {
                HelpTools.ReplayTween(RandomBoxButtonIconEffect);
            }
        }

    }

    /// <summary>
    /// Editor aid that draws the progress track in the parent's space, the same space the markers'
    /// localPosition uses.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (selfRankDisplay.RootGO && selfRankDisplay.RootGO.transform.parent)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(selfRankDisplay.RootGO.transform.parent.TransformPoint(RaceProgressStartPosition), selfRankDisplay.RootGO.transform.parent.TransformPoint(RaceProgressEndPosition));
        }
    }

    private static readonly ushort[] ItemNameID = { 5260, 5262 };
    public static void ShowNotifyWindow(bool rightside, int whichone, float duration)
    {
        if (instance)
        {
            instance.ShowNotifyWindow_Instance(rightside, whichone, duration);
        }
    }

    private void ShowNotifyWindow_Instance(bool rightside, int whichone, float duration)
    {
        StartCoroutine(showNotifyWindow(rightside, whichone, duration));
    }

    /// <summary>
    /// whichone indexes the right or left window array. The window is hidden after duration seconds
    /// unless the object is deactivated first.
    /// </summary>
    private IEnumerator showNotifyWindow(bool rightside, int whichone, float duration)
    {
        if (rightside)
        {
            HitNotifyWindowsRight[whichone].SetActive(true);
        }
        else
        {
            HitNotifyWindowsLeft[whichone].SetActive(true);
        }

        yield return new WaitForSeconds(duration);

        if (rightside)
        {
            HitNotifyWindowsRight[whichone].SetActive(false);
        }
        else
        {
            HitNotifyWindowsLeft[whichone].SetActive(false);
        }
    }
}
