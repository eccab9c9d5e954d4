/// <summary>
/// 技能: 由技能表(EnumDataTables.Skill)讀出的資料與它產生的Buff.
/// </summary>
public class Skill
{
    public ushort ID;
    public object Caster;
    public string SkillIcon;
    public ushort SkillInfo;
    public int SkillMoveType;
    public float SkillMoveTypevalue01;
    public float SkillMoveTypevalue02;
    public string SkillGameObject;
    public string SkillHitEffect;
    public string[] effectObject = new string[0];
    public int EffectFollow;
    public bool IsFollowEffect;
    public EffectTargetTypes EffectTarget;
    public BuffEffectTypes EffectType;
    public float SkillValue01_1;
    public float SkillValue02_1;
    public LastingTypes LastingType;
    public float LastingValue;
    public BuffTriggerTypes TriggerType;
    public SkillChargeTypes ChargeType;
    public float ChargeValue;
    private float explodeRange;

    /// <summary>
    /// Fills the fields from Skill table row id. When the row is missing, every field keeps its
    /// default and ID stays 0.
    /// </summary>
    public Skill(ushort id)
    {
        SkillData data = DataTableManager.GetData(EnumDataTables.Skill, id) as SkillData;
        if (data == null)
        {
            return;
        }
        ID = data.ID;
        SkillIcon = data.SkillIcon;
        SkillInfo = data.SkillInfo;
        SkillMoveType = data.SkillMoveType;
        SkillMoveTypevalue01 = data.SkillMoveTypevalue01;
        SkillMoveTypevalue02 = data.SkillMoveTypevalue02;
        SkillGameObject = data.SkillGameObject;
        SkillHitEffect = data.SkillHitEffect;
        // Keeps the empty array when the row has none, so effectObject is never null and
        // GetBuffEffect can test its Length.
        if (data.EffectObject != null)
        {
            effectObject = data.EffectObject;
        }
        EffectFollow = data.EffectFollow;
        IsFollowEffect = data.IsFollowEffect;
        explodeRange = data.ExplodeRange;
        // Table integers are cast straight to the enums; EffectTarget 0 becomes Self and 1 becomes
        // Other.
        EffectTarget = (EffectTargetTypes)data.EffectTarget;
        EffectType = (BuffEffectTypes)data.EffectType;
        SkillValue01_1 = data.SkillValue01_1;
        SkillValue02_1 = data.SkillValue02_1;
        LastingType = (LastingTypes)data.LastingType;
        LastingValue = data.LastingValue;
        TriggerType = (BuffTriggerTypes)data.TriggerType;
        ChargeType = (SkillChargeTypes)data.ChargeType;
        ChargeValue = data.ChargeValue;
    }

    public float GetExplodeRange()
    {
        return explodeRange;
    }

    /// <summary>
    /// 技能對target產生的Buff, 技能不作用於target時為null.
    /// </summary>
    public BuffEffect GetBuffEffect(EffectTargetTypes target)
    {
        // A skill acts on one side only: asking with Self for a skill aimed at Other gives null,
        // as does a skill whose EffectType is None.
        if (EffectType == BuffEffectTypes.None || EffectTarget != target)
        {
            return null;
        }
        // The skill itself becomes the buff's Source, and the buff is created non-stackable. The
        // two skill values become EffectValue1 and EffectValue2, which FlatValue and RateValue
        // read as a mode (1 or 2) and an amount.
        BuffEffect buff = new BuffEffect(this, EffectType, false, SkillValue01_1, SkillValue02_1, LastingType, LastingValue);
        buff.TriggerType = TriggerType;
        // Only the first effect object is shown; the result is null when the row lists none.
        buff.EffectGameObject = effectObject.Length > 0 ? effectObject[0] : null;
        return buff;
    }

    /// <summary>
    /// 跟隨玩家的技能物件(SkillGameObject)的Buff, 持續時間與技能效果相同.
    /// </summary>
    public BuffEffect GetSkillObjectEffect()
    {
        // The move values travel in EffectValue1 and EffectValue2, and the buff takes the skill's
        // lasting type and value. TriggerType is left at None, so the buff is active as soon as it
        // is added.
        BuffEffect buff = new BuffEffect(this, BuffEffectTypes.CreateFollowSkillObject, false, SkillMoveTypevalue01, SkillMoveTypevalue02, LastingType, LastingValue);
        buff.EffectGameObject = SkillGameObject;
        return buff;
    }
}
