using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A skill that allows an enemy to teleport.
/// Will teleport the monster to the same position as the hero - with a small offset towards the monster.
/// </summary>
public class SkillMonsterMercenaryTeleport : BaseMobSkill
{
  /// <summary>
  /// The maximum distance that a unit can teleport.
  /// </summary>
  private float m_teleportRange;

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="unit">The unit to which this skill is being attached.</param>
  public SkillMonsterMercenaryTeleport(GEUnit unit)
    : base(unit)
  {
    
  }

  /// <summary>
  /// Will init this skill with the given skill parameters.
  /// </summary>
  /// <param name="parameters">The exported skill parameters from balancing.</param>
  public override void InitWithParams(Dictionary<string, float> parameters, List<string> friendImpacts, List<string> enemyImpacts, int skillLevel)
  {
    base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);
    // A missing key leaves the range at 0, and the strict less-than checks in IsSkillReady then
    // never pass.
    if (!parameters.TryGetValue("TeleportRange", out m_teleportRange))
      Debug.LogError("MobTeleportSkill: TeleportRange is missing ");
  }

  /// <summary>
  /// Finds a lane to which this unit will teleport.
  /// </summary>
  /// <returns>The lane the unit will teleport to. -1 when not found.</returns>
  private int FindFreeLane()
  {
    // The scan is indexed by the unit's current lane, so it must contain an entry for that lane.
    Dictionary<int, BattlefieldScan> battlefieldScan = m_battlefield.ScanBattlefieldForMove(m_unit);
    //Check if skill is usable
    GEUnit nextEnemyCurrentLane = (battlefieldScan[m_unit.Stats.CurrentLane].m_NextObstacle as GEUnit);
    // When the own lane's next obstacle is no player's enemy unit (none, a non-unit, or this
    // unit), the unit stays in its current lane.
    if (nextEnemyCurrentLane == null || !nextEnemyCurrentLane.Stats.IsPlayersEnemy || nextEnemyCurrentLane == m_unit)
    {
      return m_unit.Stats.CurrentLane; //Return current lane
    }

    // Otherwise the first other lane in key order qualifies when its next obstacle is a unit that
    // is either not the player's enemy or farther away than the one in the current lane.
    foreach (int key in battlefieldScan.Keys)
    {
      //look if there is any enemy
      BattlefieldScan battlefieldScanUnit = battlefieldScan[key];

      nextEnemyCurrentLane = (battlefieldScanUnit.m_NextObstacle as GEUnit);
      if ((key != m_unit.Stats.CurrentLane) && nextEnemyCurrentLane != null)
        //We found an enemy
      {
        //Not Players Enemy - Perfecto
        //Players Crystal - ravioli wenn noch Gegner auf der Crystalline-Lane sind.
        //Only if player crystal is closer than the gegner, we are ready to teleport
        if (!nextEnemyCurrentLane.Stats.IsPlayersEnemy || 
          battlefieldScan[key].m_Distance > battlefieldScan[m_unit.Stats.CurrentLane].m_Distance)
          return key;
      }
    }

    return -1;
  }

  /// <summary>
  /// Will check whether the pre-conditions for this skill are met.
  /// </summary>
  /// <returns>True if the skill can be activated.</returns>
  public override bool IsSkillReady()
  {
    //Find out if the unit has any hero/protector in its range
    bool conditionReady = false;

    CoreGameplay coreGamepplay = m_root.Registry.GetMonoBehaviour<CoreGameplay>();

    if (Mathf.Abs(coreGamepplay.Hero.GetZPosition() - m_unit.GetZPosition()) < m_teleportRange)
      conditionReady = true;

    if (coreGamepplay.FriendA.IsInitialized &&
        Mathf.Abs(coreGamepplay.FriendA.GetZPosition() - m_unit.GetZPosition()) < m_teleportRange)
      conditionReady = true;

    if (coreGamepplay.FriendB.IsInitialized &&
        Mathf.Abs(coreGamepplay.FriendB.GetZPosition() - m_unit.GetZPosition()) < m_teleportRange)
      conditionReady = true;



    // Without a usable lane the skill is never ready, regardless of range.
    if (FindFreeLane() == -1)
        conditionReady = false;

    // A Root debuff blocks the skill even when every other condition holds.
    bool result = conditionReady && base.IsSkillReady() && !m_unit.Stats.ActiveDebuffs.ContainsKey(BuffEffect.Root);
    return result;
  }

  /// <inheritdoc/>
  protected override void StartSkillLogic()
  {
    base.StartSkillLogic();
    
    List<GEUnit> targets = GetEnemyTargets(false);

    // Targets and Root are checked again, since they can change between the readiness check and
    // the start.
    if (targets.Count == 0 || targets[0] == null || m_unit.Stats.ActiveDebuffs.ContainsKey(BuffEffect.Root))
    {
      Cleanup();
      return;
    }

    m_unit.CurrentTargets = targets;

    m_logicSteps.Clear();
    // The unit is moved before the damage step, so the impact happens from the new position.
    m_logicSteps.Enqueue(StepDisappear);
    m_logicSteps.Enqueue(StepDoDamage);
    // Root motion is turned off before StepDisappear sets the position directly.
    m_unit.ApplyRootMotion(false);
    m_unit.SetAnimatorTrigger("Skill");
  }

  /// <summary>
  /// Make the enemy disappear and removes it from the lane.
  /// </summary>
  private void StepDisappear()
  {
    if (m_unit == null)
      return;

    // The lane is looked up again here. On -1 the unit stays put, but StepDoDamage still runs.
    int swapToLaneID = FindFreeLane();
    if(swapToLaneID == -1)
      return;

    List<GEUnit> targets = GetEnemyTargets(false);

    Vector3 unitPosition = m_unit.UnitTransform.position;

    float laneWidth = Root.Instance.Balancing.m_LaneSize;

    if(targets.Count > 0 && targets[0] != null)
    {
      //SwitchLane?
      if(m_unit.Stats.CurrentLane != targets[0].Stats.CurrentLane)
      {
        // The x position is laneWidth * (lane - 1), so lanes 0, 1 and 2 map to -w, 0 and w; e.g. w
        // = 3, lane 2 gives x = 3. The z position is the target's z plus the melee distance.
        m_unit.UnitTransform.position = new Vector3(-laneWidth + laneWidth * swapToLaneID, unitPosition.y, targets[0].UnitTransform.position.z + m_root.Balancing.MeleeMovmentDistance(m_unit, targets[0]));
        // The unit leaves its lane while CurrentLane still holds the old lane, and is added under
        // the new one afterwards.
        m_battlefield.RemoveUnitFromLane(m_unit);
        m_unit.Stats.CurrentLane = swapToLaneID;
        m_battlefield.AddUnitToLane(m_unit.Stats.CurrentLane, m_unit);
      }
      else
      {
        // In the target's lane only z changes, to the same melee offset from the target.
        m_unit.UnitTransform.position = new Vector3(unitPosition.x, unitPosition.y, targets[0].UnitTransform.position.z + m_root.Balancing.MeleeMovmentDistance(m_unit, targets[0]));
      }
    }
  }

  private void StepDoDamage()
  {
    this.DoImpact();
  }
}
