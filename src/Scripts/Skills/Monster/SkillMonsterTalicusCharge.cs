/*
 * Mob charge skill that drives its unit along the Z axis toward the first enemy target, or the
 * full charge distance when there is no target. StartSkillLogic queues StepChargeForward, which
 * picks a stop point, decides whether the target can be reached and starts the MoveUnitForward
 * coroutine. When the target can be reached, HitEffect is queued to apply the impacts; otherwise
 * the slide ends with a short ease-out. The charge distance comes from balancing and also gates
 * IsSkillReady, and the motion curves come from a component that the constructor reads from the
 * unit's children.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SAC.Shared.Enums;

public class SkillMonsterTalicusCharge : BaseMobSkill
{
 
	/// <summary>
	/// Read once in the constructor; MoveUnitForward aborts when it is missing.
	/// </summary>
	private SkillHeroWarriorChargeSkillAnimCurves m_animCurves;

	/// <summary>
	/// Set by StepChargeForward when the stop point wasn't clamped by reach; it decides whether
	/// HitEffect runs and whether the ease-out is skipped.
	/// </summary>
	private bool m_hitEnemies; 
	private float m_maxJumpDist = 15.0f;


	#region Constructors

	public SkillMonsterTalicusCharge (GEUnit unit) : base(unit)
	{	
		this.ReadAnimCurves();
	}	


	/// <summary>
	/// Looked up from the registry on every access.
	/// </summary>
	private CoreGameplay m_coreGameplay { get { return m_root.Registry.GetMonoBehaviour <CoreGameplay>(); } }

	#endregion



	#region InitData

	public override void InitWithParams(Dictionary<string, float> parameters, List<string> friendImpacts, List<string> enemyImpacts, int skillLevel)
	{
		base.InitWithParams (parameters, friendImpacts, enemyImpacts, skillLevel);

		// When ChargeDist is missing, TryGetValue writes 0 into m_maxJumpDist, replacing the 15
		// default.
		if (!parameters.TryGetValue ("ChargeDist", out m_maxJumpDist)) 
		{
			DebugLog.Error(this.GetType(), "SkillMonsterTalicusCharge 'ChargeDist' is missing in balancing!");
		}
	}

	private void ReadAnimCurves()
	{
		m_animCurves = m_unit.GetComponentInChildren<SkillHeroWarriorChargeSkillAnimCurves>();
		if (m_animCurves == null)
		{
			Debug.LogError("SkillMonsterTalicusCharge not SkillHeroWarriorChargeSkillAnimCurves on " + m_unit.name);
		}
	}

	#endregion

	#region Skill

	public override float GetSkillCooldownState()
	{
		// Units that prefer ranged combat always report 1 instead of the base cooldown state.
		if (m_unit.Stats.PreferRangedCombat) 
		{
			return 1.0f;
		}

		return base.GetSkillCooldownState();
	}

	#endregion
		
	#region SkillLogic Steps

	protected override void StartSkillLogic()
	{
		base.StartSkillLogic();

		// Reset on every cast so a hit from a previous charge can't carry over.
		m_hitEnemies = false;
				
		m_logicSteps.Clear();
		m_logicSteps.Enqueue(StepChargeForward);

		m_unit.LookForward();
		m_unit.SetAnimatorTrigger("Charge");
			
	}

	private void StepChargeForward()
	{
		List<GEUnit> curTargets = GetEnemyTargets(false);
		m_unit.CurrentTargets = curTargets;
			
		float jumpToZ;

		// Without a usable first target the unit charges the full m_maxJumpDist: monsters and PvP
		// enemies toward lower Z, everyone else toward higher Z.
		if (curTargets == null || curTargets.Count == 0 || curTargets[0] == null) 
		{
			// jump as far as possible
			if (m_unit.Stats.Party == UnitParty.Monster || m_unit.Stats.Party == UnitParty.PvPEnemy) 
			{
				jumpToZ = m_unit.GetZPosition() - m_maxJumpDist;
			} else
			{
				jumpToZ = m_unit.GetZPosition() + m_maxJumpDist;
			}

		} else 
		{
			GEUnit target = curTargets [0];

			if (m_unit.Stats.Party == UnitParty.Monster || m_unit.Stats.Party == UnitParty.PvPEnemy) 
			{
				// Example: unit at z 20, reach 15, target at z 10 and melee distance 2 give 10 + 2
				// + 1.5 = 13.5 and max(13.5, 5) = 13.5; since 12 > 5 it is a hit. A target at z 0
				// gives 3.5, which is clamped to 5, and 3.5 > 5 fails, so there is no hit.
				jumpToZ = Mathf.Max(target.GetZPosition() + m_root.Balancing.MeleeMovmentDistance(target, m_unit) + 1.5f, m_unit.GetZPosition() - m_maxJumpDist);
				m_hitEnemies = (jumpToZ - 1.5f > m_unit.GetZPosition() - m_maxJumpDist);

			} else 
			{
				// Mirror of the case above for units charging toward higher Z, clamped with Min.
				jumpToZ = Mathf.Min(target.GetZPosition() - m_root.Balancing.MeleeMovmentDistance(target, m_unit) - 1.5f, m_unit.GetZPosition() + m_maxJumpDist);

				m_hitEnemies = (jumpToZ + 1.5f < m_unit.GetZPosition() + m_maxJumpDist);
			}

			// HitEffect is queued behind this step, and Charge_Hit stays set until HitEffect
			// clears it.
			if (m_hitEnemies) 
			{
				// at the end the enemy position will be not reached, therefore it is empty(!) impacted
				m_logicSteps.Enqueue (HitEffect);
				m_unit.SetAnimatorBool ("Charge_Hit", true);
			}
		}
			
		// Runs on the battlefield's MonoBehaviour; slide is always true from here.
		m_battlefield.StartCoroutine(MoveUnitForward(m_unit, jumpToZ, 0.0f, 3.0f, true));
	}

	private IEnumerator MoveUnitForward(GEUnit unit, float jumpToZ, float delta, float speed, bool slide)
	{
		if (m_animCurves == null)
		{
			Debug.LogError("SkillMonsterTalicusCharge not SkillHeroWarriorChargeSkillAnimCurves on " + m_unit.name);
			yield break;
		}

		// Waits one frame before capturing the start position.
		yield return null;
		
		float chargeAnimDuration = 0.4f;
		
		Vector3 chargeStartPosition = unit.UnitTransform.position;

		SetChargeLoopBool(true);
		
		float timer = 0;
		while (timer < chargeAnimDuration) {
			// compute the current position
			timer += Time.deltaTime;
			// Clamping makes the last loop frame evaluate the curve at exactly 1.
			if (timer > chargeAnimDuration) {
				timer = chargeAnimDuration;
			}

			float doneFactor = timer / chargeAnimDuration;

			float doneValue = m_animCurves.m_ChargeCurve.Evaluate(doneFactor);

			if(slide)
			{
				if(unit.Stats.Party == UnitParty.Monster || unit.Stats.Party == UnitParty.PvPEnemy)
				{
					// The offset is the curve value times m_maxJumpDist from the start; for
					// example, value 0.5 with reach 15 moves the unit 7.5 toward lower Z.
					unit.UnitTransform.position = chargeStartPosition - new Vector3(0.0f, 0.0f, doneValue  * m_maxJumpDist);
				}
				else
				{
					unit.UnitTransform.position = chargeStartPosition + new Vector3(0.0f, 0.0f, doneValue  * m_maxJumpDist);
				}
			}

			yield return null;

			if (unit.Stats.Party == UnitParty.Friend) {
				jumpToZ = Mathf.Max(jumpToZ, m_coreGameplay.Hero.GetZPosition());
			}

			// The slide stops early once any enemy is in range of the charging unit.
			if(DIContainer.Targeting.GetTargets(SkillTargetType.EnemyUnitsInRange, m_unit).Count > 0)
			{
				break;
			}
		}

		SetChargeLoopBool(false);
		m_unit.HasPositioningSkillBeenTriggered = true;

		if(slide == true && m_hitEnemies == false)
		{	
			// Mesh auto positioning is off while the ease-out sets the transform directly, and it
			// is switched back on afterward.
			m_unit.m_AutoMoveUnitToMesh = false;
			
			float endAnimDistance = 2.0f;
			float endAnimDuration = 0.2f;
			Vector3 endAnimStartPosition = m_unit.UnitTransform.position;
			Vector3 endAnimEndPosition = Vector3.zero;
			AnimationCurve endAnimCurve = m_animCurves.m_EaseOutCurve;
			
			if (unit.Stats.Party == UnitParty.Monster || unit.Stats.Party == UnitParty.PvPEnemy) 
			{
				// The ease-out moves 2 more units over 0.2 s along the same direction as the
				// charge.
				endAnimEndPosition = m_unit.UnitTransform.position - new Vector3(0.0f, 0.0f, endAnimDistance);
			}
			else
			{
				endAnimEndPosition = m_unit.UnitTransform.position + new Vector3(0.0f, 0.0f, endAnimDistance);;
			}
			
			timer = 0.0f;
			while (timer < endAnimDuration) 
			{
				timer += Time.deltaTime;
				
				if(timer > endAnimDuration)
				{
					timer = endAnimDuration;
				}
				
				float factor =  timer/endAnimDuration;
				
				float animCurveValue = endAnimCurve.Evaluate(factor);
				
				m_unit.UnitTransform.position = Vector3.Lerp(endAnimStartPosition, endAnimEndPosition, animCurveValue);
				
				yield return null;
			}


			m_unit.m_AutoMoveUnitToMesh = true;

		}
	}


	private void SetChargeLoopBool(bool active)
	{
		// Only units in the Hero party drive the Charge_Loop animator bool.
		if (m_unit.Stats.Party == UnitParty.Hero ) 
		{
			m_unit.SetAnimatorBool ("Charge_Loop", active);
		}
	}


	private void HitEffect()
	{
		// Applies the impacts, adds ultimate load offset by -10 to +9 and ends the Charge_Hit
		// state.
		DoImpact();
		if (m_unit != null) {
			m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + Random.Range (-10, 10);
			m_unit.SetAnimatorBool ("Charge_Hit", false);
		}
	}

	#endregion




	public override bool IsSkillReady()
	{

		bool m_closeEnough = false;

		CoreGameplay coreGameplay = m_root.Registry.GetMonoBehaviour<CoreGameplay>();

		// Close enough means the hero, or an initialized FriendA or FriendB, is strictly within
		// m_maxJumpDist on Z; the base checks must also pass and the unit must not be rooted.
		if (Mathf.Abs(coreGameplay.Hero.GetZPosition() - m_unit.GetZPosition()) < m_maxJumpDist) 
		{
			m_closeEnough = true;
		}

		if (coreGameplay.FriendA.IsInitialized && Mathf.Abs(coreGameplay.FriendA.GetZPosition() - m_unit.GetZPosition()) < m_maxJumpDist) 
		{
			m_closeEnough = true;
		}

		if (coreGameplay.FriendB.IsInitialized && Mathf.Abs(coreGameplay.FriendB.GetZPosition() - m_unit.GetZPosition()) < m_maxJumpDist) 
		{
			m_closeEnough = true;
		}

		bool ready = m_closeEnough && base.IsSkillReady() && !m_unit.Stats.ActiveDebuffs.ContainsKey(BuffEffect.Root);

		return ready;
	}
}
