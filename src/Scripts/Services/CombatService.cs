/*
 * Computes combat damage in two stages and builds the enemy list for a stage. CalculateDamage runs
 * the attacker side: a base from the impact's scale attribute, skill-type boosts, damage-type and
 * buff adjustments, a crit roll, a boss bonus and conditional strike multipliers, reporting each
 * step to a debug console when one exists. GetDamageAfterResistance runs the receiver side on a
 * value the caller passes in: absorbing and percentage shields, boss and player-versus-player
 * reductions, then resistance lowered by the attacker's penetration. The class holds no fields, so
 * calls share no state beyond the units' stats and buffs.
 */
using Chimera.Library.Components.DotNet.Services;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Service to handle combat relevant tasks.
/// </summary>
public class CombatService
{
    #region PUBLIC METHODS

    /// <summary>
    /// Returns 0 after logging when attacker stats or impact balancing are null. textType changes
    /// only when a crit raises the damage or a conditional strike applies; otherwise the caller's
    /// value comes back untouched.
    /// </summary>
    public float CalculateDamage(UnitStats attackerStats, UnitStats victimStats, SkillImpactBalancingData impactBalancing, ref TextType textType, bool isLowOnHealth )
    {
        if (attackerStats == null)
        {
            DebugLog.Error(GetType(), "Given attackerStats is null!");
            return 0;
        }

        if (impactBalancing == null)
        {
            DebugLog.Error(GetType(), "Given impactBalancing is null!");
            return 0;
        }
        // Collects intermediate values for the debug damage console; it does not feed back into
        // the result.
        DamageCalculationData debugData = new DamageCalculationData {
            UnitType = attackerStats.UnitType,
            ImpactName = impactBalancing.NameId,
            IsMonster = attackerStats.IsPlayersEnemy
        };

        float damageValue = 0;

        // Example: Value 10, RankupValue 2 and level 5 give 10 + 4*2 = 18 flat; ScaleValue 0.5
        // with attack power 100 adds 50, for 68. Level 1 gets no rank-up bonus.
        if (impactBalancing.ScaleAttribute == ScaleAttribute.AttackPower)
        {
            float flatDamage = impactBalancing.Value + ((attackerStats.Level - 1) * impactBalancing.RankupValue);
            debugData.BaseFlatDmg = flatDamage;
            debugData.ScaleValue = attackerStats.Level;
            var attackPower = GetAttackPower(attackerStats, 0f);
            debugData.AttributeValue = attackPower;
            debugData.PercentageValue = impactBalancing.ScaleValue * 100;
            damageValue = flatDamage + (impactBalancing.ScaleValue * attackPower);
        }
        else if (impactBalancing.ScaleAttribute == ScaleAttribute.CurrentHealth)
        {
            // This branch scales with the attacker's MaxHealth and has no flat part, so the debug
            // flat value is NaN.
            damageValue = impactBalancing.ScaleValue * attackerStats.MaxHealth;
            debugData.BaseFlatDmg = float.NaN;
            debugData.ScaleValue = attackerStats.MaxHealth;
            debugData.AttributeValue = attackerStats.MaxHealth;
        }

        // Every skill type other than BasicAttack passes through SpiritSkillDamage; ultimates and
        // weapon skills then get their own boost on top.
        if (impactBalancing.SkillType != SkillType.BasicAttack)
        {
            damageValue = attackerStats.SpiritSkillDamage.GetAttributeValue(damageValue);
        }

        debugData.BaseAttackPowerValue = damageValue;

        if (impactBalancing.SkillType == SkillType.Ultimate)
        {
            damageValue = attackerStats.BoostUltimateDamageCH.GetAttributeValue(damageValue);
        }
        else if (impactBalancing.SkillType == SkillType.WeaponSkill)
        {
            damageValue = attackerStats.BoostWeaponSkillCH.GetAttributeValue(damageValue);
        }

        debugData.CHBoostedAttackPowerValue = damageValue;

        damageValue = GetDamageTypeModification(attackerStats, damageValue, impactBalancing.DamageType);

        debugData.BuffedDmgValue = damageValue;

        // A FinishingBlow against a victim flagged low on health always crits; otherwise the roll
        // in AddCritDamageByChance decides.
        bool forceCrit = impactBalancing.ImpactType == ImpactType.FinishingBlow && isLowOnHealth;

        var newDamageValue = AddCritDamageByChance(attackerStats, damageValue, forceCrit);
        // A crit is detected by the damage growing, so a crit multiplier of 1 or less, or zero
        // damage, leaves textType unchanged. A blocked hit keeps its block look as CriticalBlock.
        if (newDamageValue > damageValue)
        {
            damageValue = newDamageValue;
            textType = textType == TextType.BlockDmg ? TextType.CriticalBlock : TextType.Critical;
        }

        // The boss boost is applied to the value after the crit step.
        if (victimStats.IsPlayersEnemy && victimStats.IsBoss)
        {
            damageValue = attackerStats.BoostDamageVsBossCH.GetAttributeValue(damageValue);
        }

        debugData.AfterCritCalc = damageValue;

        // Each strike type multiplies by AdditionalValue only when its condition holds: shatter
        // armor or poison on the victim, or bless on the attacker. The hit is then shown as
        // critical even without a crit roll.
        if ((impactBalancing.ImpactType == ImpactType.ShatteringStrike && victimStats.ActiveDebuffs.ContainsKey(BuffEffect.ShatterArmor)) ||
           (impactBalancing.ImpactType == ImpactType.ToxicStrike && victimStats.ActiveDebuffs.ContainsKey(BuffEffect.Poison)) ||
           (impactBalancing.ImpactType == ImpactType.BlessedStrike && attackerStats.ActiveBuffs.ContainsKey(BuffEffect.Bless)))
        {
            damageValue *= impactBalancing.AdditionalValue;
            textType = TextType.Critical;
        }

        // The debug console receives data only when one is registered.
        if (Root.Instance.Registry.GetMonoBehaviour<DebugDamageConsole>() != null)
        {
            Root.Instance.Registry.GetMonoBehaviour<DebugDamageConsole>().FeedImpactDamage(debugData);
        }

        return damageValue;

    }
    /// <summary>
    /// Adds the crit bonus to the given damage when crit chance is met
    /// </summary>
    /// <param name="unitStats">Units stats.</param>
    /// <param name="damage">Damage.</param>
    /// <param name="forceCrit">Force crit regardless of crit chance.</param>
    public float AddCritDamageByChance(UnitStats unitStats, float damage, bool forceCrit )
    {
        // Random.Range on floats includes both ends, so a crit chance of 0.25 crits when the roll
        // is at most 0.25, and a chance of 1 or more always crits. A forced crit skips the roll.
        bool isCrit = forceCrit;

        if (!isCrit)
        {
            var randomValue = Random.Range(0f, 1f);
            var critChance = unitStats.CriticalChance.GetAttributeValue();
            isCrit = randomValue <= critChance;
        }

        if (isCrit)
        {
            // CritDamage acts as a multiplier, e.g. 1.5 turns 40 into 60.
            damage *= (unitStats.CritDamage.GetAttributeValue());
        }

        return damage;
    }

