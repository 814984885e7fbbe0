/*
 * Forward-move state: it caches the unit at construction and, on Enter, sets the unit's stats to
 * MoveForward.
 */
using System.Collections;

public class FSMStateMoveForward : FSMStateBase
{
    private GEUnit m_unit;

    public FSMStateMoveForward(FSM master) : base(master, true)
    {
        if (m_master != null)
        {
            m_unit = m_master.Unit;
        }
    }

    public override IEnumerator Enter()
    {
        m_unit.Stats.SetState(UnitState.MoveForward);
        yield break;
    }
}
