/*
 * Works out which units a skill affects. GetTargets turns each SkillTargetType into a
 * TargetSetting, or handles the type directly, and CalculateTargets turns that setting into a
 * list. The list starts from battlefield units plus the two friends and either the hero or the
 * shadow image, then is filtered by side, health and distance, sorted by z position, and capped
 * per lane and in total. ApplyTaunt then runs on the result, so a taunted caster can be redirected
 * to the taunting unit. GetAoeTargets and GetPlayerAndAllFriends reuse the same pipeline, and
 * every dependency is read through Root.Instance.
 */
using System.Collections.Generic;
using SAC.Shared.Enums;
using UnityEngine;

public class TargetingService
{
    public TargetingService()
    {
        // Target types whose result ApplyTaunt leaves alone: ally, self, condition, area and
        // whole-side selections. Every other type is open to taunt redirection, including types
        // that fall into the default branch.
        m_tauntExcludedTargetTypes = new HashSet<SkillTargetType>
        {
            SkillTargetType.AllAlliedFriends,
            SkillTargetType.Self,
            SkillTargetType.None,
            SkillTargetType.ConditionTarget,
            SkillTargetType.AllEnemy,
            SkillTargetType.AOEAttack,
            SkillTargetType.AllEnemyExceptBackmarkers
        };
    }

    /// <summary>
    /// These are resolved on every access rather than cached, so they follow whatever Root.Instance
    /// and its registry hold at call time.
    /// </summary>
    private Root m_root { get { return Root.Instance; } }
    private Battlefield m_battlefield { get { return m_root.Registry.GetMonoBehaviour<Battlefield>(); } }
    private CoreGameplay m_coreGameplay { get { return m_root.Registry.GetMonoBehaviour<CoreGameplay>(); } }

    private HashSet<SkillTargetType> m_tauntExcludedTargetTypes;
    #region Public Interface