    /// <summary>
    /// Attack power is read with a base of 0 and then adjusted by attack power buffs and debuffs.
    /// </summary>
    private float GetAttackPower(UnitStats unitStats, float value)
    {
        float attackPover = unitStats.AttackPower.GetAttributeValue(value);
        attackPover = GetBuffModifiedDamage(unitStats, BuffEffect.AttackPowerAttributeFlat, BuffEffect.AttackPowerAttributePerCent, attackPover);
        return attackPover;
    }

    /// <summary>
    /// Magical and Physical damage get their attribute and buff adjustments; other types pass
    /// through unchanged. A Crippled debuff on the attacker then scales any type by its value.
    /// </summary>
    private float GetDamageTypeModification(UnitStats unitStats, float value, DamageType damageType )
    {
        switch (damageType)
        {
            case DamageType.Magical:
                value = unitStats.MagicalDamage.GetAttributeValue(value);
                value = GetBuffModifiedDamage(unitStats, BuffEffect.MagicalDamageAttributeFlat, BuffEffect.MagicalDamageAttributePerCent, value);
                break;

            case DamageType.Physical:
                value = unitStats.PhysicalDamage.GetAttributeValue(value);
                value = GetBuffModifiedDamage(unitStats, BuffEffect.PhysicalDamageAttributeFlat, BuffEffect.PhysicalDamageAttributePerCent, value);
                break;
        }

        BuffValues buff;
        if (unitStats.ActiveDebuffs.TryGetValue(BuffEffect.Crippled, out buff))
        {
            value *= buff.Value;
        }

        return value;
    }

