/*
 * Fills a pet detail panel from one Skateboard record: name, rarity, pet and board images, the
 * reward for the next reward level, the three colored skill effects and, when a character lists
 * this board, a partner line. SetSkateBoardData is the only entry point. It resolves text through
 * DataTableManager string ids and images through SpriteResourceLoader. Each call with a record
 * rewrites every field, so one panel can be reused for another pet.
 */
using UnityEngine;
using System.Linq;

public class PetInfoFromWikiUI : MonoBehaviour
{
    private const ushort MaxLvInfoStringId = 5241;
    private const ushort AbilityTitleStringId = 5058;
    private const ushort BestPartnerStringId = 5059;
    //******************** UI view ********************//
    public UILabel PetNameLabel;    // 寵物名稱
    public UISprite RareSprite;     // 寵物稀有度
    public UI2DSprite Pet2DSprite;  // 寵物圖片
    //****** Max Level Reward ******//
    public UI2DSprite Skateboard2DSprite;//滑板圖片
    public UILabel MaxLvItemInfoLabel;  // 最高等道具說明
    public UILabel MaxLvItemNameLabel;  // 最高等道具名稱
    public UISprite MaxLvItemSprite;   // 最高等道具圖片
    public GameObject GotMaxLvItemGameObject;   // 已獲得最高等道具
    //****** Ability and Attribute ******//
    public UILabel InfoLabel;   // 寵物技能說明
    public UILabel[] SkillInfoLabels = new UILabel[] { };   // 寵物3種效果說明
    public UISprite[] SkillIcons = new UISprite[] { };  // 寵物3種效果icon
    public MultiStateSprite ToggleIcon;
    public Skateboard Skateboard { get; private set; }
    public void SetSkateBoardData(Skateboard skateboard)
    {
        // A null record hides the whole panel and returns before any field is touched, so the
        // previous contents stay underneath.
        gameObject.SetActive(skateboard != null);
        if (skateboard == null) return;

        // 寵物名稱
        PetNameLabel.text = skateboard.SkateboardNAME;
        // 寵物稀有度
        RareSprite.spriteName = skateboard.RareSprite;
        // 寵物圖片
        Pet2DSprite.sprite2D = SpriteResourceLoader.GetPetIcon2DSprite(skateboard);
        //滑板圖片
        Skateboard2DSprite.sprite2D = SpriteResourceLoader.GetSkateboardIcon2DSprite(skateboard);
        // 最高等道具說明
        MaxLvItemInfoLabel.text = string.Format(DataTableManager.GetString(MaxLvInfoStringId), skateboard.NextRewardLevel);
        // The level text above is filled even when there is no next reward; only the name, icon,
        // frame and owned marker depend on it.
        TreasureData nextReward = skateboard.NextLevelReward;
        if (nextReward != null)
        {
            // 最高等道具名稱
            MaxLvItemNameLabel.text = DataTableManager.GetString(nextReward.TreasureNAME);
            // 最高等道具圖片
            MaxLvItemSprite.spriteName = nextReward.Icon;
            // Turning the object off and on again makes Unity run OnDisable and OnEnable on its
            // components, so anything they refresh on enable sees the new sprite name. The frame
            // below is toggled the same way after its state changes.
            MaxLvItemSprite.gameObject.SetActive(false);
            MaxLvItemSprite.gameObject.SetActive(true);
            // 邊框光澤
            ToggleIcon.SetState(nextReward.TreasureRare);
            ToggleIcon.gameObject.SetActive(false);
            ToggleIcon.gameObject.SetActive(true);
            // 是否已獲得最高等道具
            GotMaxLvItemGameObject.SetActive(UnitySingleton<GameManager>.Instance.HasTreasure(nextReward.ID));
        }
        else
        {
            // Without a next reward, the name and icon are blanked, the frame goes to state 0 and
            // the owned marker is hidden, so nothing from a previous pet remains.
            MaxLvItemNameLabel.text = string.Empty;
            MaxLvItemSprite.spriteName = string.Empty;
            ToggleIcon.SetState(0);
            GotMaxLvItemGameObject.SetActive(false);
        }
        // InfoLabel is optional. When it is assigned, it gets the ability title, the pet's own
        // skill text and a newline, and the partner line further down is appended after that
        // newline.
        if(InfoLabel)
            InfoLabel.text = string.Format("{0}{1}\n", DataTableManager.GetString(AbilityTitleStringId), DataTableManager.GetString(skateboard.Skill.SkillInfo));

        // 寵物3種效果說明
        SkillData[] effects = new SkillData[] { 
                    DataTableManager.GetData(EnumDataTables.Skill, skateboard.SkillID_Red) as SkillData,
                    DataTableManager.GetData(EnumDataTables.Skill, skateboard.SkillID_Green) as SkillData,
                    DataTableManager.GetData(EnumDataTables.Skill, skateboard.SkillID_Blue) as SkillData
                };
        // Effects map by index: red to slot 0, green to 1 and blue to 2. A slot is cleared instead
        // of keeping old text when its id yields no SkillData (the as cast gives null) or when it
        // lies beyond the third.
        for (int i = 0; i < SkillInfoLabels.Length; i++)
        {
            if (i < effects.Length && effects[i] != null)
                SkillInfoLabels[i].text = DataTableManager.GetString(effects[i].SkillInfo);
            else
                SkillInfoLabels[i].text = string.Empty;
        }
        // 寵物3種效果icon
        for (int j = 0; j < SkillIcons.Length; j++)
        {
            if (j < effects.Length && effects[j] != null)
                SkillIcons[j].spriteName = effects[j].SkillIcon;
            else
                SkillIcons[j].spriteName = string.Empty;
        }

        //寵物本人合適度
        if (InfoLabel)
        {
            var characterDataList = DataTableManager.GetAllDataOfOneType(EnumDataTables.Character);
            if (characterDataList.Count > 0)
            {
                // Picks the first character whose HumanSkateboard equals this board's ID; with no
                // match, no partner line is added. Cast requires every entry of the table to be
                // CharacterData.
                var character = characterDataList.Cast<CharacterData>().FirstOrDefault(data => data.HumanSkateboard == skateboard.ID);
                if (character != null)
                    InfoLabel.text += string.Format("{0}{1}", DataTableManager.GetString(BestPartnerStringId), DataTableManager.GetString(character.HumanNAME));
            }
        }  
    }

    // Use this for initialization
    void Start()
    {
        
    }
    // Update is called once per frame
    void Update()
    {

    }
}
