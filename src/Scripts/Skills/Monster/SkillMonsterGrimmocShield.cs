/// <summary>
/// Skill of the melee gremlin.
/// Simply hits all cloase enemies (+neutrals).
/// </summary>
public class SkillMonsterGrimmocShield : BaseMobSkill
{
  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="unit">The unit to which this skill is being attached.</param>
  public SkillMonsterGrimmocShield(GEUnit unit)
    : base(unit)
  {
    // Fixed 4-second cooldown set in the constructor, not taken from balancing.
    SetCooldownTimer(4.0f);
  }

  /// <inheritdoc/>
  protected override void StartSkillLogic()
  {
    base.StartSkillLogic();
    // Clears earlier steps so only the damage step runs per activation.
    m_logicSteps.Clear();
    m_logicSteps.Enqueue(StepDamage);
    m_unit.SetAnimatorTrigger("Skill");
  }

  private void StepDamage()
  {
    this.DoImpact();
    // The int Random.Range gives -10 to +9, added on top of m_ultimateBonus.
    if (m_unit != null)
      m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
  }
}
