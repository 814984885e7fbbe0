using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Abstract skill which handles the basic/standard moving part on positioning skills.
/// </summary>
public class PositioningSkillBase : BaseSkillWithCooldown
{
  /// <summary>
  /// The movement states.
  /// </summary>
  protected enum MovementState
  {
    None = 0,
    IsMoving, // standsrd state, while unit is moving
    Interrupted, // will be set when the unit collides with an obstacle and can't move anymore, because it cant pass
    MaxDistanceReached // when the unit was succesfull moved for the full distance
  }

  /// <summary>
  /// Holds the anim curves which define the speed for this skill.
  /// </summary>
  protected SkillAnimCurves m_animCurves;

  /// <summary>
  /// The current anim curve for this current skill/anim.
  /// </summary>
  private AnimationCurve m_movementAnimCurve;


  /// <summary>
  /// The lenght of the anim curve in seconds.
  /// </summary>
  private float m_movementAnimDuration;

  /// <summary>
  /// Gets or sets the maximum distance.
  /// </summary>
  protected float m_maxMoveDist = 15.0f;

  /// <summary>
  /// The movement state.
  /// </summary>
  protected MovementState m_movementState = MovementState.None;

  /// <summary>
  /// At how many times the initial unit has tried to init the anim curves?
  /// </summary>
  private int m_initTryCounter = 0;

  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="unit">The unit to which this skill is being attached.</param>
  public PositioningSkillBase(GEUnit unit)
    : base(unit)
  {
    // The component may not exist yet at construction, so InitializeAnimCurves retries itself
    // through CallDelayed.
    InitializeAnimCurves();
  }

  /// <summary>
  /// Will init this skill with the given skill parameters.
  /// </summary>
  /// <param name="parameters">The exported skill parameters from balancing.</param>
  public override void InitWithParams(Dictionary<string, float> parameters, List<string> friendImpacts,
                                      List<string> enemyImpacts, int skillLevel)
  {
    base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);

    // When the key is missing, TryGetValue writes 0, so the 15 default is lost and the unit does
    // not move.
    if (!parameters.TryGetValue("MoveDist", out this.m_maxMoveDist))
    {
      DebugLog.Error(GetType(), "Couldn't find 'MoveDist' in skill balancing parameters!");
    }
    else // Workaround for units with negative Platform Z location
    {
      // Player's enemies move toward negative z, so the distance is negated; e.g. MoveDist 10
      // becomes -10.
      if (m_unit != null && m_unit.Stats.IsPlayersEnemy)
        m_maxMoveDist *= -1;
    }
  }

  private void InitializeAnimCurves()
  {
    m_animCurves = m_unit.GetComponentInChildren<SkillAnimCurves>();
    // The counter is checked as <= 5, so up to six delayed retries follow the first attempt.
    if (m_animCurves == null && m_initTryCounter <= 5)
    {
      //Try again
      m_root.CallDelayed(null, InitializeAnimCurves);
      m_initTryCounter++;
      return;
    }
    m_movementAnimCurve = m_animCurves.m_ChargeAnimCurve;
    // The duration is the time of the last key; e.g. a last key at 0.8 makes the move last 0.8 s.
    m_movementAnimDuration = m_movementAnimCurve.keys[m_movementAnimCurve.length - 1].time;
  }

  /// <summary>
  /// This coroutine will read the animation curve and move the unit gradiently.
  /// </summary>
  /// <returns>Standard unity corratine IEnumerator.</returns>
  protected virtual IEnumerator MoveUnit()
  {
    m_movementState = MovementState.IsMoving;

    // A unit already next to a close enemy or neutral ends as Interrupted without moving, and auto
    // mesh snapping stays untouched.
    if (m_unit == null || DIContainer.Targeting.GetTargets(
      SAC.Shared.Enums.SkillTargetType.EnemyCloseNeutral, m_unit, null, false).Count > 0)
    {
      m_movementState = MovementState.Interrupted;
      yield break;
    }

    yield return null; //Wait for one frame to prevent "Discard Root Motion Changes" warning

    Vector3 chargeStartPosition = this.m_unit.UnitTransform.position;

    // Mesh snapping is off while the position is driven by the curve and is switched back on after
    // the loop.
    m_unit.m_AutoMoveUnitToMesh = false;

    float timer = 0.0f;

    while (timer < m_movementAnimDuration)
    {
      timer += Time.deltaTime;
      // set last position exactly to end of curve
      if (timer > m_movementAnimDuration)
      {
        // Clamping makes the last frame evaluate the curve at exactly 1.
        timer = m_movementAnimDuration;
      }
      // evaluate anim curve to get the movement value 
      // (between 0 - 1; but may also change sign in some corves)
      float normalizedProgress = timer / m_movementAnimDuration;
      // The position is start plus curve value times distance, not an increment, so frame jitter
      // does not add up; e.g. value 0.5 with distance -10 puts the unit 5 back along z.
      float doneValue = m_movementAnimCurve.Evaluate(normalizedProgress);

      // apply movement value
      m_unit.UnitTransform.position = chargeStartPosition + new Vector3(0.0f, 0.0f, doneValue * this.m_maxMoveDist);

      // MaxDistanceReached is set once the curve reaches 1, and a later stop does not downgrade it
      // to Interrupted.
      if (doneValue >= 1.0f && m_movementState == MovementState.IsMoving)
        m_movementState = MovementState.MaxDistanceReached;

      yield return null;

      // The check runs after the frame yield, so the position set this frame is kept when the move
      // stops.
      if (DIContainer.Targeting.GetTargets(
        SAC.Shared.Enums.SkillTargetType.EnemyCloseNeutral, m_unit, null, false).Count > 0)
      {
        if(m_movementState == MovementState.IsMoving)
          m_movementState = MovementState.Interrupted;
        break;
      }
    }
    m_unit.m_AutoMoveUnitToMesh = true;
  }
}
