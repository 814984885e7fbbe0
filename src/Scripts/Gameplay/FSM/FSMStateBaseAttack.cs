/*
 * Attack state: on Enter it takes the unit from its master and sets the unit's stats to the attack
 * state given at construction.
 */
using System.Collections;

public class FSMStateBaseAttack : FSMStateBase
{
    private GEUnit m_unit;
    private UnitState m_baseAttackType;

    public FSMStateBaseAttack(FSM master, UnitState baseAttackType) : base(master, false)
    {
        m_baseAttackType = baseAttackType;
    }

    // ================================================
    public override IEnumerator Enter()
    {
        if (m_master != null)
        {
            m_unit = m_master.Unit;
        }


        m_unit.Stats.SetState(m_baseAttackType);
        yield break;
    }
}
