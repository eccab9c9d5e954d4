/*
 * Tracks which buffs keep a shown effect object needed. Each buff is held at most once and null is
 * ignored, and RequirementExist stays true while any buff remains.
 */
using System.Collections.Generic;

/// <summary>
/// 顯示中的效果物件, 與需要它的Buff (一個以上的Buff需要時保持顯示).
/// </summary>
public class EffectInfo<T>
{
    private List<BuffEffect> requires = new List<BuffEffect>();

    public T displayGO { get; set; }

    public EffectInfo(BuffEffect first)
    {
        AddRequire(first);
    }

    public void AddRequire(BuffEffect buff)
    {
        if (buff != null && !requires.Contains(buff))
        {
            requires.Add(buff);
        }
    }

    public void RemoveRequire(BuffEffect buff)
    {
        requires.Remove(buff);
    }

    public bool RequirementExist
    {
        get { return requires.Count > 0; }
    }

    public BuffEffect GetFirstRequire()
    {
        // Gives null when no buff requires the object.
        return requires.Count > 0 ? requires[0] : null;
    }
}
