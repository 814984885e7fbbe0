/*
 * A monster skill aimed at the first vanguard enemy. On start it stores that enemy's position as
 * the hit point, turns the caster toward it, sets the caster's targets and fires the "Skill"
 * trigger. Its area targets are the player and friends within the radius of the stored point,
 * measured as full 3D distance.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillMonsterGrimmocViperArrow : BaseMobSkill, IAoeSkillWithTargetPoint
{
  /// <summary>
  /// If no vanguard enemy is found, this keeps its previous value, which is the zero vector before
  /// the first hit. The area test then centres on that old point.
  /// </summary>
  private Vector3 m_hitPosition;
  
  private float m_aoeRadius;

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="unit">The unit to which this skill is being attached.</param>
  public SkillMonsterGrimmocViperArrow(GEUnit unit)
    : base(unit)
  {
  }

  /// <inheritdoc/>
  public override void InitWithParams(Dictionary<string, float> parameters, List<string> friendImpacts,
                                      List<string> enemyImpacts, int skillLevel)
  {
    base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);

    // skill is an aoe skill
    if (!parameters.TryGetValue("AOERadius", out this.m_aoeRadius))
    {
      Debug.LogError("SkillMonsterGrimmocViperArrow: AOERadius is missing ");
    }
  }

  /// <inheritdoc/>
  protected override void StartSkillLogic()
  {
    // play animation
    base.StartSkillLogic();

    List<GEUnit> targets = DIContainer.Targeting.GetTargets(SAC.Shared.Enums.SkillTargetType.VanguardEnemy, m_unit, null, false);

    GEUnit target = targets.Count > 0 ? targets[0] : null;

    if (target != null)
    {
      this.m_hitPosition = target.transform.position;
      m_unit.transform.LookAt(target.transform);
    }

    m_unit.CurrentTargets = GetEnemyTargets(false);
    m_unit.SetAnimatorTrigger("Skill");
  }

  /// <inheritdoc/>
  public List<GEUnit> GetAoeEnemyTargets()
  {
    return new List<GEUnit>();
  }

  public List<GEUnit> GetAoePlayerTargets()
  {
    List<GEUnit> result = DIContainer.Targeting.GetPlayerAndAllFriends(false)
      .FindAll(target => target != null && Vector3.Distance(target.transform.position, this.m_hitPosition) <= this.m_aoeRadius);

    return result;
  }
}