    /// <summary>
    /// A null source or None returns an empty list before taunt is considered. Otherwise the
    /// matching case fills result and ApplyTaunt may change it. includeDead is honoured only by
    /// AllAlliedFriends, and the other CalculateTargets-based cases here always drop units at or
    /// below zero health.
    /// </summary>
    public List<GEUnit> GetTargets(SkillTargetType skillTargetingType, GEUnit source, BaseSkill skill = null, bool includeDead = false)
    {
        List<GEUnit> result = new List<GEUnit>();
        if (source == null || skillTargetingType == SkillTargetType.None) return result;
        // Only skills implementing IRangedSkill supply a range; any other skill gives 0. The
        // ranged cases below treat 0 as "use the source's RangedAttackRange".
        float skillRange = skill is IRangedSkill ? ((IRangedSkill)skill).SkillRange : 0;
        switch (skillTargetingType)
        {
            case SkillTargetType.Backmarker:
                {    
                    // One unit per lane is kept, with no distance limit. After sorting, the first
                    // entry is the lowest-z opponent for a player-side caster (highest-z for an
                    // enemy caster), and only that unit is kept.
                    TargetSetting setting = new TargetSetting()
                    {
                        Caster = source,
                        ExcludeDeadUnits = true,
                        RangeType = RangeType.None,
                        TargetOpponentsOfCaster = true,
                        MaxNumberOfUnitsEachLane = 1
                    };

                    List<GEUnit> targetsRanged = CalculateTargets(setting);
                    if (targetsRanged.Count > 0)
                    {
                        result.Add(targetsRanged[0]);
                    }
                    break;
                }

            // Melee with MaxNumberOfTargets 1 takes CalculateTargets' special case. It picks the
            // first sorted opponent in melee range that stands in the caster's lane, or else the
            // first one in any lane.
            case SkillTargetType.EnemyCloseNeutral:
            case SkillTargetType.EnemyUnitsInRange:
            case SkillTargetType.InFrontOfUnitInSameLane:
            case SkillTargetType.NearestEnemyMelee:
                {
                    result.AddRange(CalculateTargets(new TargetSetting()
                    {
                        Caster = source,
                        ExcludeDeadUnits = true,
                        RangeType = RangeType.Melee,
                        MaxNumberOfTargets = 1,
                        TargetOpponentsOfCaster = true,
                    }));
                    break;
                }    
            // Same single-target lane preference as the melee group, but the limit is CastingRange
            // along z. For example, a skill Range of 12 gives 12, while a non-ranged skill or a
            // Range of 0 falls back to RangedAttackRange.
            case SkillTargetType.AoeEnemy:
            case SkillTargetType.NearestEnemyRanged:
                {
                    result.AddRange(CalculateTargets(new TargetSetting()
                    {
                        Caster = source,
                        ExcludeDeadUnits = true,
                        RangeType = RangeType.Ranged,
                        TargetOpponentsOfCaster = true,
                        MaxNumberOfTargets = 1,
                        CastingRange = skillRange > 0 ? skillRange : source.Stats.RangedAttackRange
                    }));
                    break;
                }
            case SkillTargetType.NearestEnemyTargetLane:
                {
                    // Two passes. The first picks one opponent in range, preferring the caster's
                    // lane. The second returns every living opponent in that unit's lane, with no
                    // range or count limit, because ExplicitLane restricts both the battlefield
                    // query and the injected units.
                    List<GEUnit> targetsRanged = CalculateTargets(new TargetSetting()
                    {
                        Caster = source,
                        ExcludeDeadUnits = true,
                        RangeType = RangeType.Ranged,
                        MaxNumberOfTargets = 1,
                        TargetOpponentsOfCaster = true,
                        CastingRange = skillRange > 0 ? skillRange : source.Stats.RangedAttackRange

                    });

                    if (targetsRanged.Count > 0 && targetsRanged[0] != null)
                    {
                        result.AddRange(CalculateTargets(new TargetSetting()
                        {
                            Caster = source,
                            ExcludeDeadUnits = true,
                            RangeType = RangeType.None,
                            TargetOpponentsOfCaster = true,
                            ExplicitLane = targetsRanged[0].Stats.CurrentLane
                        }));
                    }
                    break;
                }

            // does currently not use the casting range or melee/ranged setting
            case SkillTargetType.Player_OneNearestEnemy:
            case SkillTargetType.Random_OneNearestEnemy:
            case SkillTargetType.VanguardEnemy:
            case SkillTargetType.AllMovingEnemiesFront:
            case SkillTargetType.AllEnemy:
                {
                    // Every living opponent, sorted by z, with no range or count limit.
                    result.AddRange(CalculateTargets(new TargetSetting()
                    {
                        Caster = source,
                        ExcludeDeadUnits = true,
                        RangeType = RangeType.None,
                        TargetOpponentsOfCaster = true
                    }));
                    break;
                }
            case SkillTargetType.NearestEnemyRangedExcludingBackmarker:
                {
                    // Every living opponent within casting range. MaxNumberOfTargets stays 0, so
                    // the single-target lane preference never applies here.
                    result.AddRange(CalculateTargets(new TargetSetting()
                    {
                        Caster = source,
                        ExcludeDeadUnits = true,
                        RangeType = RangeType.Ranged,
                        TargetOpponentsOfCaster = true,
                        CastingRange = skillRange > 0 ? skillRange : source.Stats.RangedAttackRange
                    }));
                    break;
                }
            case SkillTargetType.AllEnemiesSwitchOrder:
                {
                    // SwitchUnitsOrder reverses the z sort, and with RangeType None a cap of 1
                    // just trims the tail. The unit kept is therefore the one at the far end of
                    // the normal order.
                    result.AddRange(CalculateTargets(new TargetSetting()
                    {
                        Caster = source,
                        ExcludeDeadUnits = true,
                        RangeType = RangeType.None,
                        TargetOpponentsOfCaster = true,
                        MaxNumberOfTargets = 1,
                        SwitchUnitsOrder = true
                    }));
                    break;
                }
            case SkillTargetType.NearestEnemyTargetMelee:
                {
                    // All living opponents in melee range. No cap is set, so none are dropped.
                    result.AddRange(CalculateTargets(new TargetSetting()
                    {
                        Caster = source,
                        ExcludeDeadUnits = true,
                        RangeType = RangeType.Melee,
                        TargetOpponentsOfCaster = true,
                    }));
                    break;
                }
            case SkillTargetType.ClosestRow:
            case SkillTargetType.AllEnemyExceptBackmarkers:
                {
                    // The first opponent in sort order for each occupied lane, so one unit per
                    // lane.
                    result.AddRange(CalculateTargets(new TargetSetting()
                    {
                        Caster = source,
                        ExcludeDeadUnits = true,
                        RangeType = RangeType.None,
                        TargetOpponentsOfCaster = true,
                        MaxNumberOfUnitsEachLane = 1
                    }));
                    break;
                }
            case SkillTargetType.Self:
                {
                    result.Add(source);
                    break;
                }
            case SkillTargetType.Caster:
                {
                    // Always the CoreGameplay hero, whatever source is.
                    result.Add(m_coreGameplay.Hero);
                    break;
                }
            case SkillTargetType.AllAlliedFriends:
                {
                    // The only case that passes includeDead through; it returns units on the
                    // source's own side.
                    result.AddRange(CalculateTargets(new TargetSetting()
                    {
                        Caster = source,
                        ExcludeDeadUnits = !includeDead,
                        RangeType = RangeType.None,
                        TargetOpponentsOfCaster = false
                    }));
                    break;
                }
            case SkillTargetType.SingleTargetFriend:
                {
                    result.AddRange(CalculateTargets(new TargetSetting()
                    {
                        Caster = source,
                        ExcludeDeadUnits = true,
                        RangeType = RangeType.None,
                        TargetOpponentsOfCaster = false
                    }));
                    
                    // Returning here skips ApplyTaunt, so an empty ally result stays empty even
                    // under taunt.
                    if (result.Count == 0)
                    {
                        return new List<GEUnit>();
                    }

                    // Integer Random.Range excludes the upper bound, giving an index from 0 to
                    // Count-1; for example, 3 allies yield 0, 1 or 2.
                    int randomTarget = Random.Range(0, result.Count);
                    GEUnit target = result[randomTarget];

                    result = new List<GEUnit> { target };
                    break;
                }
            case SkillTargetType.AllyWithQuantest:
                {
                    result.AddRange(CalculateTargets(new TargetSetting()
                    {
                        Caster = source,
                        ExcludeDeadUnits = true,
                        RangeType = RangeType.None,
                        TargetOpponentsOfCaster = true
                    }));
                    // Picks the living opponent with the highest current health. Because the
                    // comparison is strict, ties go to the earliest unit in z order; for example,
                    // healths 50, 80, 80 pick the first 80.
                    GEUnit finalTarget = null;
                    foreach (var unit in result)
                    {
                        if (finalTarget == null || unit.Stats.CurrentHealth > finalTarget.Stats.CurrentHealth)
                        {
                            finalTarget = unit;
                        }
                    }

                    result = new List<GEUnit>();
                    if (finalTarget != null)
                    {
                        result.Add(finalTarget);
                    }
                    break;
                }
            case SkillTargetType.AllyWithTheWject:
                {
                    result.AddRange(CalculateTargets(new TargetSetting()
                    {
                        Caster = source,
                        ExcludeDeadUnits = true,
                        RangeType = RangeType.None,
                        TargetOpponentsOfCaster = true
                    }));
                    // Same scan with the lowest current health among living opponents; ties again
                    // go to the earliest unit in sort order.
                    GEUnit finalTarget = null;
                    foreach (var unit in result)
                    {
                        if (finalTarget == null || unit.Stats.CurrentHealth < finalTarget.Stats.CurrentHealth)
                        {
                            finalTarget = unit;
                        }
                    }

                    result = new List<GEUnit>();
                    if (finalTarget != null)
                    {
                        result.Add(finalTarget);
                    }
                    break;
                }
            case SkillTargetType.ConditionTarget:
                {
                    // With no skill nothing is added; the skill alone supplies the condition
                    // target.
                    if (skill != null)
                    {
                        result.Add(skill.GetConditionTarget());
                    }
                    break;
                }
            case SkillTargetType.AOEAttack:
                {
                    // The skill's own list replaces result: player-side targets when the source is
                    // the player's enemy, enemy targets otherwise. AOEAttack is taunt-excluded, so
                    // that list comes back unchanged.
                    if (skill is IAoeSkillWithTargetPoint)
                    {
                        result = source.Stats.IsPlayersEnemy ? ((IAoeSkillWithTargetPoint)skill).GetAoePlayerTargets() : ((IAoeSkillWithTargetPoint)skill).GetAoeEnemyTargets();
                    }
                    else
                    {
                        DebugLog.Error("SkillImpact with AOEAttack must be IAoeSkillWithTargetPoint");
                    }
                    break;
                }
            case SkillTargetType.AllyBackmarkerAndTaunt:
                {
                    // Opponents followed by allies of the source. The side test is exclusive for
                    // one caster, so no unit can appear in both passes.
                    result.AddRange(CalculateTargets(new TargetSetting()
                    {
                        Caster = source,
                        ExcludeDeadUnits = true,
                        RangeType = RangeType.None,
                        TargetOpponentsOfCaster = true,
                    }));

                    result.AddRange(CalculateTargets(new TargetSetting()
                    {
                        Caster = source,
                        ExcludeDeadUnits = true,
                        RangeType = RangeType.None,
                        TargetOpponentsOfCaster = false,
                    }));
                    break;
                }

            default:
                {
                    // result stays empty here, but ApplyTaunt still runs afterwards, so a live
                    // taunt marker can become the only target.
                    DebugLog.Error(GetType(), "Undefined skill target type: " + skillTargetingType);
                    break;
                }                     
        }
        ApplyTaunt(skillTargetingType, source, result);
        return result;
    }

