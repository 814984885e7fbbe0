/*
 * A monster skill that blows up its own caster. Starting it fires the "Skill" trigger and queues
 * one damage step. If the asset provider has the marker effect, it also spawns that marker at the
 * caster, scaled by the area radius. The step sets the caster's health to zero and clears its
 * animator, then applies the impact and adds to the ultimate load. Area targets are close enemy
 * and neutral units within the radius along z.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillMonsterGremlinExplode : BaseMobSkill, IAoeSkillWithTargetPoint, IRangedSkill
{
  /// <summary>
  /// The default of 4 holds only until InitWithParams runs, because a missing AOERadius key resets
  /// the radius to 0 through the out argument.
  /// </summary>
  private float m_aoeRadius = 4;

  public SkillMonsterGremlinExplode(GEUnit unit)
    : base(unit)
  {

  }

  public float SkillRange { get; set; }

  public override void InitWithParams(Dictionary<string, float> parameters,
    List<string> friendImpacts, List<string> enemyImpacts, int skillLevel)
  {
    base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);

    // skill has a range
    float value;
    if(parameters.TryGetValue("Range", out value))
      SkillRange = value;
    else
      DebugLog.Error(this.GetType() + ": Couldn't find Range-parameter in SkillBalancingData.");

    // skill is an aoe skill
    if (!parameters.TryGetValue("AOERadius", out this.m_aoeRadius))
      DebugLog.Error(this.GetType(), ": AOERadius is missing");
  }

  protected override void StartSkillLogic()
  {
    base.StartSkillLogic();
    m_logicSteps.Clear();
    m_logicSteps.Enqueue(StepDamage);
    m_unit.SetAnimatorTrigger("Skill");

    GameObject prefab;
    if (this.m_root.Registry.GetMonoBehaviour<SACAssetProvider>().TryGetEffect("FX_Generic_AttackMarker", out prefab))
    {
      GameObject marker = GameObject.Instantiate(prefab);
      marker.transform.SetParent(this.m_root.GarbageCollector);
      marker.transform.position = this.m_unit.transform.position;
      // The marker is scaled uniformly by the radius, so a radius of 4 gives a scale of (4, 4, 4).
      marker.transform.localScale = new Vector3(m_aoeRadius, m_aoeRadius, m_aoeRadius);
    }
  }

  private void StepDamage()
  {
    //The gremlin explodes and therefore kills himself
    if(this.m_unit != null)
    { 
      this.m_unit.SetAnimator(null);
      this.m_unit.Stats.CurrentHealth = 0;
    }

    this.DoImpact();

    if (m_unit != null)
      m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
  }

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
