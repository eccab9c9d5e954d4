/*
 * Holds a player's run stats: base values come from the character and the skateboard (pet), and
 * every derived stat is that base plus the summed values of the active buffs in one list. Buffs
 * come in from treasure passives at construction, item pickups, skills and auras, all through
 * AddBuff. UpdateBuff counts their durations down and removes the ones that run out, and the two
 * UpdateBuffTrigger overloads fire or toggle buffs tied to jump or slide events. Every add or
 * remove is reported to effect-change listeners, and instant effects go to triggered listeners.
 * Treasure skills that charge over time are kept in skillCharge, and UpdateSkillCharge fires them
 * through TriggerSkill once they are full.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 玩家屬性: 角色, 萌物, 寶物與能力的數值, Buff與技能蓄力.
/// </summary>
public class PlayerAttribute
{
    // 道具效果的技能ID
    public const ushort ITEM_SKILL_SPRINT = 901;
    public const ushort ITEM_SKILL_HIGHSPRINT = 902;
    public const ushort ITEM_SKILL_MAGNET = 903;
    public const ushort ITEM_SKILL_ENLARGE = 904;

    /// <summary>
    /// Every stat property sums over this list, which keeps the order buffs were added;
    /// EffectBackgroundID depends on that order.
    /// </summary>
    private List<BuffEffect> buffs = new List<BuffEffect>();
    /// <summary>
    /// Remembers which buff each aura added, so RemoveAuraEffect can take out exactly that buff.
    /// </summary>
    private Dictionary<Aura, BuffEffect> auraBuffs = new Dictionary<Aura, BuffEffect>();
    /// <summary>
    /// Holds only treasure skills whose ChargeType is Time, with the charge built up so far; it
    /// returns to 0 each time the skill fires.
    /// </summary>
    private Dictionary<Skill, float> skillCharge = new Dictionary<Skill, float>();
    /// <summary>
    /// Arguments are the buff, whether it was added, and whether any active buff of that type is
    /// left after the change.
    /// </summary>
    private Action<BuffEffect, bool, bool> effectChange;
    private Action<BuffEffectTypes, float> buffEffectTriggered;
    private float _shield;

    public Action<Skill> SkillTriggerCallback { get; set; }
    public PlayerControl CurrentPlayerControl { get; set; }

    public Character CurrentCharacter { get; private set; }
    public Skateboard CurrentSkateboard { get; private set; }
    public Treasure[] currentTreasure = new Treasure[0];
    public Skill charaSkill;
    public Skill[] petSkills = new Skill[0];
    public int PetSkillChargeRequireOrbs;

    public int CharaLV;
    public int PetLV;
    public int CharaAtk;
    public int PetAtk;
    public float Def;
    public float[] CharaEleBonus = new float[3];
    public float[] PetEleBonus = new float[3];

    public string BigCharaObject;
    public string[] CharaCastEffect = new string[3];
    public string[] CharaAttackEffect = new string[3];
    public string[] CharaHitEffect = new string[3];
    public string[] PetAttackEffect = new string[3];
    public string[] PetCastEffect = new string[3];
    public string[] PetHitEffect = new string[3];

    private float baseSpeed;
    private float baseHP;

    /// <summary>
    /// Character id 0 at level 1, with no board and no treasures; the pet fields keep their
    /// defaults, so petSkills is empty and the pet effect names are null.
    /// </summary>
    public PlayerAttribute() : this(new Character(0, 1), null, new Treasure[0])
    {
    }

    public PlayerAttribute(Character chara, Skateboard board, Treasure[] treasures)
    {
        // CurrentPlayerControl cannot be set yet at this point, so charaSkill starts without a
        // Caster; TriggerSkill fills it in later.
        ChangeCharacter(chara);
        CurrentSkateboard = board;
        if (board != null)
        {
            PetLV = board.Level;
            PetAtk = board.SkateboardAtk;
            PetSkillChargeRequireOrbs = board.SkillChargeOrbs;
            // One pet skill per element slot (red, green, blue), at the same index as the three
            // pet effect arrays.
            petSkills = new Skill[] { new Skill(board.SkillID_Red), new Skill(board.SkillID_Green), new Skill(board.SkillID_Blue) };
            for (int i = 0; i < 3; i++)
            {
                // For a texture name "Board" this gives "Board_Attack1" through "Board_Attack3".
                PetAttackEffect[i] = string.Format("{0}_Attack{1}", board.SkateboardTextureName, i + 1);
                PetCastEffect[i] = string.Format("{0}_Cast{1}", board.SkateboardTextureName, i + 1);
                PetHitEffect[i] = string.Format("{0}_Hit{1}", board.SkateboardTextureName, i + 1);
            }
        }
        currentTreasure = treasures ?? new Treasure[0];
        foreach (Treasure treasure in currentTreasure)
        {
            // Empty slots and treasures with no skill are skipped.
            if (treasure == null || treasure.SkillID == 0)
            {
                continue;
            }
            Skill skill = new Skill(treasure.SkillID);
            // Time-charged skills start at 0 charge and fire from UpdateSkillCharge; every other
            // charge type is applied once, right away, as a self buff.
            if (skill.ChargeType == SkillChargeTypes.Time)
            {
                skillCharge[skill] = 0f;
            }
            else
            {
                AddBuff(skill.GetBuffEffect(EffectTargetTypes.Self));
            }
        }
    }

    /// <summary>
    /// 換角色 (接力).
    /// </summary>
    public void ChangeCharacter(Character chara)
    {
        // Only the base stats and the character's skill and effects are replaced; buffs, shield,
        // pet and treasure values stay as they are.
        CurrentCharacter = chara;
        CharaLV = chara.Level;
        CharaAtk = chara.HumanAtk;
        Def = chara.HumanDef;
        baseSpeed = chara.HumanSpeed;
        baseHP = chara.HumanHP;
        // A HumanSkill of 0 means no skill: TriggerCharaSkill then does nothing and
        // IsCharaSkillReady returns false. Each call builds a new Skill object, so buffs from the
        // previous character's skill no longer block IsCharaSkillReady.
        charaSkill = chara.HumanSkill != 0 ? new Skill(chara.HumanSkill) : null;
        if (charaSkill != null && CurrentPlayerControl != null)
        {
            charaSkill.Caster = CurrentPlayerControl;
        }
        // A texture name "Hero" gives "Hero_Big".
        BigCharaObject = chara.HumanTextureName + "_Big";
        for (int i = 0; i < 3; i++)
        {
            CharaCastEffect[i] = string.Format("{0}_Cast{1}", chara.HumanTextureName, i + 1);
            CharaAttackEffect[i] = string.Format("{0}_Attack{1}", chara.HumanTextureName, i + 1);
            CharaHitEffect[i] = string.Format("{0}_Hit{1}", chara.HumanTextureName, i + 1);
        }
    }

    public int CharacterID
    {
        get { return CurrentCharacter.ID; }
    }

    #region stats

    /// <summary>
    /// Counts only active buffs of the type; if there are none the sum is 0.
    /// </summary>
    private float Sum(BuffEffectTypes type, Func<BuffEffect, float> value)
    {
        float sum = 0f;
        foreach (BuffEffect buff in buffs)
        {
            if (buff.EffectType == type && buff.IsActive)
            {
                sum += value(buff);
            }
        }
        return sum;
    }

    public float Speed
    {
        get
        {
            // Example: base 5, board 2 and a sprint of 3 give 10; if slowdowns push the total
            // below zero, the result is clamped to 0.
            float speed = baseSpeed + (CurrentSkateboard != null ? CurrentSkateboard.SkateboardSpeed : 0f);
            speed += Sum(BuffEffectTypes.Sprint, b => b.EffectValue1);
            speed += Sum(BuffEffectTypes.HighSprint, b => b.EffectValue1);
            speed += Sum(BuffEffectTypes.SpeedBonus, b => b.EffectValue1);
            return Mathf.Max(0f, speed);
        }
    }

    /// <summary>
    /// 最大血量.
    /// </summary>
    public float HP
    {
        get
        {
            // Flat parts are added first and the rate is applied after: base 100, flat +20, level
            // HP +10 and rate 0.1 give 130 × 1.1 = 143.
            float hp = baseHP + Sum(BuffEffectTypes.ModifyStats_HP, b => b.FlatValue) + Sum(BuffEffectTypes.ModifyStats_PlayerLvHp, b => b.EffectValue1);
            return hp * (1f + Sum(BuffEffectTypes.ModifyStats_HP, b => b.RateValue));
        }
    }

    public float ReviveTimes
    {
        get { return Sum(BuffEffectTypes.MaxRevive, b => b.EffectValue1); }
    }

    /// <summary>
    /// 復活時的血量, 不超過最大血量.
    /// </summary>
    public float ReviveHP
    {
        // The cap is the maximum HP: with HP 143 and a modify value of 200 this gives 143; with no
        // ReviveHPModify buff it gives 0.
        get { return Mathf.Min(HP, Sum(BuffEffectTypes.ReviveHPModify, b => b.EffectValue1)); }
    }

    public float ReviveHPRate
    {
        // The second value of the same buffs; it is not capped.
        get { return Sum(BuffEffectTypes.ReviveHPModify, b => b.EffectValue2); }
    }

    public bool IsDisable
    {
        get { return HasBuff(BuffEffectTypes.Stun); }
    }

    public bool ControlConfusion
    {
        get { return HasBuff(BuffEffectTypes.Confusion); }
    }

    public float CurrentMegnetRange
    {
        // The larger of the two sums is taken, not their total: magnet 5 with min magnet 2 gives
        // 5.
        get { return Mathf.Max(Sum(BuffEffectTypes.Magnet, b => b.EffectValue1), Sum(BuffEffectTypes.MinMagnet, b => b.EffectValue1)); }
    }

    public float SizeChangeValue
    {
        // A scale factor of 1 with no enlarge buff; an enlarge value of 0.5 gives 1.5.
        get { return 1f + Sum(BuffEffectTypes.Enlarge, b => b.EffectValue1); }
    }

    public ushort EffectBackgroundID
    {
        get
        {
            // The last background buff added wins, and unlike Sum this does not check IsActive; 0
            // means no background.
            BuffEffect buff = buffs.FindLast(b => b.EffectType == BuffEffectTypes.SpecileBackground);
            return buff == null ? (ushort)0 : (ushort)buff.EffectValue1;
        }
    }

    /// <summary>
    /// 護盾. 扣到負值時, 負的部分是穿過護盾的傷害.
    /// </summary>
    public float CurrentShield
    {
        get { return _shield; }
        set { _shield = value; }
    }

    /// <summary>
    /// These three pairs read the flat and the rate value from the same buffs; the caller combines
    /// them.
    /// </summary>
    public float HPRestoreBonus { get { return Sum(BuffEffectTypes.HPRestoreBonus, b => b.FlatValue); } }
    public float HPRestoreBonusRate { get { return Sum(BuffEffectTypes.HPRestoreBonus, b => b.RateValue); } }
    public float CoinBonus { get { return Sum(BuffEffectTypes.ExtraCoin, b => b.FlatValue); } }
    public float CoinBonusRate { get { return Sum(BuffEffectTypes.ExtraCoin, b => b.RateValue); } }
    public float EXPBonus { get { return Sum(BuffEffectTypes.ExtraExp, b => b.FlatValue); } }
    public float EXPBonusRate { get { return Sum(BuffEffectTypes.ExtraExp, b => b.RateValue); } }

    #endregion

    #region callbacks

    public void RegeisterEffectChange(Action<BuffEffect, bool, bool> callback)
    {
        // Removing first and then adding means registering the same callback twice still leaves
        // only one subscription.
        effectChange -= callback;
        effectChange += callback;
    }

    public void UnregeisterEffectChange(Action<BuffEffect, bool, bool> callback)
    {
        effectChange -= callback;
    }

    public void RegeisterBuffEffectTriggered(Action<BuffEffectTypes, float> callback)
    {
        buffEffectTriggered -= callback;
        buffEffectTriggered += callback;
    }

    public void UnregeisterBuffEffectTriggered(Action<BuffEffectTypes, float> callback)
    {
        buffEffectTriggered -= callback;
    }

    private void SendEffectChange(BuffEffect buff, bool isAdd)
    {
        if (effectChange != null)
        {
            // The third argument is computed after the list has changed, so for a removal it is
            // false only when no other active buff of that type remains.
            effectChange(buff, isAdd, HasBuff(buff.EffectType));
        }
    }

    private void SendTriggered(BuffEffectTypes type, float value)
    {
        if (buffEffectTriggered != null)
        {
            buffEffectTriggered(type, value);
        }
    }

    #endregion

    #region buffs

    public bool HasBuff(BuffEffectTypes type)
    {
        return buffs.Exists(b => b.EffectType == type && b.IsActive);
    }

    /// <summary>
    /// 加入Buff. 同來源同種類且不可疊加的Buff只重置時間. 瞬間效果(回血, 爆炸...)立即觸發.
    /// </summary>
    public void AddBuff(BuffEffect buff)
    {
        if (buff == null)
        {
            return;
        }
        // A non-stackable buff with the same source and type only raises the old buff's RemainTime
        // to the longer of the two (2 and 5 give 5). The new buff is then dropped and no event is
        // sent. A null source never matches, so buffs without a source are always added.
        if (!buff.Stackable)
        {
            BuffEffect same = buffs.Find(b => b != buff && SameSource(b.Source, buff.Source) && b.EffectType == buff.EffectType);
            if (same != null)
            {
                same.RemainTime = Mathf.Max(same.RemainTime, buff.LastingValue);
                return;
            }
        }
        // Adding the same instance a second time is ignored.
        if (buffs.Contains(buff))
        {
            return;
        }
        // Only an active shield adds at once; a shield that waits on a trigger adds when
        // UpdateBuffTrigger switches it on. A negative shield is reset to 0 first, so -3 plus 10
        // gives 10.
        if (buff.EffectType == BuffEffectTypes.Shield && buff.IsActive)
        {
            CurrentShield = Mathf.Max(0f, CurrentShield) + buff.EffectValue1;
        }
        if (IsInstant(buff.EffectType))
        {
            // An instant effect with no trigger fires once and reports an add followed by a
            // remove, and is never stored. Triggered instant effects are stored and fire from
            // UpdateBuffTrigger(type, float).
            if (buff.TriggerType == BuffTriggerTypes.None)
            {
                SendTriggered(buff.EffectType, buff.EffectValue1);
                SendEffectChange(buff, true);
                SendEffectChange(buff, false);
                return;
            }
        }
        buffs.Add(buff);
        SendEffectChange(buff, true);
    }

    private static bool SameSource(object a, object b)
    {
        if (a == null || b == null)
        {
            return false;
        }
        // Two skills count as the same source when their IDs match, even if they are different
        // objects.
        return a == b || (a is Skill && b is Skill && ((Skill)a).ID == ((Skill)b).ID);
    }

    private static bool IsInstant(BuffEffectTypes type)
    {
        switch (type)
        {
            case BuffEffectTypes.RegenHP:
            case BuffEffectTypes.RegHPPercentage:
            case BuffEffectTypes.Explosion:
            case BuffEffectTypes.TimeBombExplosion:
            case BuffEffectTypes.CommonHPCost:
                return true;
        }
        return false;
    }

    public void RemoveBuff(BuffEffect[] removeBuffs)
    {
        foreach (BuffEffect buff in removeBuffs)
        {
            RemoveBuff(buff);
        }
    }

    private void RemoveBuff(BuffEffect buff)
    {
        // A buff that is not in the list causes no shield change and no event.
        if (buffs.Remove(buff))
        {
            if (buff.EffectType == BuffEffectTypes.Shield && buff.IsActive)
            {
                // Removing a shield never takes the value below 0.
                CurrentShield = Mathf.Max(0f, CurrentShield - buff.EffectValue1);
            }
            SendEffectChange(buff, false);
        }
    }

    /// <summary>
    /// 以時間等方式更新Buff, 到期的移除. 定時炸彈到期時爆炸.
    /// </summary>
    public void UpdateBuff(LastingTypes type, float value)
    {
        // The loop runs over a copy because RemoveBuff and AddBuff change the list during it.
        // Buffs of other lasting types, and every buff when type is Forever, are not counted down.
        foreach (BuffEffect buff in buffs.ToArray())
        {
            if (buff.LastingType != type || type == LastingTypes.Forever)
            {
                continue;
            }
            buff.RemainTime -= value;
            if (buff.RemainTime <= 0f)
            {
                RemoveBuff(buff);
                if (buff.EffectType == BuffEffectTypes.TimeBomb)
                {
                    // TimeBombExplosion counts as instant, so if this buff has no trigger type,
                    // AddBuff fires it at once instead of storing it.
                    BuffEffect explosion = new BuffEffect(buff.Source, BuffEffectTypes.TimeBombExplosion, false, buff.EffectValue1, buff.EffectValue2, LastingTypes.Time, 0f);
                    AddBuff(explosion);
                }
            }
        }
        // The keys are copied first because RemoveAuraEffect changes the dictionary.
        foreach (Aura aura in new List<Aura>(auraBuffs.Keys))
        {
            // An aura that tests false (for a Unity object, one that has been destroyed) loses its
            // buff here.
            if (!aura)
            {
                RemoveAuraEffect(aura);
            }
        }
    }

    public void ExtendBuffDuration(Skill source, float time)
    {
        if (source == null)
        {
            return;
        }
        foreach (BuffEffect buff in buffs)
        {
            // The source is compared by reference, and only Time buffs are extended.
            if (buff.Source == source && buff.LastingType == LastingTypes.Time)
            {
                buff.RemainTime += time;
            }
        }
    }

    /// <summary>
    /// 事件型觸發 (跳, 二段跳, 持續滑行, 撞到障礙物): 瞬間效果以 數值*value 觸發.
    /// </summary>
    public void UpdateBuffTrigger(BuffTriggerTypes type, float value)
    {
        foreach (BuffEffect buff in buffs.ToArray())
        {
            if (buff.TriggerType == type && IsInstant(buff.EffectType))
            {
                // The effect is scaled by value: a heal of 10 on a trigger with value 2 sends 20.
                SendTriggered(buff.EffectType, buff.EffectValue1 * value);
            }
        }
    }

    /// <summary>
    /// 狀態型觸發 (滑行中, 離開地面): 條件成立時效果作用.
    /// </summary>
    public void UpdateBuffTrigger(BuffTriggerTypes type, bool isOn)
    {
        foreach (BuffEffect buff in buffs.ToArray())
        {
            // A buff changes only when its state actually flips, so repeating the same state does
            // nothing. Shields add or subtract their value to match.
            if (buff.TriggerType == type && !IsInstant(buff.EffectType) && buff.TriggerOn != isOn)
            {
                buff.TriggerOn = isOn;
                if (buff.EffectType == BuffEffectTypes.Shield && isOn)
                {
                    CurrentShield = Mathf.Max(0f, CurrentShield) + buff.EffectValue1;
                }
                else if (buff.EffectType == BuffEffectTypes.Shield)
                {
                    CurrentShield = Mathf.Max(0f, CurrentShield - buff.EffectValue1);
                }
                SendEffectChange(buff, isOn);
            }
        }
    }

    /// <summary>
    /// 死亡時移除有時間限制的Buff.
    /// </summary>
    public void RemoveBuff_DeadEvent()
    {
        // Buffs that last forever survive death. The shield is then set to 0 outright, even if
        // shields that were not active are left over.
        RemoveBuff(buffs.FindAll(b => b.LastingType != LastingTypes.Forever).ToArray());
        CurrentShield = 0f;
    }

    public void AddAuraEffect(Aura aura)
    {
        // Each aura gives one buff; a null aura or an aura already added is ignored.
        if (aura == null || auraBuffs.ContainsKey(aura))
        {
            return;
        }
        BuffEffect buff = aura.GetBuffEffect();
        auraBuffs.Add(aura, buff);
        AddBuff(buff);
    }

    public void RemoveAuraEffect(Aura aura)
    {
        BuffEffect buff;
        if (aura != null && auraBuffs.TryGetValue(aura, out buff))
        {
            auraBuffs.Remove(aura);
            RemoveBuff(buff);
        }
    }

    #endregion

    #region items

    private void GainItem(ushort skillID)
    {
        // Picking up an item applies that skill's self buff; picking up a non-stackable item again
        // only refreshes its time.
        AddBuff(new Skill(skillID).GetBuffEffect(EffectTargetTypes.Self));
    }

    public void GainMagnet()
    {
        GainItem(ITEM_SKILL_MAGNET);
    }

    public void GainSprint()
    {
        GainItem(ITEM_SKILL_SPRINT);
    }

    public void GainEnlarge()
    {
        GainItem(ITEM_SKILL_ENLARGE);
    }

    public void GainHighSprint()
    {
        GainItem(ITEM_SKILL_HIGHSPRINT);
    }

    /// <summary>
    /// 撞到障礙物: 衝刺中撞毀, 變大時撞飛, 否則受傷.
    /// </summary>
    public BumpedResultType Bumped(ref float damage)
    {
        // Sprint is checked before enlarge, so with both active the result is Destroy; in the
        // Damage case, damage is left unchanged.
        if (HasBuff(BuffEffectTypes.Sprint) || HasBuff(BuffEffectTypes.HighSprint))
        {
            damage = 0f;
            return BumpedResultType.Destroy;
        }
        if (HasBuff(BuffEffectTypes.Enlarge))
        {
            damage = 0f;
            return BumpedResultType.BumpAway;
        }
        return BumpedResultType.Damage;
    }

    #endregion

    #region skills

    public void TriggerSkill(Skill skill)
    {
        TriggerSkill(skill, 0f);
    }

    /// <summary>
    /// 施放技能: 加入自身效果 (timeOffset為負時扣除網路延遲), 並通知施放.
    /// </summary>
    public void TriggerSkill(Skill skill, float timeOffset)
    {
        if (skill == null || skill.ID == 0)
        {
            return;
        }
        // The caster is filled in only when it is missing, which covers charaSkill built before
        // CurrentPlayerControl was set.
        if (skill.Caster == null)
        {
            skill.Caster = CurrentPlayerControl;
        }
        BuffEffect buff = skill.GetBuffEffect(EffectTargetTypes.Self);
        if (buff != null)
        {
            // A 5-second buff with an offset of -0.2 keeps 4.8 seconds. When AddBuff only
            // refreshes an existing buff it reads LastingValue, so the offset is not used there.
            buff.RemainTime += timeOffset;
            AddBuff(buff);
        }
        // The callback runs even when the skill has no self buff.
        if (SkillTriggerCallback != null)
        {
            SkillTriggerCallback(skill);
        }
    }

    public void TriggerCharaSkill()
    {
        TriggerSkill(charaSkill);
    }

    /// <summary>
    /// 角色技能可用: 有技能且效果不在作用中.
    /// </summary>
    public bool IsCharaSkillReady()
    {
        // Checks for a buff whose source is this exact charaSkill object, so the skill counts as
        // busy until that buff expires.
        return charaSkill != null && charaSkill.ID != 0 && !buffs.Exists(b => b.Source == charaSkill);
    }

    /// <summary>
    /// 依時間蓄力的技能 (寶物技能), 蓄滿時施放.
    /// </summary>
    public void UpdateSkillCharge(SkillChargeTypes type, float value)
    {
        // The keys are copied because the loop writes back into the dictionary.
        foreach (Skill skill in new List<Skill>(skillCharge.Keys))
        {
            if (skill.ChargeType != type)
            {
                continue;
            }
            float charge = skillCharge[skill] + value;
            // With ChargeValue 10, a charge of 9.5 plus 1 reaches 10.5, so the skill fires and the
            // charge goes back to 0; the extra 0.5 is dropped.
            if (charge >= skill.ChargeValue)
            {
                charge = 0f;
                TriggerSkill(skill);
            }
            skillCharge[skill] = charge;
        }
    }

    #endregion
}