    /// <summary>
    /// Order matters: buff flat, buff percent, debuff flat, debuff percent. Example: 100 with a +20
    /// flat and a 1.1 percent buff gives 132; a -10 flat and a 0.5 percent debuff then give 61.
    /// Percent values are factors, not percentages.
    /// </summary>
    private float GetBuffModifiedDamage(UnitStats unitStats, BuffEffect flatAttribute, BuffEffect perCentAttribute, float damageValue)
    {
        
        if (unitStats.ActiveBuffs.ContainsKey(flatAttribute))
        {
            damageValue += unitStats.ActiveBuffs[flatAttribute].Value;
        }
        if (unitStats.ActiveBuffs.ContainsKey(perCentAttribute))
        {
            damageValue *= unitStats.ActiveBuffs[perCentAttribute].Value;
        }
        if (unitStats.ActiveDebuffs.ContainsKey(flatAttribute))
        {
            damageValue += unitStats.ActiveDebuffs[flatAttribute].Value;
        }
        if (unitStats.ActiveDebuffs.ContainsKey(perCentAttribute))
        {
            damageValue *= unitStats.ActiveDebuffs[perCentAttribute].Value;
        }

        return damageValue;
    }

    /// <summary>
    /// Calculates the effective damage of a hit wrt. resistances. There are 2 resistances: Armor (physical damage) and MagicResist (magical damage)
    /// </summary>
    /// <param name="attacker">Attacking unit</param>
    /// <param name="dmgReceiver">Unit receiving the hit</param>
    /// <param name="damage">Dealt damage</param>
    /// <param name="damageType">Type of damage (physical or magical)</param>
    /// <returns>Damage after resistance calculation</returns>
    public float GetDamageAfterResistance(GEUnit attacker, GEUnit dmgReceiver, float damage, DamageType damageType )
    {
        DamageCalculationData debugData = new DamageCalculationData { UnitType = dmgReceiver.Stats.UnitType };
        if (attacker != null)
        {
            debugData.IsMonster = attacker.Stats.IsPlayersEnemy;
        }
        debugData.ImpactName = damageType.ToString();
        debugData.BaseFlatDmg = damage;
        // priority complete absorption:
        BuffValues attribute;
        // A bolster shield absorbs up to its remaining value: shield 30 against 50 damage lets 20
        // through and drops the shield to 0, which removes the buff; shield 50 against 20 lets
        // nothing through and keeps 30. The absorbed text is queued whenever the shield had value
        // left.
        if (dmgReceiver.Stats.ActiveBuffs.TryGetValue(BuffEffect.BolsterShield, out attribute) && attribute.Value > 0)
        {
            // only get damage if incoming damage exceeds the shield value
            float hitAfterAbsorb = Mathf.Max(0.0f, damage - attribute.Value);
            attribute.Value = Mathf.Max(0.0f, attribute.Value - damage); // update unit shield

            damage = hitAfterAbsorb;
            dmgReceiver.EnqueueCombatText(DIContainer.LocaService.Tr("CombatText_Absorbed"), TextType.BlockDmg);

            if (attribute.Value <= 0)
            {
                dmgReceiver.RemoveBuffEffect(BuffEffect.BolsterShield);
            }
        }

        // priority phasing:
        if (dmgReceiver.Stats.ActiveBuffs.TryGetValue(BuffEffect.PhasingShield, out attribute) && attribute.Value > 0)
        {
            // Shield values here are fractions of damage blocked, so 0.4 lets 60% through. The
            // phasing shield applies to any damage type and stacks multiplicatively with the typed
            // shields below.
            float hitAfterPhasingShieldAbsorption = damage * (1f - attribute.Value);
            damage = hitAfterPhasingShieldAbsorption;
        }

        // fixed value physical / magical absorption shield
        if ((damageType == DamageType.Physical) && dmgReceiver.Stats.ActiveBuffs.TryGetValue(BuffEffect.PhysicalShield, out attribute) && attribute.Value > 0)
        {
            float hitAfterPhysicalAbsorption = damage * (1 - attribute.Value);
            damage = hitAfterPhysicalAbsorption;           
        }
        if ((damageType == DamageType.Magical) && dmgReceiver.Stats.ActiveBuffs.TryGetValue(BuffEffect.MagicShield, out attribute) && attribute.Value > 0)
        {
            float hitAfterMagicalAbsorption = damage * (1 - attribute.Value);
            damage = hitAfterMagicalAbsorption;
        }

        // resPercent starts at 1 because buff and debuff percent values multiply into it, while
        // resFlat is summed.
        float resistance = 0f;
        float resFlat = 0f;
        float resPercent = 1f;
        BuffEffect resFlatEffect = BuffEffect.None;
        BuffEffect resPercentEffect = BuffEffect.None;
        SAC.Shared.Services.UnitAttributeSystem.UnitStatsAttribute unitStat = null;
        switch (damageType)
        {
            case DamageType.Magical:
                resFlatEffect = BuffEffect.MagicResistAttributeFlat;
                resPercentEffect = BuffEffect.MagicResistAttributePerCent;
                unitStat = dmgReceiver.Stats.MagicResist;
                break;
            case DamageType.Physical:
                resFlatEffect = BuffEffect.ArmorAttributeFlat;
                resPercentEffect = BuffEffect.ArmorAttributePerCent;
                unitStat = dmgReceiver.Stats.Armor;
                break;
        }

        // Without an attacker no boss or player reduction happens and resistance stays 0, so only
        // the shields above reduce damage.
        if (attacker != null)
        {
            if (attacker.Stats.IsBoss)
            {
                damage = dmgReceiver.Stats.BoostDRfromBossCH.GetAttributeValue(damage);
            }
            // Only hits where neither side is a monster get SpiritDRfromPlayers.
            if (attacker.Stats.Party != UnitParty.Monster && dmgReceiver.Stats.Party != UnitParty.Monster)
            {
                damage = dmgReceiver.Stats.SpiritDRfromPlayers.GetAttributeValue(damage);
            }

            if (unitStat != null)
            {
                if (dmgReceiver.Stats.ActiveBuffs.ContainsKey(resFlatEffect))
                {
                    resFlat += dmgReceiver.Stats.ActiveBuffs[resFlatEffect].Value;
                }

                if (dmgReceiver.Stats.ActiveBuffs.ContainsKey(resPercentEffect))
                {
                    resPercent *= dmgReceiver.Stats.ActiveBuffs[resPercentEffect].Value;
                }

                if (dmgReceiver.Stats.ActiveDebuffs.ContainsKey(resFlatEffect))
                {
                    resFlat += dmgReceiver.Stats.ActiveDebuffs[resFlatEffect].Value;
                }

                if (dmgReceiver.Stats.ActiveDebuffs.ContainsKey(resPercentEffect))
                {
                    resPercent *= dmgReceiver.Stats.ActiveDebuffs[resPercentEffect].Value;
                }

                // The attacker's level is passed to the resistance attribute together with the
                // summed flat and multiplied percent modifiers.
                resistance = unitStat.GetAttributeValue(0f, attacker.Stats.Level, resFlat, resPercent);
            }

            // Penetration scales resistance down, e.g. 0.5 resistance with 0.2 penetration becomes
            // 0.4. Damage types other than Magical and Physical leave unitStat null and resistance
            // at 0.
            resistance *= (1 - (attacker.Stats.Penetration.GetAttributeValue(0)));
        }
        
        //negative debuff wrt. defender resistance
        BuffValues buff;
        if (dmgReceiver.Stats.ActiveDebuffs.TryGetValue(BuffEffect.ShatterArmor, out buff))
        {
            resistance *= buff.Value;
        }

        // Resistance is a fraction: 0.4 turns 100 damage into 60.
        damage *= (1 - resistance);

        return damage;
    }



