/*
 * Maps debuff and skill-buff categories onto the BuffEffect values the game applies. It keeps no
 * state, so its methods can be called in any order and from any caller. GetDebuffEffects returns a
 * new set on each call, so callers may change the result freely. GetBuffEffectsForBuffType reports
 * each category as one flat effect plus an optional percentage effect. Stat categories fill both
 * slots, and every other category fills only the flat slot.
 */
using System.Collections.Generic;
using SAC.Shared.Enums;
using UnityEngine;

public class BuffService
{
    public BuffService()
    {

    }

    public HashSet<BuffEffect> GetBuffEffects(BuffType type)
    {
        HashSet<BuffEffect> buffEffects = new HashSet<BuffEffect>();
        return buffEffects;
    }

    /// <summary>
    /// Each listed debuff yields exactly one effect; None and any unlisted value yield an empty set
    /// rather than null.
    /// </summary>
    public HashSet<BuffEffect> GetDebuffEffects(DebuffType type)
    {
        HashSet<BuffEffect> buffEffects = new HashSet<BuffEffect>();
        switch (type)
        {
            case DebuffType.None:
                break;
            case DebuffType.ShadowStrike:
                // ShadowStrike is the one debuff whose effect name differs from its type, applying
                // Bleeding; the others map to the matching state.
                buffEffects.Add(BuffEffect.Bleeding);
                break;
            case DebuffType.Freeze:
                buffEffects.Add(BuffEffect.Frozen);
                break;
            case DebuffType.Stun:
                buffEffects.Add(BuffEffect.Stunned);
                break;
            case DebuffType.Slow:
                buffEffects.Add(BuffEffect.Slowed);
                break;
            default:
                break;
        }
        return buffEffects;
    }

    /// <summary>
    /// Returns two effects through out parameters instead of one result, because attribute buffs
    /// can carry both a fixed amount and a percentage. Callers must treat BuffEffect.None in either
    /// slot as "no effect of that kind".
    /// </summary>
    public void GetBuffEffectsForBuffType(SkillBuffType skillBuffType, out BuffEffect buffEffectFlat, out BuffEffect buffEffectPerCent)
    {
        // Setting both outs here satisfies the C# rule that out parameters are assigned on every
        // path. It also leaves the percentage slot at None for every case below that sets only the
        // flat slot.
        buffEffectFlat = BuffEffect.None;
        buffEffectPerCent = BuffEffect.None;
        switch (skillBuffType)
        {
            case SkillBuffType.Bless:
                buffEffectFlat = BuffEffect.Bless;
                break;
            case SkillBuffType.DarkHeal:
                buffEffectFlat = BuffEffect.DarkHeal;
                break;
            case SkillBuffType.Slowed:
                buffEffectFlat = BuffEffect.Slowed;
                break;
            case SkillBuffType.Poison:
                buffEffectFlat = BuffEffect.Poison;
                break;
            case SkillBuffType.Bleeding:
                buffEffectFlat = BuffEffect.Bleeding;
                break;
            case SkillBuffType.Frozen:
                buffEffectFlat = BuffEffect.Frozen;
                break;
            case SkillBuffType.Stunned:
                buffEffectFlat = BuffEffect.Stunned;
                break;
            // Only the six stat categories (attack power, health, armor, magic resistance, magic
            // damage, physical damage) set a percentage effect. For example, Armor yields
            // ArmorAttributeFlat plus ArmorAttributePerCent.
            case SkillBuffType.AttackPower:
                buffEffectFlat = BuffEffect.AttackPowerAttributeFlat;
                buffEffectPerCent = BuffEffect.AttackPowerAttributePerCent;
                break;
            case SkillBuffType.Health:
                buffEffectFlat = BuffEffect.HealthAttributeFlat;
                buffEffectPerCent = BuffEffect.HealthAttributePerCent;
                break;
            case SkillBuffType.Armor:
                buffEffectFlat = BuffEffect.ArmorAttributeFlat;
                buffEffectPerCent = BuffEffect.ArmorAttributePerCent;
                break;
            case SkillBuffType.MagicResistance:
                buffEffectFlat = BuffEffect.MagicResistAttributeFlat;
                buffEffectPerCent = BuffEffect.MagicResistAttributePerCent;
                break;
            case SkillBuffType.MagicDamage:
                buffEffectFlat = BuffEffect.MagicalDamageAttributeFlat;
                buffEffectPerCent = BuffEffect.MagicalDamageAttributePerCent;
                break;
            case SkillBuffType.PhysicalDamage:
                buffEffectFlat = BuffEffect.PhysicalDamageAttributeFlat;
                buffEffectPerCent = BuffEffect.PhysicalDamageAttributePerCent;
                break;
            // From here on, each category yields only a flat effect even though some, such as
            // AttackSpeed, are numeric stats.
            case SkillBuffType.Lifesteal:
                buffEffectFlat = BuffEffect.Lifesteal;
                break;
            case SkillBuffType.AttackSpeed:
                buffEffectFlat = BuffEffect.AttackSpeed;
                break;
            case SkillBuffType.MagicShield:
                buffEffectFlat = BuffEffect.MagicShield;
                break;
            case SkillBuffType.PhysicalShield:
                buffEffectFlat = BuffEffect.PhysicalShield;
                break;
            case SkillBuffType.BolsterShield:
                buffEffectFlat = BuffEffect.BolsterShield;
                break;
            case SkillBuffType.PhasingShield:
                buffEffectFlat = BuffEffect.PhasingShield;
                break;
            case SkillBuffType.Root:
                buffEffectFlat = BuffEffect.Root;
                break;
            case SkillBuffType.Taunt:
                buffEffectFlat = BuffEffect.Taunt;
                break;
            case SkillBuffType.Silenced:
                buffEffectFlat = BuffEffect.Silenced;
                break;
            case SkillBuffType.Crippled:
                buffEffectFlat = BuffEffect.Crippled;
                break;
            case SkillBuffType.FocusMark:
                buffEffectFlat = BuffEffect.FocusMark;
                break;
            case SkillBuffType.Immune:
                buffEffectFlat = BuffEffect.Immune;
                break;
            case SkillBuffType.ShatterArmor:
                buffEffectFlat = BuffEffect.ShatterArmor;
                break;
            // An unmapped category logs an error but does not throw, so the caller still receives
            // None in both slots and must handle that itself.
            default:
                Debug.LogError("SkillBuffType: " + skillBuffType + " is not implemented");
                break;
        }
    }
}
