/*
 * A mob slam that marks a circular area three units in front of the caster, after turning toward
 * the nearest player-side enemy. When the queued step runs, it applies the impact to every unit
 * inside that area.
 */
using System.Collections.Generic;
using UnityEngine;
using SAC.Shared.Enums;

public class SkillMonsterBeastmanSlam : BaseMobSkill, IAoeSkillWithTargetPoint
{
    /// <summary>
    /// Set from the start of a slam until its damage step; while it is true, StartSkillLogic runs
    /// only the base logic and queues nothing new.
    /// </summary>
    private bool m_isActive;
    private Vector3 m_hitPosition;
    private float m_aoeRadius;

    public SkillMonsterBeastmanSlam(GEUnit unit) : base(unit) { }

    public override void InitWithParams(Dictionary<string, float> parameters, List<string> friendImpacts, List<string> enemyImpacts, int skillLevel)
    {
        base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);
        // If the key is missing, TryGetValue leaves the radius at 0.
        if (!parameters.TryGetValue("AOERadius", out m_aoeRadius))
        {
            Debug.LogError("MobSlam: AOERadius is missing ");
        }
    }

    protected void SpawnMarker()
    {
        List<GEUnit> affectedUnits = DIContainer.Targeting.GetTargets(SkillTargetType.Player_OneNearestEnemy, m_unit, null, false);
        if (affectedUnits.Count > 0 && affectedUnits[0] != null)
        {
            m_unit.transform.LookAt(affectedUnits[0].transform.position);
        }
        if (m_unit.CurrentTargets != null)
        {
            m_unit.CurrentTargets.Clear();
        }

        // Example: a unit at (0,0,10) facing +Z gets a hit point at (0,0,13).
        m_hitPosition = m_unit.transform.position + (m_unit.transform.forward * 3f);

        //Aoe Indicator
        GameObject vfx = null;
        if (m_root.Registry.GetMonoBehaviour<SACAssetProvider>().TryGetEffect("FX_Generic_AttackMarker", out vfx))
        {
            vfx = GameObject.Instantiate(vfx);
            vfx.transform.SetParent(m_root.GarbageCollector);
            vfx.transform.position = m_hitPosition;
            vfx.transform.localScale = new Vector3(m_aoeRadius, m_aoeRadius, m_aoeRadius);
        }
    }

    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();
        if (m_isActive)
        {
            return;
        }
        m_logicSteps.Clear();
        m_logicSteps.Enqueue(StepDoDamage);
        SpawnMarker();
        m_unit.transform.LookAt(m_hitPosition);

        m_isActive = true;
        m_unit.SetAnimatorTrigger("Slam");
    }

    private void StepDoDamage()
    {
        DoImpact();
        m_isActive = false;
    }

    /// <summary>
    /// Both target lists are collected around m_hitPosition within m_aoeRadius.
    /// </summary>
    public List<GEUnit> GetAoeEnemyTargets()
    {
        return DIContainer.Targeting.GetAoeTargets(m_unit, m_hitPosition, m_aoeRadius, false);
    }

    public List<GEUnit> GetAoePlayerTargets()
    {
        return DIContainer.Targeting.GetAoeTargets(m_unit, m_hitPosition, m_aoeRadius, false);
    }
}