    /// <summary>
    /// Returns an empty list if the stage or any of its waves is missing, discarding enemies
    /// already found. Enemies are listed wave by wave in setup order, skipping units whose name
    /// contains PvP.
    /// </summary>
    public List<EnemyData> GetEnemiesFromStage(string stageId)
    {
        StageBalancingData stageBalancingData = DIContainer.BalancingProvider.GetBalancingData<StageBalancingData>(stageId);
        if (stageBalancingData == null)
        {
            DebugLog.Error(GetType(), "Couldn't find stage balancing data for stage id: " + stageId);
            return new List<EnemyData>();
        }

        List<WaveBalancingData> waveBalancingDatas = new List<WaveBalancingData>();

        foreach (var waveId in stageBalancingData.Waves)
        {
            WaveBalancingData data = DIContainer.BalancingProvider.GetBalancingData<WaveBalancingData>(waveId);
            
            if(data == null)
            {
                DebugLog.Error(GetType(), "Couldn't find wave balancing data for stage id: " + stageId + " and wave id: " + waveId);
                return new List<EnemyData>();
            }

            waveBalancingDatas.Add(DIContainer.BalancingProvider.GetBalancingData<WaveBalancingData>(waveId));
        }

        List<EnemyData> enemyDatas = new List<EnemyData>();

        foreach (var wave in waveBalancingDatas)
        {
            foreach (var enemy in wave.MonsterSetup)
            {
                if (enemy.UnitName.Contains("PvP"))
                {
                    continue;
                }

                enemyDatas.Add(new EnemyData(stageBalancingData, wave, enemy));
            }
        }

        return enemyDatas;
    }

    #endregion
}
