/*
 * A trigger that hands itself to any PlayerControl entering it and asks that player to clear it on
 * exit; GetBuffEffect builds the skill from SkillID on first use and returns its other-target
 * buff.
 */
using UnityEngine;

/// <summary>
/// 光環: 玩家進入範圍時得到技能的效果, 離開時移除.
/// </summary>
public class Aura : MonoBehaviour
{
    public ushort SkillID;
    private Skill skill;

    public BuffEffect GetBuffEffect()
    {
        // The skill is built once, so changing SkillID afterwards has no effect here.
        if (skill == null)
        {
            skill = new Skill(SkillID);
        }
        BuffEffect buff = skill.GetBuffEffect(EffectTargetTypes.Other);
        if (buff != null)
        {
            // Forces the lasting type to Forever, whatever the skill defines.
            buff.LastingType = LastingTypes.Forever;
        }
        return buff;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        PlayerControl player = other.GetComponent<PlayerControl>();
        if (player)
        {
            player.AuraEffect(this);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        PlayerControl player = other.GetComponent<PlayerControl>();
        if (player)
        {
            player.ClearAuraEffect(this);
        }
    }
}
