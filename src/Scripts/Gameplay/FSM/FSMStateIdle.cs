/*
 * Idle state: on Enter it fetches the unit from its master and sets the unit's stats to Idle in
 * one step.
 */
using System.Collections;

public class FSMStateIdle : FSMStateBase
{
    private GEUnit m_unit;

    public FSMStateIdle(FSM master) : base(master, false) { }

    // ================================================
    public override IEnumerator Enter()
    {
        if (m_master != null)
        {
            m_unit = m_master.Unit;
        }

        m_unit.Stats.SetState(UnitState.Idle);
        yield break;
    }
}
