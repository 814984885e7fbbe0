using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Frost Arrow Skill
/// </summary>
public class SkillMonsterMercenaryFrostArrow : BaseMobSkill
{
  /// <summary>
  /// The target
  /// </summary>
  private GEUnit m_target = null;

  /// <summary>
  /// TryGetValue writes 0 when "Range" is missing, so 13 survives only if InitWithParams is never
  /// called.
  /// </summary>
  private float m_range = 13.0f;

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="unit">The unit to which this skill is being attached.</param>
  public SkillMonsterMercenaryFrostArrow(GEUnit unit)
    : base(unit)
  {

    SetCooldownTimer(2.0f);
  }

  public override void InitWithParams(Dictionary<string, float> parameters, List<string> friendImpacts, List<string> enemyImpacts, int skillLevel)
  {
    base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);

    if (!parameters.TryGetValue("Range", out m_range))
      DebugLog.Error(GetType(), "'Range' is missing in balaning.");
  }

  /// <summary>
  /// Ready only when the hero or an initialized friend is strictly closer than m_range along z,
  /// ignoring lanes, and the base skill is ready.
  /// </summary>
  public override bool IsSkillReady()
  {
    //Check if any Protector is near
    bool conditionReady = false;

    CoreGameplay coreGamepplay = Root.Instance.Registry.GetMonoBehaviour<CoreGameplay>();

    if (Mathf.Abs(coreGamepplay.Hero.GetZPosition() - m_unit.GetZPosition()) < m_range)
      conditionReady = true;

    if (coreGamepplay.FriendA.IsInitialized &&
        Mathf.Abs(coreGamepplay.FriendA.GetZPosition() - m_unit.GetZPosition()) < m_range)
      conditionReady = true;

    if (coreGamepplay.FriendB.IsInitialized &&
        Mathf.Abs(coreGamepplay.FriendB.GetZPosition() - m_unit.GetZPosition()) < m_range)
      conditionReady = true;
	  
    return conditionReady && base.IsSkillReady();
  }

  /// <summary>
  /// Start the skill
  /// </summary>
  protected override void StartSkillLogic()
  {
    base.StartSkillLogic();
    m_unit.SetAnimatorTrigger("Skill");
  }
}
