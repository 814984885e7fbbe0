using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A basic skill which positions a unit.
/// </summary>
public class LeapSkillBase : PositioningSkillBase
{
  protected string m_animatorTriggerName = string.Empty; // Hero

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="unit">The unit to which this skill is being attached.</param>
  public LeapSkillBase(GEUnit unit)
    : base(unit)
  {

  }

  /// <summary>
  /// Called when the skill starts; will start the skill logic.
  /// </summary>
  protected override void StartSkillLogic()
  {
    base.StartSkillLogic();

    // Clearing first makes this activation run only these two steps, the leap before the hit.
    m_logicSteps.Clear();
    m_logicSteps.Enqueue(StepLeapForward);
    m_logicSteps.Enqueue(HitEffect);

    m_unit.LookForward();
    if (!string.IsNullOrEmpty(m_animatorTriggerName))
      m_unit.SetAnimatorTrigger(m_animatorTriggerName);

    m_unit.HasPositioningSkillBeenTriggered = true;
  }

  /// <summary>
  /// Will order the unit to target one defending unit & start the movement coroutine.
  /// </summary>
  private void StepLeapForward()
  {
    List<GEUnit> targets = GetEnemyTargets(false);
    m_unit.CurrentTargets = targets;
    m_battlefield.StartCoroutine(MoveUnit());
  }

  /// <summary>
  /// This coroutine will move the unit in a direction.
  /// </summary>
  protected override IEnumerator MoveUnit()
  {
    // The material keyed by the trigger name stays on during the move. HitEffect and Cleanup both
    // switch it off, so either path ends it.
    m_unit.UnitModelLinker.MaterialChanger.SetMaterialActive(m_animatorTriggerName, true);
    yield return m_battlefield.StartCoroutine(base.MoveUnit()); 
  }

  /// <summary>
  /// Attack target.
  /// </summary>
  private void HitEffect()
  {
    this.DoImpact();

    if (m_unit == null)
      return;

    // The int overload of Random.Range excludes its upper bound, so the bonus varies by -10 to +9
    // around m_ultimateBonus.
    m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
    m_unit.UnitModelLinker.MaterialChanger.SetMaterialActive(m_animatorTriggerName, false);
  }

  /// <inheritdoc/>
  public override bool Cleanup(bool forceCleanup = false)
  {
    bool wasAbleToCleanUp = base.Cleanup(forceCleanup);
    if (!wasAbleToCleanUp)
      return false;
    // The material is reset only when the base cleanup succeeded; on false the skill state is left
    // untouched.
    m_unit.UnitModelLinker.MaterialChanger.SetMaterialActive(m_animatorTriggerName, false);
    return true;
  }
}
