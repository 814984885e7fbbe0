using System;
using System.Collections;
using System.Collections.Generic;
using SAC.Shared.Enums;
using UnityEngine;

public class AIBase : MonoBehaviour
{
	public BaseSkill m_LastSkill;
	public BaseSkill m_additionalSkill;

	protected GEUnit m_unit;
	protected FSMCharacter m_fsm;
	protected Dictionary<SkillSlot, BaseSkill> m_skills = new Dictionary<SkillSlot, BaseSkill>();
	protected BaseSkill m_meleeBaseAttack;

	private Coroutine m_aiCoroutine;
	private bool m_baseAttackIsRanged;

	protected Root m_root
	{
		get { return Root.Instance; }
	}

	protected virtual void Awake()
	{
		m_unit = GetComponent<GEUnit>();
		m_fsm = new FSMCharacter(m_unit);
	}

	protected virtual void Start()
	{
	}

	public virtual void InitializeSkills()
	{
		m_skills.Clear();
		m_baseAttackIsRanged = m_unit.Stats.PreferRangedCombat || m_unit.Stats.HasNoMeleeAttack;
		AddSkill(SkillSlot.MeleeBaseAttack, m_baseAttackIsRanged ? m_unit.Stats.RangeAttackSkill : m_unit.Stats.MeleeAttackSkill);
		m_meleeBaseAttack = m_baseAttackIsRanged ? null : GetBaseAttack();
		foreach (KeyValuePair<SkillSlot, string> characterSkill in m_unit.Stats.CharacterSkills)
		{
			AddSkill(characterSkill.Key, characterSkill.Value);
		}
		if (!m_unit.Stats.IsPlayersEnemy || m_unit.Stats.Party == UnitParty.PvPEnemy)
		{
			AddSkill(SkillSlot.WeaponSkill, m_unit.Stats.WeaponSkill);
		}

		BaseSkill ultimate;
		if (m_skills.TryGetValue(SkillSlot.Ultimate, out ultimate))
		{
			ultimate.IsUltimate = true;
		}
	}

	public void ActivateAIElements()
	{
		m_unit.Stats.OnUnitKilled -= OnUnitKilled;
		m_unit.Stats.OnUnitKilled += OnUnitKilled;
		if (m_aiCoroutine == null)
		{
			m_aiCoroutine = StartCoroutine(AICoroutine());
		}
	}

	public void UpdateSkillCooldownState()
	{
		foreach (BaseSkill skill in AllSkills())
		{
			skill.UpdateSkillCooldownState();
		}
	}

	public void ResetAllSkillCooldown()
	{
		foreach (BaseSkill skill in AllSkills())
		{
			skill.ResetSkillCooldown();
		}
	}

	public float GetSkillCooldownState(SkillSlot skillSlot)
	{
		BaseSkill skill;
		return m_skills.TryGetValue(skillSlot, out skill) ? skill.GetSkillCooldownState() : 0f;
	}

	public int GetSkillCooldownTimer(SkillSlot skillSlot)
	{
		BaseSkill skill;
		return m_skills.TryGetValue(skillSlot, out skill) && skill is BaseSkillWithCooldown ? (skill as BaseSkillWithCooldown).GetSkillCooldownTimer() : 0;
	}

	public bool IsPreconditionFullfilled(SkillSlot skillSlot)
	{
		BaseSkill skill;
		return m_skills.TryGetValue(skillSlot, out skill) && skill.IsPreconditionFullfilled();
	}

	public bool TryEnqueueSkill(SkillSlot skillSlot, Action finishCallback)
	{
		BaseSkill skill;
		return m_skills.TryGetValue(skillSlot, out skill) && EnqueueSkill(skill, finishCallback);
	}

	public bool EnqueueSkill(BaseSkill skill, Action finishCallback)
	{
		if (skill == null || m_unit.Stats.CurrentHealth <= 0 || skill.IsSkillActive || !skill.IsPreconditionFullfilled()
			|| m_unit.Stats.ActiveDebuffs.ContainsKey(BuffEffect.Stunned) || m_unit.Stats.ActiveDebuffs.ContainsKey(BuffEffect.Silenced))
		{
			return false;
		}
		if (!m_fsm.ChangeState(new FSMStateUseSkill(m_fsm, skill), m_unit))
		{
			return false;
		}
		if (finishCallback != null)
		{
			skill.OnFinish += finishCallback;
		}
		foreach (BaseSkill baseAttack in new BaseSkill[] { m_meleeBaseAttack, GetBaseAttack() })
		{
			if (baseAttack != null && baseAttack != skill)
			{
				baseAttack.Cleanup(true);
			}
		}
		return true;
	}

	public void RegisterQueuedButtonCallback(Action dequeueCallback)
	{
		m_fsm.OnDequeue += dequeueCallback;
	}

	public bool SkillsSetNextStep()
	{
		if (m_additionalSkill != null && m_additionalSkill.IsSkillActive)
		{
			return m_additionalSkill.NextStep();
		}
		return m_LastSkill != null && m_LastSkill.NextStep();
	}

	public void CancelAllSkills(bool cancelBuffs, bool goToIdle = true)
	{
		foreach (BaseSkill skill in AllSkills())
		{
			if (cancelBuffs && skill is ISkillCanCancelBuff && skill.IsSkillActive)
			{
				(skill as ISkillCanCancelBuff).CancelSkillBuff();
			}
			skill.Cleanup(true);
		}
		if (m_additionalSkill != null)
		{
			m_additionalSkill.Cleanup(true);
		}
		if (m_LastSkill != null)
		{
			m_LastSkill.Cleanup(true);
		}
		m_unit.StopAnimations(goToIdle);
		if (goToIdle)
		{
			ChangeToIdleState();
		}
	}

