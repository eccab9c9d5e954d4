using UnityEngine;

/// <summary>
/// 一個Buff: 種類, 數值, 持續方式與觸發條件.
/// </summary>
public class BuffEffect
{
    public object Source;
    public BuffEffectTypes EffectType;
    /// <summary>
    /// 同一來源的Buff是否可以疊加 (false: 再次加入時只重置時間).
    /// </summary>
    public bool Stackable;
    public float EffectValue1;
    public float EffectValue2;
    public LastingTypes LastingType;
    public float LastingValue;
    /// <summary>
    /// 剩餘時間 (LastingTypes.Time).
    /// </summary>
    public float RemainTime;
    public BuffTriggerTypes TriggerType;
    /// <summary>
    /// 狀態型觸發條件目前是否成立.
    /// </summary>
    public bool TriggerOn;
    public string EffectGameObject;

    public BuffEffect(object source, BuffEffectTypes type, bool stackable, float value1, float value2, LastingTypes lastingType, float lastingValue)
    {
        Source = source;
        EffectType = type;
        Stackable = stackable;
        EffectValue1 = value1;
        EffectValue2 = value2;
        LastingType = lastingType;
        LastingValue = lastingValue;
        RemainTime = lastingValue;
    }

    /// <summary>
    /// 效果目前是否作用中 (無觸發條件, 或狀態條件成立).
    /// </summary>
    public bool IsActive
    {
        get { return TriggerType == BuffTriggerTypes.None || TriggerOn; }
    }

    /// <summary>
    /// 數值型加成: EffectValue1 為 1 時加 EffectValue2, 為 2 時加比率 EffectValue2.
    /// </summary>
    public float FlatValue
    {
        get { return Mathf.Approximately(EffectValue1, 1f) ? EffectValue2 : 0f; }
    }

    public float RateValue
    {
        get { return Mathf.Approximately(EffectValue1, 2f) ? EffectValue2 : 0f; }
    }
}
