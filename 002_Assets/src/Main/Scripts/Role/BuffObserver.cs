/*
 * Each frame copies the Buff's RemainTime into the Animator float, but only for timed buffs. It
 * does nothing until Buff is set and looks up the Animator lazily.
 */
using UnityEngine;

/// <summary>
/// 效果物件上顯示Buff的剩餘時間 (Animator參數 "RemainTime").
/// </summary>
public class BuffObserver : MonoBehaviour
{
    private Animator anim;

    public BuffEffect Buff { get; set; }

    void Update()
    {
        if (Buff == null)
        {
            return;
        }
        if (!anim)
        {
            anim = GetComponent<Animator>();
        }
        if (anim && Buff.LastingType == LastingTypes.Time)
        {
            anim.SetFloat("RemainTime", Buff.RemainTime);
        }
    }
}
