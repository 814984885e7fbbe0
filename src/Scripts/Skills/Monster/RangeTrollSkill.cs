/*
 * Monster ranged throw aimed at the average position of the hero and living friends, damaging
 * everything in an AoE radius there. IsSkillReady requires a player unit within m_range along Z.
 * StartSkillLogic queues CalcStoneHitPosition, which fixes the hit point and spawns a marker.
 * GetProjectileInformation then launches the projectile ballistically at that point, and
 * HitCallback applies the impacts and destroys the projectile.
 */
using SAC.Shared.Enums;
using System.Collections.Generic;
using UnityEngine;

public class RangeTrollSkill : BaseMobSkill, IAoeSkillWithTargetPoint
{
	private Projectile m_originalProjectile;
	private Vector3 m_hitPosition;
	/// <summary>
	/// These defaults are replaced in InitWithParams; when a key is missing, TryGetValue writes 0
	/// into the field.
	/// </summary>
	private float m_range = 13f;
	private float m_aoeRadius = 4f;

	public RangeTrollSkill(GEUnit unit) : base(unit)
	{
	}

	public override void InitWithParams(Dictionary<string, float> parameters, List<string> friendImpacts, List<string> enemyImpacts, int skillLevel)
	{
		base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);

		if(!parameters.TryGetValue("Range", out m_range))
		{
			DebugLog.Error(GetType(), "Range is missing ");
		}
		if(!parameters.TryGetValue("AOERadius", out m_aoeRadius))
		{
			DebugLog.Error(GetType(), "AOERadius is missing ");
		}
	}

	private bool IsInFrontOfPlayer()
	{
		bool result = false;
		BattleLane lane;
		// With no lane found for the unit's current lane, the result is false.
		if (m_battlefield.Lanes.TryGetValue(m_unit.Stats.CurrentLane, out lane))
		{
			var target = lane.GetNextObstacleInLane(m_unit);

			// True only when the next obstacle in the lane is a GEUnit not flagged as the player's
			// enemy.
			if(target is GEUnit && !((GEUnit)target).Stats.IsPlayersEnemy)
			{
				result = true;
			}
		}
		return result;
	}

	public override bool IsSkillReady()
	{
		bool isReady = false;
		var core = m_root.Registry.GetMonoBehaviour<CoreGameplay>();

		// Only Z distance counts, strictly below range, e.g. range 13 with the hero at z 10 and
		// the troll at z 22 gives 12, so the skill is ready.
		if (Mathf.Abs(core.Hero.GetZPosition() - m_unit.GetZPosition()) < m_range)
		{
			isReady = true;
		}
		if (core.FriendA.IsInitialized && Mathf.Abs(core.FriendA.GetZPosition() - m_unit.GetZPosition()) < m_range)
		{
			isReady = true;
		}
		if (core.FriendB.IsInitialized && Mathf.Abs(core.FriendB.GetZPosition() - m_unit.GetZPosition()) < m_range)
		{
			isReady = true;
		}

		// Base readiness is still required on top of the range check.
		return isReady && base.IsSkillReady();
	}
	
	protected override void StartSkillLogic()
	{
		base.StartSkillLogic();

		m_logicSteps.Clear();
		m_logicSteps.Enqueue(CalcStoneHitPosition);
		
		if (IsInFrontOfPlayer())
		{
			// When a player unit blocks the lane directly, the cooldown grows by half, e.g. 4
			// becomes 6.
			SetCooldownTimer(1.5f * m_coolDown);
		}

		// Resets the troll's ultimate charge to zero on each throw.
		m_unit.Stats.CurrentUltiloadAmount = 0f;

		if (m_unit.CurrentTargets != null)
		{
			m_unit.CurrentTargets.Clear();
		}

		m_unit.PlayRangeAttack();
	}

	private void CalcStoneHitPosition()
	{
		// The hit point is fixed when this step runs, not when the projectile lands.
		m_hitPosition = GetMidPosition();

		GameObject attackMarerPrefab = null;
		if(m_root.Registry.GetMonoBehaviour<SACAssetProvider>().TryGetEffect("FX_Generic_AttackMarker", out attackMarerPrefab))
		{
			attackMarerPrefab = MonoBehaviour.Instantiate(attackMarerPrefab);
			attackMarerPrefab.transform.parent = m_root.GarbageCollector;
			attackMarerPrefab.transform.localPosition = Vector3.zero;
			attackMarerPrefab.transform.position = m_hitPosition;
			// The marker is scaled uniformly by the AoE radius.
			attackMarerPrefab.transform.localScale = new Vector3(m_aoeRadius, m_aoeRadius, m_aoeRadius);
		}
	}

	public override ProjectileInformation GetProjectileInformation(Projectile projectile)
    {
		var core = m_root.Registry.GetMonoBehaviour<CoreGameplay>();

		m_originalProjectile = projectile;

		var targets = new Queue<GEUnit>();
		// Only the hero is queued; the damage itself comes from the AoE query around
		// m_hitPosition.
		targets.Enqueue(core.Hero);
		m_originalProjectile.m_projectileInfo = new ProjectileInformation(targets, hitCallback: HitCallback);
		m_originalProjectile.StartAsBallisticProjectile(m_hitPosition);
		return m_originalProjectile.m_projectileInfo;
	}

	private Vector3 GetMidPosition()
	{
		CoreGameplay core = m_root.Registry.GetMonoBehaviour<CoreGameplay>();
		
		// The hero is always counted, with no health check, e.g. hero at (0,0,0), living FriendA
		// at (2,0,4) and dead FriendB give (1,0,2).
		int targets = 1;
		Vector3 v = core.Hero.transform.position;
		if (core.FriendA.IsInitialized && core.FriendA.Stats.CurrentHealth > 0f)
		{
			v += core.FriendA.transform.position;
			targets++;
		}
		if (core.FriendB.IsInitialized && core.FriendB.Stats.CurrentHealth > 0f)
		{
			v += core.FriendB.transform.position;
			targets++;
		}

		return v / targets;
	}

	private void HitCallback()
	{
		DoImpact();

		m_originalProjectile.Destroy();
	}

	/// <summary>
	/// Both AoE methods run the same query around the hit point; which units count depends on
	/// Targeting relative to m_unit.
	/// </summary>
	public List<GEUnit> GetAoeEnemyTargets()
	{
		return DIContainer.Targeting.GetAoeTargets(m_unit, m_hitPosition, m_aoeRadius);
	}

	public List<GEUnit> GetAoePlayerTargets()
	{
		return DIContainer.Targeting.GetAoeTargets(m_unit, m_hitPosition, m_aoeRadius);
	}
}