    /// <summary>
    /// Calculate targets based on given target setting
    /// </summary>
    private List<GEUnit> CalculateTargets(TargetSetting targetSetting)
    {
        // get all battlefield units (e.g. NPCs, player)
        List<GEUnit> targetList = targetSetting.ExplicitLane == -1 ? m_battlefield.GetAllUnits() : m_battlefield.GetAllUnitsInLane(targetSetting.ExplicitLane);

        // inject other stuff, e.g. friends, enemy summons, player etc.
        foreach (var geUnit in new[] {m_coreGameplay.FriendA, m_coreGameplay.FriendB, targetSetting.TargetOpponentsOfCaster && m_coreGameplay.ShadowImage != null ? m_coreGameplay.ShadowImage : m_coreGameplay.Hero})
        {
            // Friends and the hero or shadow image are added only if initialized and not already
            // listed, so none appears twice. With an explicit lane they must also stand in it. The
            // shadow image replaces the hero only when targeting opponents and only if it exists.
            if (geUnit.IsInitialized && !targetList.Contains(geUnit))
            {
                if (targetSetting.ExplicitLane == -1 || geUnit.Stats.CurrentLane == targetSetting.ExplicitLane)
                {
                    targetList.Add(geUnit);
                }
            }
        }

        // apply filters
        targetList = targetList.FindAll(unit =>
        {
            // After this null check comes the side rule. A unit passes when its side differs from
            // the caster's exactly when opponents are wanted; for example, a hero caster
            // (IsPlayersEnemy false) targeting opponents keeps only units with IsPlayersEnemy
            // true.
            if (unit == null || !unit.IsInitialized) return false;

            // find targets of same/ opposing side right away
            // shadow images are counted as enemy summons!
            if (targetSetting.TargetOpponentsOfCaster != (unit.Stats.IsPlayersEnemy != targetSetting.Caster.Stats.IsPlayersEnemy)) return false;

            if (targetSetting.ExcludeDeadUnits && unit.Stats.CurrentHealth <= 0) return false;
            
            if (targetSetting.RangeType == RangeType.Melee)
            {
                // The candidate goes in as the source argument and the caster as the target, so
                // the balancing melee range is evaluated for that pair in that order.
                if (!IsTargetInMeleeRange(unit, targetSetting.Caster)) return false;
            }
            else if (targetSetting.RangeType == RangeType.Ranged)
            {
                // None of the settings built in this class set RangeCenterOffset, so the centre is
                // the caster's own z. Only z distance counts and lanes are ignored; for example,
                // with caster z 10 and range 6, a unit at z 15 passes and one at z 17 fails.
                float relativeCenter = targetSetting.Caster.GetZPosition() + targetSetting.RangeCenterOffset;
                float distance = Mathf.Abs(relativeCenter - unit.GetZPosition());
                float range = targetSetting.CastingRange;
                if (distance > range) return false;
            }

            return true;
        });

        // sort them
        int sortingFactor = targetSetting.Caster != null && targetSetting.Caster.Stats.IsPlayersEnemy ? -1 : 1; // mirrored battlefield side means that we must switch sorting as well
        // Returns a.z.CompareTo(b.z) times sortingFactor: ascending z for a player-side caster,
        // descending for an enemy caster, and inverted again by SwitchUnitsOrder. For example, z
        // 3, 7, 5 sort to 3, 5, 7 for the hero's side and 7, 5, 3 for the enemy's. List.Sort is
        // unstable, so units at equal z may come in either order.
        targetList.Sort((unit2, unit1) =>
        {
            int distance =  targetSetting.SwitchUnitsOrder ? 
                unit1.GetZPosition().CompareTo (unit2.GetZPosition()) * sortingFactor :
                unit2.GetZPosition().CompareTo (unit1.GetZPosition()) * sortingFactor;
            return distance;
        });

        // Filter: Max NUmber of Units Each Lane
        if (targetSetting.MaxNumberOfUnitsEachLane > 0)
        {
            Dictionary<int, int> numUnitsEachLane = new Dictionary<int, int>();
            int i = 0;
            // Walks the sorted list in place and advances i only when a unit is kept, so a removal
            // never skips the next entry. For example, a cap of 1 with lanes 0, 1, 0, 2 leaves
            // lanes 0, 1, 2, keeping the first lane-0 unit.
            while (i < targetList.Count)
            {
                int lane = targetList[i].Stats.CurrentLane;
                if (!numUnitsEachLane.ContainsKey(lane))
                {
                    numUnitsEachLane.Add(lane, 1);
                    ++i;
                }
                else if (numUnitsEachLane[lane] < targetSetting.MaxNumberOfUnitsEachLane)
                {
                    numUnitsEachLane[lane] += 1;
                    ++i;
                }
                else
                {
                    targetList.RemoveAt(i);
                }
            }
        }

        // Special Case: Melee/Range: Get closest target in same lane as caster
        if (targetList.Count > 1 && targetSetting.MaxNumberOfTargets > 0)
        {
            // Reached only when more than one unit remains and a total cap is set. For a
            // single-target melee or ranged query, the first sorted unit in the caster's lane
            // wins, falling back to the first unit overall.
            if (targetSetting.Caster != null && targetSetting.MaxNumberOfTargets == 1 && (targetSetting.RangeType == RangeType.Melee || targetSetting.RangeType == RangeType.Ranged))
            {
                GEUnit targetInSameLane = null;
                for (int i = 0; i < targetList.Count; i++)
                {
                    if (targetList[i].Stats.CurrentLane == targetSetting.Caster.Stats.CurrentLane)
                    {
                        targetInSameLane = targetList[i];
                        break;
                    }
                }

                if (targetInSameLane == null) targetInSameLane = targetList[0];
                targetList = new List<GEUnit> {targetInSameLane};
            }
            else
            {
                // Any other cap trims from the end, keeping the first MaxNumberOfTargets units in
                // sort order.
                while (targetList.Count > targetSetting.MaxNumberOfTargets)
                {
                    targetList.RemoveAt(targetList.Count - 1);
                }
            }
        }

        // return
        return targetList;
    }

