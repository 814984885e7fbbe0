/// <summary>
/// Binds the state machine to one unit and caps the pending-state queue at one entry, which
/// ChangeState enforces.
/// </summary>
public class FSMCharacter : FSM
{
    private GEUnit m_unit;

    #region Constructor

    public FSMCharacter(GEUnit unit)
    {
        m_unit = unit;
        m_maxStatesInQueue = 1;
    }

    #endregion

    #region Properties

    public GEUnit Unit
    {
        get
        {
            return m_unit;
        }
    }
    #endregion
}
