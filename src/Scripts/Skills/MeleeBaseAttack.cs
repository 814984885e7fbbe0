using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sipler melee skill which simulates a melee attack animation and applies damage after some time.
/// </summary>
public class MeleeBaseAttack : BaseSkill
{
  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="unit">The unit to which this skill is being attached.</param>
  public MeleeBaseAttack(GEUnit unit)
    : base(unit)
  {

  }

  /// <inheritdoc/>
  protected override void StartSkillLogic()
  {
    List<GEUnit> targets = GetEnemyTargets(false);

    //If no target is there, just cleanup
    if (!m_unit.IsMeleeAttackPossible() ||
      targets == null || targets.Count == 0 || targets[0] == null)
    {
      m_logicSteps.Clear();
      Cleanup();
      m_unit.TryChangeStateToIdle();
      return;
    }
    m_logicSteps.Clear();
    m_logicSteps.Enqueue(StepDoDamage);
    m_unit.CurrentTargets = targets;

    //Look on the target
    if (targets.Count > 0 && targets[0] != null)
    {
      m_unit.transform.LookAt(targets[0].transform);
    }
    m_unit.PlayMeleeAttack();
  }

  private void StepDoDamage()
  {
    // Targets are queried again at hit time. If none remain, no impact is applied, but the
    // ultimate load still grows below.
    List<GEUnit> targets = GetEnemyTargets(false);

    if (targets.Count > 0 && targets[0] != null)
    {
      this.DoImpact();
    }
    else
    {
      Debug.Log("MeleeBaseAttack no target");
    }


    if (m_unit != null)
      m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
  }
}