	public void ChangeToIdleState()
	{
		m_fsm.ChangeState(new FSMStateIdle(m_fsm), m_unit);
	}

	public bool IsMeleeCombatPossible()
	{
		return m_unit.Stats.CurrentHealth > 0 && DIContainer.Targeting.GetTargets(SkillTargetType.NearestEnemyMelee, m_unit, null, false).Count > 0;
	}

	protected virtual bool TryUseSkill()
	{
		if (m_unit.Stats.Party != UnitParty.Hero || !m_root.Gamestate.IsAutoBattleActive)
		{
			return false;
		}
		foreach (KeyValuePair<SkillSlot, BaseSkill> skill in m_skills)
		{
			if (skill.Key == SkillSlot.MeleeBaseAttack || (skill.Value.IsUltimate && !m_unit.UltimateReady()))
			{
				continue;
			}
			if (skill.Value.GetSkillCooldownState() <= 0f && skill.Value.IsSkillConditionFulfilled() && skill.Value.HasTarget() && EnqueueSkill(skill.Value, null))
			{
				return true;
			}
		}
		return false;
	}

	protected BaseSkill CreateSkill(string skillName)
	{
		return string.IsNullOrEmpty(skillName) ? null : DIContainer.SkillService.CreateNewSkill(skillName, m_unit);
	}

	private BaseSkill GetBaseAttack()
	{
		BaseSkill baseAttack;
		m_skills.TryGetValue(SkillSlot.MeleeBaseAttack, out baseAttack);
		return baseAttack;
	}

	private void AddSkill(SkillSlot skillSlot, string skillName)
	{
		BaseSkill skill = CreateSkill(skillName);
		if (skill != null)
		{
			m_skills[skillSlot] = skill;
		}
	}

	private IEnumerable<BaseSkill> AllSkills()
	{
		foreach (BaseSkill skill in m_skills.Values)
		{
			yield return skill;
		}
		if (m_meleeBaseAttack != null && !m_skills.ContainsValue(m_meleeBaseAttack))
		{
			yield return m_meleeBaseAttack;
		}
	}

	private IEnumerator AICoroutine()
	{
		while (m_unit.Stats.CurrentHealth > 0)
		{
			if (m_root.Gamestate.IsWaitingForNextWave || m_root.Gamestate.IsWaitingForNextSequenceStep)
			{
				yield return null;
				continue;
			}
			if (!IsBusy())
			{
				DecideNextState();
			}
			IEnumerator update = m_fsm.Update();
			while (update.MoveNext())
			{
				yield return update.Current;
			}
			yield return null;
		}
		m_aiCoroutine = null;
	}

	private bool IsBusy()
	{
		if (m_unit.Stats.ActiveDebuffs.ContainsKey(BuffEffect.Stunned) || m_unit.Stats.ActiveDebuffs.ContainsKey(BuffEffect.Frozen))
		{
			return true;
		}
		foreach (BaseSkill skill in AllSkills())
		{
			if (skill.IsSkillActive)
			{
				return true;
			}
		}
		return m_additionalSkill != null && m_additionalSkill.IsSkillActive;
	}

	private void DecideNextState()
	{
		if (TryUseSkill())
		{
			return;
		}

		BaseSkill baseAttack = GetBaseAttack();
		if (baseAttack != null && baseAttack.GetEnemyTargets(false).Count > 0)
		{
			m_fsm.ChangeState(new FSMStateBaseAttack(m_fsm, m_baseAttackIsRanged ? UnitState.RangeAttack : UnitState.MeleeAttack), m_unit);
			baseAttack.ExecuteSkill();
			return;
		}

		if (m_unit.Stats.ActiveDebuffs.ContainsKey(BuffEffect.Root) || IsBlocked())
		{
			if (m_unit.Stats.State != UnitState.Idle)
			{
				ChangeToIdleState();
			}
		}
		else if (m_unit.Stats.State != UnitState.MoveForward)
		{
			m_fsm.ChangeState(new FSMStateMoveForward(m_fsm), m_unit);
		}
	}

	private bool IsBlocked()
	{
		Battlefield battlefield = m_root.Registry.GetMonoBehaviour<Battlefield>();
		BattlefieldScan scan;
		if (battlefield == null || !battlefield.ScanBattlefieldForMove(m_unit).TryGetValue(m_unit.Stats.CurrentLane, out scan) || scan.m_NextObstacle == null)
		{
			return false;
		}
		return scan.m_Distance <= (m_unit.GetSize() + scan.m_NextObstacle.GetSize()) * 0.5f * m_root.Balancing.m_LaneSize;
	}

	private void OnUnitKilled()
	{
		m_unit.PlayDie();
		if (m_unit.Stats.IsPlayersEnemy)
		{
			Battlefield battlefield = m_root.Registry.GetMonoBehaviour<Battlefield>();
			if (battlefield != null)
			{
				battlefield.RemoveUnitFromLane(m_unit);
			}
			m_root.CallDelayed(m_unit.Stats.RemoveDelayAfterDying, RemoveDeadUnit);
		}
	}

	private void RemoveDeadUnit()
	{
		if (m_unit == null)
		{
			return;
		}
		if (m_unit.UnitModelLinker != null && m_unit.UnitModelLinker.MaterialChanger != null)
		{
			m_unit.UnitModelLinker.MaterialChanger.StartDisolve();
		}
		else
		{
			m_unit.RemoveUnit();
		}
	}
}
