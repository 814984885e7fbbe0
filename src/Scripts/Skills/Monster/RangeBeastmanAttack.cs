/*
 * A mob ranged attack that lobs a projectile at the average position of the living player-side
 * units and hits everything within an area radius there. IsSkillReady requires a player unit
 * within range along Z. StartSkillLogic queues CalcStoneHitPosition, which fixes the hit point and
 * places a scaled marker. GetProjectileInformation then launches the projectile toward that point,
 * and HitCallback applies the impact.
 */
using System.Collections.Generic;
using UnityEngine;

public class RangeBeastmanAttack : BaseMobSkill, IAoeSkillWithTargetPoint
{
    private Projectile m_originalProjectile;
    private Vector3 m_hitPosition;
    private bool m_isUsed = false;
    /// <summary>
    /// These are defaults that InitWithParams overwrites; a missing key leaves 0, because
    /// TryGetValue writes the default value on failure.
    /// </summary>
    private float m_range = 13f;
    private float m_aoeRadius = 4f;

    public RangeBeastmanAttack(GEUnit unit) : base(unit) { }

    public override void InitWithParams(Dictionary<string, float> parameters, List<string> friendImpacts, List<string> enemyImpacts, int skillLevel)
    {
        base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);
        if (!parameters.TryGetValue("Range", out m_range))
        {
            DebugLog.Error(this.GetType(), "Range is missing ");
        }
        if (!parameters.TryGetValue("AOERadius", out m_aoeRadius))
        {
            DebugLog.Error(this.GetType(), "AOERadius is missing ");
        }
    }

    /// <summary>
    /// Returns true when the next obstacle in the unit's lane is a unit on the player's side.
    /// </summary>
    private bool IsInFrontOfPlayer()
    {
        bool retVal = false;
        BattleLane lane = null;
        if (m_battlefield.Lanes.TryGetValue(m_unit.Stats.CurrentLane, out lane))
        {
            IGridElement obstacle = lane.GetNextObstacleInLane(m_unit);
            if (obstacle is GEUnit)
            {
                if (!(obstacle as GEUnit).Stats.IsPlayersEnemy)
                {
                    retVal = true;
                }
            }
        }
        return retVal;
    }

    public override bool IsSkillReady()
    {
        bool retVal = false;

        CoreGameplay core = m_root.Registry.GetMonoBehaviour<CoreGameplay>();
        // Only the Z distance counts: a hero at z 10 and this unit at z 20 are 10 apart, inside
        // the default range of 13.
        if (Mathf.Abs(core.Hero.GetZPosition() - m_unit.GetZPosition()) < m_range)
        {
            retVal = true;
        }

        if (core.FriendA.IsInitialized && Mathf.Abs(core.FriendA.GetZPosition() - m_unit.GetZPosition()) < m_range)
        {
            retVal = true;
        }

        if (core.FriendB.IsInitialized && Mathf.Abs(core.FriendB.GetZPosition() - m_unit.GetZPosition()) < m_range)
        {
            retVal = true;
        }

        // Proximity alone is not enough; the base readiness check must also pass.
        retVal = retVal && base.IsSkillReady();

        return retVal;
    }

    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();
        m_logicSteps.Clear();
        m_logicSteps.Enqueue(CalcStoneHitPosition);
        m_isUsed = true;

        // Facing a player unit directly lengthens the cooldown, e.g. a cooldown of 4 becomes 6.
        if (IsInFrontOfPlayer())
        {
            SetCooldownTimer(1.5f * m_coolDown);
        }
        // The ultimate charge starts over at 0 on every use.
        m_unit.Stats.CurrentUltiloadAmount = 0;

        if (m_unit.CurrentTargets != null)
        {
            m_unit.CurrentTargets.Clear();
        }
        m_unit.PlayRangeAttack();
    }

    private void CalcStoneHitPosition()
    {
        m_hitPosition = GetMidPosition();

        //Aoe Indicator
        GameObject vfx = null;
        if (m_root.Registry.GetMonoBehaviour<SACAssetProvider>().TryGetEffect("FX_Generic_AttackMarker", out vfx))
        {
            vfx = GameObject.Instantiate(vfx);
            vfx.transform.parent = m_root.GarbageCollector;
            vfx.transform.localPosition = Vector3.zero;
            vfx.transform.position = m_hitPosition;
            vfx.transform.localScale = new Vector3(m_aoeRadius, m_aoeRadius, m_aoeRadius);
        }
    }

    /// <summary>
    /// Puts only the hero in the target queue and launches a ballistic flight to m_hitPosition. The
    /// impact is applied through HitCallback, which also destroys the projectile.
    /// </summary>
    public override ProjectileInformation GetProjectileInformation(Projectile projectile)
    {
        CoreGameplay coregameplay = m_root.Registry.GetMonoBehaviour<CoreGameplay>();
        m_originalProjectile = projectile;
        Queue<GEUnit> targetQueue = new Queue<GEUnit>();
        targetQueue.Enqueue(coregameplay.Hero);

        m_originalProjectile.m_projectileInfo = new ProjectileInformation(targetQueue, null, HitCallback);
        m_originalProjectile.StartAsBallisticProjectile(m_hitPosition);

        return m_originalProjectile.m_projectileInfo;
    }

    /// <summary>
    /// Averages the hero with each initialized, living friend. A hero at (0,0,0) and FriendA at
    /// (4,0,0), with FriendB dead, give (2,0,0).
    /// </summary>
    private Vector3 GetMidPosition()
    {
        CoreGameplay coregameplay = m_root.Registry.GetMonoBehaviour<CoreGameplay>();

        int numberUnits = 1;

        Vector3 sum = coregameplay.Hero.transform.position;
        if (coregameplay.FriendA.IsInitialized && coregameplay.FriendA.Stats.CurrentHealth > 0)
        {
            sum += coregameplay.FriendA.transform.position;
            numberUnits++;
        }

        if (coregameplay.FriendB.IsInitialized && coregameplay.FriendB.Stats.CurrentHealth > 0)
        {
            sum += coregameplay.FriendB.transform.position;
            numberUnits++;
        }

        return sum / numberUnits;
    }

    private void HitCallback()
    {
        DoImpact();
        m_originalProjectile.Destroy();
    }

    /// <summary>
    /// Both target lists are collected around m_hitPosition within m_aoeRadius.
    /// </summary>
    public List<GEUnit> GetAoeEnemyTargets()
    {
        return DIContainer.Targeting.GetAoeTargets(m_unit, m_hitPosition, m_aoeRadius, false);
    }

    public List<GEUnit> GetAoePlayerTargets()
    {
        return DIContainer.Targeting.GetAoeTargets(m_unit, m_hitPosition, m_aoeRadius, false);
    }
}
