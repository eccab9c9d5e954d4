/// <summary>
/// 技能蓄力方式.
/// </summary>
public enum SkillChargeTypes
{
    None,
    Time,
}