    /// <summary>
    /// Returns all aoeTargets in a radius (not concerning skillrange). Use target unit as center
    /// </summary>
    public List<GEUnit> GetAoeTargets(GEUnit source, Vector3 center, float radius, bool includeDead = false)
    {
        // Starts from AllEnemy, which means all living opponents of source with no taunt
        // redirection. It then keeps those whose transform lies within radius of center by full 3D
        // distance, not just z.
        List<GEUnit> allTargets = GetTargets(SkillTargetType.AllEnemy, source, null, includeDead);
        allTargets = allTargets.FindAll(target => Vector3.Distance(center, target.UnitTransform.position) <= radius);

        return allTargets;
    }

    /// <summary>
    /// Determines whether this instance is in melee range the specified source currentTarget.
    /// </summary>
    public bool IsTargetInMeleeRange(GEUnit source, GEUnit currentTarget)
    {
        // Only the z gap matters, compared against the melee range balancing returns for these two
        // units.
        return Mathf.Abs(currentTarget.GetZPosition() - source.GetZPosition()) <= m_root.Balancing.MeleeAttackRange(source, currentTarget);
    }

    public List<GEUnit> GetPlayerAndAllFriends(bool includeDead = false)
    {
        // Allies of the hero, honouring includeDead. The hero itself is injected because the
        // shadow image is swapped in only when targeting opponents.
        List<GEUnit> friendFightersAndPlayer = CalculateTargets(new TargetSetting()
        {
            Caster = m_coreGameplay.Hero,
            ExcludeDeadUnits = !includeDead,
            RangeType = RangeType.None,
            TargetOpponentsOfCaster = false
        });

        // Include Shadow Image into allies targets
        if (m_coreGameplay.ShadowImage != null && m_coreGameplay.ShadowImage.IsInitialized)
        {
            // An initialized shadow image takes the hero's place and goes to the end of the list,
            // after the z-sorted allies.
            friendFightersAndPlayer.Remove(m_coreGameplay.Hero);
            friendFightersAndPlayer.Add(m_coreGameplay.ShadowImage);
        }

        return friendFightersAndPlayer;
    }

