/*
 * Monster skill that teleports the caster forward along z by TeleportRange and hits at the new
 * spot, then can pull its summoned units back near the caster's starting point. StartSkillLogic
 * starts the cooldown, queues one damage step and fires the Skill animator trigger. That step
 * stores the old z before moving, so PositionSummonedUnits can use it later. PositionSummonedUnits
 * runs as a coroutine, and GetFreeTargetPosition finds each summoned unit a spot in its lane that
 * does not overlap others.
 */
using System.Collections.Generic;
using UnityEngine;
using SAC.Shared.Enums;

public class SkillMonsterAshenHellraiser : BaseMobSkill
{
    /********************
     * Public Functions *
     ********************/
    public SkillMonsterAshenHellraiser(GEUnit unit) : base(unit)
    { }

    /********************
     * Public Override Functions *
     ********************/
    public override void InitWithParams(Dictionary<string, float> parameters, List<string> friendImpacts, List<string> enemyImpacts, int skillLevel)
    {
        base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);
        // TeleportRange comes from the skill parameters; when it is missing, an error is logged
        // and the range stays 0.
        if (!parameters.TryGetValue("TeleportRange", out m_teleportRange))
        {
            Debug.LogError("SkillMonsterAshenHellraiser: TeleportRange is missing ");
        }
    }

    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();
        // The queue is cleared after the base call so that only this skill's single step remains.
        m_logicSteps.Clear();

        m_logicSteps.Enqueue(StepDamage);

        m_unit.SetAnimatorTrigger("Skill");
    }

    /*********************
     * Private Functions *
     *********************/
    void StepDamage()
    {
        Vector3 position = m_unit.UnitTransform.position;
        // The pre-teleport z is kept for PositionSummonedUnits.
        m_lastPositionZ = position.z;

        m_unit.UnitTransform.position = new Vector3(position.x, position.y, position.z + m_teleportRange);
        DoImpact();
        if (m_unit != null)
        {
            m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
        }
    }

    /*********************
     * Public Functions *
     *********************/
    const string spawnEffectName = "Vfx_AshenLegion_Caster_Summon";
    const float spawnEffectDuration = 1.5f;
    public System.Collections.IEnumerator PositionSummonedUnits()
    {
        // Waits a quarter second, then checks the three lanes for units whose name contains the
        // caster's name followed by _Enemy.
        yield return new WaitForSeconds(0.25f);
        for (int lane = 0; lane < 3; lane++)
        {
            List<GEUnit> summonedUnits = m_battlefield.GetAllUnitsInLane(lane).FindAll(x => x.name.Contains(this.m_unit.name + "_Enemy"));
            if (summonedUnits is null)
            {
                continue;
            }
            foreach (GEUnit summonedUnit in summonedUnits)
            {
                if ((summonedUnit == null))
                {
                    continue;
                }

                float targetPosition = m_lastPositionZ;
                Vector3 unitPosition = summonedUnit.UnitTransform.position;
                // Only units beyond the teleport point are moved; with a start z of 5 and a range
                // of 3, units at z 8 or less stay where they are.
                if (unitPosition.z <= (targetPosition + m_teleportRange))
                {
                    continue;
                }

                // Moved units are stunned for the spawn effect duration and play the spawn
                // material effect.
                BuffValues stunValues = new BuffValues();
                stunValues.Duration = spawnEffectDuration;
                stunValues.StartDuration = spawnEffectDuration;
                summonedUnit.AddDebuff(DebuffType.Stun, stunValues, GetSkillLevel(), false);
                summonedUnit.UnitModelLinker.MaterialChanger.StartSpawn();

                summonedUnit.UnitTransform.position = new Vector3(unitPosition.x, unitPosition.y, GetFreeTargetPosition(summonedUnit, targetPosition, lane));

                // add spawn visual effect at final position
                VisualEffectPlayer visualEffectPlayer = m_root.Registry.GetMonoBehaviour<VisualEffectPlayer>();
                if (visualEffectPlayer)
                {
                    visualEffectPlayer.TryPlayEffectSetting(summonedUnit.gameObject, spawnEffectName, VFXTrigger.Start);
                }

            }
        }
    }

    /// <summary>
    /// Steps the position forward by twice the unit's lane size until no other unit in the lane is
    /// that close; units sharing the moved unit's name are ignored. The predicate reads
    /// targetPosition through its closure, so each new search uses the updated value. With a size
    /// of 1, a wanted z of 10 and a unit at 11, the position moves from 10 to 12, which is still
    /// within 2, and then to 14, which is free.
    /// </summary>
    private float GetFreeTargetPosition(GEUnit Target, float desiredPosition, int lane)
    {
        float targetPosition = desiredPosition;
        float targetOffset = Target.Stats.SizeOnLane * 2.0f;

        System.Predicate<GEUnit> units = (unit) => Mathf.Abs(unit.UnitTransform.position.z - targetPosition) < targetOffset && unit.name != Target.name;
        List<GEUnit> unitsInPosition = m_battlefield.GetAllUnitsInLane(lane).FindAll(units);
        while (unitsInPosition.Count != 0)
        {
            foreach (GEUnit unitInPosition in unitsInPosition)
            {
                float distanceToUnit = Mathf.Abs(unitInPosition.UnitTransform.position.z - targetPosition);
                if (distanceToUnit < targetOffset)
                {
                    targetPosition += targetOffset;
                }
            }
            unitsInPosition = m_battlefield.GetAllUnitsInLane(lane).FindAll(units);
        }

        return targetPosition;
    }
    /*
    ********************
    * Private Variables *
    ********************/
    float m_teleportRange;
    float m_lastPositionZ;
}
