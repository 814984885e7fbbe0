/*
 * Base for every queued state: it keeps its master only when that master is an FSMCharacter, and
 * Enter, Update and Exit default to empty coroutines that finish at once.
 */
using System.Collections;

public abstract class FSMStateBase
{
    // Pointer to Master Object
    protected FSMCharacter m_master;
    protected bool m_isEnqueueable = false;

    // Ctor / Dtor
    public FSMStateBase(FSM master, bool isEnqueueable)
    {
        if (master is FSMCharacter)
        {
            m_master = (FSMCharacter)master;
        }

        m_isEnqueueable = isEnqueueable;
    }

    // Methods
    public virtual IEnumerator Enter() { yield break; }
    public virtual IEnumerator Update() { yield break; }
    public virtual IEnumerator Exit() { yield break; }
}