    /// <summary>
    /// Applies only when the source carries a Taunt debuff whose marker unit is non-null and above
    /// zero health. A one-unit result is replaced by the marker; any other result, empty included,
    /// gets the marker appended if it is missing.
    /// </summary>
    private void ApplyTaunt(SkillTargetType skillTargetingType, GEUnit source, List<GEUnit> result)
    {
        if (m_tauntExcludedTargetTypes.Contains(skillTargetingType))
        {
            return;
        }
        BuffValues buffValues;
        if (!source.Stats.ActiveDebuffs.TryGetValue(BuffEffect.Taunt, out buffValues))
        {
            return;
        }
        if (buffValues.BuffMarker == null || buffValues.BuffMarker.Stats.CurrentHealth <= 0)
        {
            return;
        }
        if (result.Count == 1)
        {
            result.Clear();
        }
        if (!result.Contains(buffValues.BuffMarker))
        {
            result.Add(buffValues.BuffMarker);
        }
    }
    #endregion

    /// <summary>
    /// Query for CalculateTargets. Zero caps mean no limit, ExplicitLane -1 means all lanes, and
    /// RangeType None skips distance checks.
    /// </summary>
    private class TargetSetting
    {
        public TargetSetting()
        {
            ExplicitLane = -1;
        }

        public GEUnit Caster { get; set; }
        public bool TargetOpponentsOfCaster { get; set; }
        public bool ExcludeDeadUnits { get; set; }
        public int MaxNumberOfTargets { get; set; }
        public int MaxNumberOfUnitsEachLane { get; set; }
        public bool SwitchUnitsOrder { get;  set; }
        public RangeType RangeType { get; set; }
        public float RangeCenterOffset { get; set; }
        public float CastingRange { get; set; }
        public int ExplicitLane { get; set; }
    }

    private enum RangeType
    {
        None,
        Melee,
        Ranged
    }
}
