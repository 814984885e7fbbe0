using System.Collections.Generic;
using UnityEngine;

public class SkillMonsterElementalPhysicalShield : BaseMobSkill, IAoeSkillWithTargetPoint
{
  private float m_aoeRadius = float.PositiveInfinity;

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="unit">The unit to which this skill is being attached.</param>
  public SkillMonsterElementalPhysicalShield(GEUnit unit)
    : base(unit)
  {
    SetCooldownTimer(4f);
  }

  /// <inheritdoc/>
  public override void InitWithParams(Dictionary<string, float> parameters,
     List<string> friendImpacts, List<string> enemyImpacts, int skillLevel)
  {
    base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);

    // skill is an aoe skill
    if (!parameters.TryGetValue("AOERadius", out this.m_aoeRadius))
    {
      DebugLog.Error("SkillMonsterElementalPhysicalShield: AOERadius is missing ");
    }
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
  /// Returns a list of units, which are in the aoe radius.
  /// </summary>
  /// <returns>A list of units, which are in the aoe radius.</returns>
  public List<GEUnit> GetAoePlayerTargets()
  {
    List<GEUnit> targets = DIContainer.Targeting.GetTargets(SAC.Shared.Enums.SkillTargetType.EnemyCloseNeutral, this.m_unit, null, false);

    // add all character that are in the aoe radius to the result list
    for (int index = targets.Count - 1; index >= 0; --index)
    {
      if (Mathf.Abs(targets[index].GetZPosition() - this.m_unit.GetZPosition()) > this.m_aoeRadius)
        targets.RemoveAt(index);
    }

    if (m_unit != null)
      m_unit.CurrentTargets = targets;

    return targets;
  }

  public List<GEUnit> GetAoeEnemyTargets()
  {
    return new List<GEUnit>();
  }
}
