/*
 * Runs one skill as a state: Enter sets the running flag, subscribes to the skill's finish event
 * and executes the skill, then Update waits frame by frame until that event clears the flag and
 * returns the unit to Idle. FSM.Update reads IsSkillRunning to hold back a queued skill, and calls
 * CleanupSkill when switching to idle.
 */
using System.Collections;

public class FSMStateUseSkill : FSMStateBase
{
    private GEUnit m_unit;
    private BaseSkill m_skill;
    private bool m_skillRunning = false;

    public bool IsSkillRunning
    {
        get
        {
            return m_skillRunning;
        }
    }

    public FSMStateUseSkill(FSM master, BaseSkill skill) : base(master, false)
    {
        m_skill = skill;
    }

    // ================================================
    public override IEnumerator Enter()
    {
        if (m_master != null)
        {
            m_unit = m_master.Unit;
        }

        if (m_skill.IsUltimate)
        {
            m_unit.Stats.CurrentUltiloadAmount = 0;
        }

        // Removing the handler first keeps it from being attached twice if Enter runs again on
        // this instance.
        m_skill.OnFinish -= OnSkillFinished;
        m_skill.OnFinish += OnSkillFinished;
        m_skillRunning = true;

        m_unit.Stats.SetState(UnitState.UseSkill);
        m_skill.ExecuteSkill();
        yield break;
    }

    public override IEnumerator Update()
    {
        if (!m_skillRunning)
        {
            m_unit.Stats.SetState(UnitState.Idle);
            yield break;
        }
        while (m_skillRunning)
        {
            yield return null;
        }
        m_unit.Stats.SetState(UnitState.Idle);
    }

    private void OnSkillFinished()
    {
        m_skill.OnFinish -= OnSkillFinished;
        m_skillRunning = false;
    }

    public void CleanupSkill()
    {
        m_skill.Cleanup(false);
    }

}
