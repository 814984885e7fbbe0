using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 'Very' specialized skill which provides new units to the projexts 3 lanes.
/// Also repositions all new added units, so they have a save distance to each other.
/// </summary>
public class SkillMonsterGremlinLegion : BaseMobSkill
{
  private const string spawnEffectName = "Vfx_Gremlin_Shaman_Summon";
  private const float spawnEffectDuration = 0.5f;

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="unit">The unit to which this skill is being attached.</param>
  public SkillMonsterGremlinLegion(GEUnit unit)
    : base(unit)
  {
  }

  /// <inheritdoc/>
  protected override void StartSkillLogic()
  {
    base.StartSkillLogic();
    m_logicSteps.Clear();
    m_logicSteps.Enqueue(StepDamage);
    m_unit.SetAnimatorTrigger("Skill");
  }

  private void StepDamage()
  {
    this.DoImpact();

    if (m_unit != null)
      m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10); 
  }

  /// <summary>
  /// Corratine to position the newly summoned units.
  /// So that they have a save distance to each other and to the summoner.
  /// </summary>
  /// <returns>Standard unity corratine IEnumerator.</returns>
  public IEnumerator PositionSummonedUnits()
  {
    // Summoned units are placed from one summoner lane size ahead of the summoner along z.
    float targetPosition = m_unit.transform.position.z + m_unit.Stats.SizeOnLane;
    // Waits half the spawn effect duration, 0.25 s, before moving the units.
    yield return new WaitForSeconds(spawnEffectDuration/2.0f);
    for (int lane = 0; lane < 3; lane++)
    {
      // Summoned units are found only by name: they must contain the summoner's name followed by
      // "_Enemy".
      List<GEUnit> summonedUnits = m_battlefield.GetAllUnitsInLane(lane).FindAll(unit => unit.name.Contains(m_unit.name + "_Enemy"));
      if (summonedUnits == null)
        continue;
      foreach(GEUnit summonedUnit in summonedUnits)
      {
        if (summonedUnit == null)
          continue;
        Vector3 unitPosition = summonedUnit.UnitTransform.position;
        // Only units more than 5 beyond the target z are moved; those already near the summoner
        // keep their place.
        if (unitPosition.z > targetPosition + 5.0f)
        {
          summonedUnit.UnitModelLinker.MaterialChanger.StartSpawn();
          summonedUnit.UnitTransform.position = new Vector3(unitPosition.x, unitPosition.y, GetFreeTargetPosition(summonedUnit, targetPosition, lane));

          VisualEffectPlayer visualEffectPlayer = m_root.Registry.GetMonoBehaviour<VisualEffectPlayer>();
          if (visualEffectPlayer)
            visualEffectPlayer.TryPlayEffectSetting(summonedUnit.gameObject, spawnEffectName, VFXTrigger.Start);
        }
      }
    }
  }

  /// <summary>
  /// Gives a free position for the given unit with the desired position and lane if its blocked.
  /// </summary>
  /// <param name="Target">The given unit which needs to be placed.</param>
  /// <param name="desiredPosition">The desired position.</param>
  /// <param name="lane">The lane.</param>
  private float GetFreeTargetPosition(GEUnit Target, float desiredPosition, int lane)
  {
    // Pushes the position forward by twice the unit's lane size until no other unit in the lane is
    // that close. E.g. size 1, desired 10, a unit at 11: the result is 12, then the lane is
    // checked again. The result is never below the desired position.
    float targetPosition = desiredPosition;
    float targetOffset = Target.Stats.SizeOnLane * 2;

    // Units with the same name as Target are excluded, which also skips Target itself.
    Predicate<GEUnit> invalidPositionPredicate = unit => (Mathf.Abs(unit.UnitTransform.position.z - targetPosition) < targetOffset 
      && unit.name != Target.name);
    List<GEUnit> unitsToCheck = m_battlefield.GetAllUnitsInLane(lane).FindAll(invalidPositionPredicate);
    while (unitsToCheck.Count != 0)
    {
      foreach (GEUnit unit in unitsToCheck)
      {
        float distance = Mathf.Abs(unit.UnitTransform.position.z - targetPosition);
        if (distance < targetOffset)
        {
          targetPosition += targetOffset;
        }
      }
      unitsToCheck = m_battlefield.GetAllUnitsInLane(lane).FindAll(invalidPositionPredicate);
    }
    return targetPosition;
  }
}
