/// <summary>
/// 技能效果的對象.
/// </summary>
public enum EffectTargetTypes
{
    Self,
    Other,
}
