/*
 * PvP opponent AI. InitializeSkills builds a list from PvP AI balancing entries that match each
 * skill's PvP type and both sides' ranged preference, sorted by descending priority.
 * IsSkillPossible is gated by a shared random 1–3 second timer and by Z distance to the hero. It
 * tries the ultimate first, then casts nothing while any listed skill is active, and otherwise
 * returns the first ready listed skill whose trigger holds.
 */
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using System.Collections.Generic;
using UnityEngine;

public class AIPvPEnemy : AINpc
{
    public Transform MovemetTarget;
    /// <summary>
    /// Static, so all PvP enemy instances share one timer, and a check by one delays the others.
    /// </summary>
    private static float m_skillTimer;
    private static float m_skillMinInterval = 1f;
    private static float m_skillMaxInterval = 3f;

    private List<PvPaiDataBaseEntry> m_aiDataBase = new List<PvPaiDataBaseEntry>();

    public override void InitializeSkills()
    {
        base.InitializeSkills();

        var pvpAiDataBase = DIContainer.BalancingProvider.GetBalancingDataProvider<PvPaiBalancingData>().GetBalancingDataList();

        foreach (var skill in this.m_skills)
        {
            // Skill5, the melee base attack and the ultimate are kept out of the list. The
            // ultimate is tried separately in IsSkillPossible.
            if (skill.Key != SkillSlot.Skill5 && skill.Key != SkillSlot.MeleeBaseAttack && skill.Key!=SkillSlot.Ultimate)
            {
                var enemie_IsRange = this.m_unit.Stats.PreferRangedCombat;
                var hero = m_root.Registry.GetMonoBehaviour<CoreGameplay>();
                var hero_IsRange = hero.Hero.Stats.PreferRangedCombat;

                // The first matching balancing entry is used. A skill with no match is left out,
                // so the list never picks it.
                var dataBaseEntry = pvpAiDataBase.Find((balancingEntry) => balancingEntry.SkillType == skill.Value.GetPvPSkillType() && enemie_IsRange == balancingEntry.NPC_IsRange && hero_IsRange == balancingEntry.PC_IsRange);

                if (dataBaseEntry != null)
                {
                    PvPaiDataBaseEntry aiDataBaseEntry = new PvPaiDataBaseEntry();
                    aiDataBaseEntry.Skill = skill.Value;
                    // For example, balancing priority 10 plus skill level 3 gives 13, so
                    // higher-level skills of the same type rank earlier.
                    aiDataBaseEntry.Priority = dataBaseEntry.Priority + skill.Value.GetSkillLevel();
                    aiDataBaseEntry.SkillTrigger = dataBaseEntry.SkillTrigger;
                    m_aiDataBase.Add(aiDataBaseEntry);
                }
            }
        }

        // Negating the comparison sorts in descending order, so the highest priority is tried
        // first.
        m_aiDataBase.Sort((a, b) =>
        {
            var result = (a.Priority.CompareTo(b.Priority));
            return -1 * result;
        });

        this.m_meleeBaseAttack = null;
    }

    protected override bool IsSkillPossible(out BaseSkill skill)
    {
        skill = null;
        if (Time.time < m_skillTimer || m_root == null || m_root.Registry == null)
        {
            return false;
        }
        var hero = m_root.Registry.GetMonoBehaviour<CoreGameplay>();

        if (hero == null)
        {
            return false;
        }
        var heroUnit = hero.Hero;

        // When the units are more than 15 apart on Z or not initialised, it returns before the
        // timer advances, so the next call checks again immediately.
        if (heroUnit == null || !heroUnit.IsInitialized || !m_unit.IsInitialized || Mathf.Abs(m_unit.GetZPosition() - heroUnit.GetZPosition())>15)
        {
            return false;
        }

        // The next check is scheduled a random 1 to 3 seconds ahead.
        m_skillTimer = Time.time + Random.Range(m_skillMinInterval, m_skillMaxInterval);

        if (this.m_unit.Stats.ActiveDebuffs.ContainsKey(BuffEffect.Silenced))
        {
            return false;
        }

        // A cooldown is only checked when the ultimate derives from BaseSkillWithCooldown, and it
        // must also be ready on the unit.
        if (this.m_skills.TryGetValue(SkillSlot.Ultimate, out skill) && m_unit.UltimateReady() && (!(skill is BaseSkillWithCooldown) || (skill as BaseSkillWithCooldown).IsSkillReady()) && skill.IsSkillConditionFulfilled())
        {
            return true;
        }

        // While any listed skill is still active, no new listed skill starts. The ultimate is not
        // in the list, so it is not covered by this check.
        foreach (var dataBaseEntry in this.m_aiDataBase)
        {
            if (dataBaseEntry.Skill.IsSkillActive)
            {
                return false;
            }
        }

        foreach (var dataBaseEntry in this.m_aiDataBase)
        {
            // Skills without a cooldown base class need only their condition.
            var skillReady = dataBaseEntry.Skill is BaseSkillWithCooldown? (dataBaseEntry.Skill as BaseSkillWithCooldown).IsSkillReady() && dataBaseEntry.Skill.IsSkillConditionFulfilled()
                                                                : dataBaseEntry.Skill.IsSkillConditionFulfilled();
            if (skillReady)
            {
                switch (dataBaseEntry.SkillTrigger)
                {
                    case (PvPSkillTrigger.EnemiesInSkillArea):
                        // Fires when the targeting service finds at least one moving enemy for
                        // this skill.
                        if (DIContainer.Targeting.GetTargets(SkillTargetType.AllMovingEnemies, m_unit, dataBaseEntry.Skill).Count > 0)
                        {
                            skill = dataBaseEntry.Skill;
                            return true;
                        }
                        break;
                    case (PvPSkillTrigger.HasTarget):
                        if (dataBaseEntry.Skill.HasTarget())
                        {
                            skill = dataBaseEntry.Skill;
                            return true;
                        }
                        break;
                    case (PvPSkillTrigger.LowHealth):
                        // Triggers on any damage at all, that is, health below maximum.
                        if (m_unit.Stats.CurrentHealth < m_unit.Stats.MaxHealth)
                        {
                            skill = dataBaseEntry.Skill;
                            return true;
                        }
                        break;
                    case (PvPSkillTrigger.HasDebuffsOrHasBeenPositioned):
                        if (m_unit.Stats.ActiveDebuffs.Count > 0 || heroUnit.HasPositioningSkillBeenTriggered)
                        {
                            // The hero's positioning flag is consumed here, so one positioning
                            // event triggers at most one cast.
                            heroUnit.HasPositioningSkillBeenTriggered = false;
                            skill = dataBaseEntry.Skill;
                            return true;
                        }
                        break;
                }
            }
        }

        skill = null;
        return false;
    }
}
/// <summary>
/// One entry per eligible skill, built in InitializeSkills and read in priority order by
/// IsSkillPossible.
/// </summary>
public class PvPaiDataBaseEntry
{
    public BaseSkill Skill;
    public int Priority;
    public PvPSkillTrigger SkillTrigger;
}
