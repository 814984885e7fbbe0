using System.Collections.Generic;
using System.Collections;
using System;

/// <summary>
/// Pending states are queued through ChangeState and consumed by the Update coroutine, at most one
/// per run.
/// </summary>
public abstract class FSM
{
    /// <summary>
    /// Zero or less means the queue is unbounded, since ChangeState only applies the cap when it is
    /// positive.
    /// </summary>
    protected int m_maxStatesInQueue = 0;
    protected Queue<FSMStateBase> m_stateQueue = new Queue<FSMStateBase>();
    public Action OnDequeue;

    protected FSM() { }

    /// <summary>
    /// Getter for the active state.
    /// </summary>
    public FSMStateBase CurrActiveFSMState
    {
        get;
        private set;
    }

    public FSMStateBase PrevFSMState
    {
        get;
        private set;
    }

    public FSMStateBase NextFSMState
    {
        get;
        private set;
    }

    public bool FsmUpdateRunning
    {
        get;
        private set;
    }

    /// <summary>
    /// Updates the FSM
    /// </summary>
    /// <returns>Coroutine</returns>
    public virtual IEnumerator Update()
    {
        // Set for the whole coroutine run, and every exit path resets it.
        FsmUpdateRunning = true;
        if (m_stateQueue.Count > 0)
        {
            bool skillOnSkill = (m_stateQueue.Peek() is FSMStateUseSkill && CurrActiveFSMState != null
                                 && CurrActiveFSMState is FSMStateUseSkill);
            // A queued skill waits while the current skill still runs. The queue is left
            // untouched, so the skill is retried on the next Update.
            if (skillOnSkill && (CurrActiveFSMState as FSMStateUseSkill).IsSkillRunning)
            {
                FsmUpdateRunning = false;
                yield break;
            }
            // get the new state
            FSMStateBase newFSMState = Dequeue();
            // if the last step was skillstate and we just go to idle we have to clean the skill
            if (CurrActiveFSMState is FSMStateUseSkill && newFSMState is FSMStateIdle)
            {
                (CurrActiveFSMState as FSMStateUseSkill).CleanupSkill();
            }

            // check again if some states are already running
            if (CurrActiveFSMState != null)
            {
                // if this is a new state - avoid reequeueing into same state
                if (!object.ReferenceEquals(CurrActiveFSMState.GetType(), newFSMState.GetType()) || skillOnSkill)
                {
                    // exit the old and enter the new state
                    NextFSMState = newFSMState;

                    // Exit runs before the swap, so the old state is still current during its exit
                    // and NextFSMState already names the successor.
                    IEnumerator exit = CurrActiveFSMState.Exit();
                    while (exit.MoveNext())
                    {
                        yield return exit.Current;
                    }

                    PrevFSMState = CurrActiveFSMState;
                    CurrActiveFSMState = NextFSMState;

                    IEnumerator enter = CurrActiveFSMState.Enter();
                    while (enter.MoveNext())
                    {
                        yield return enter.Current;
                    }

                    // take care that we are not using SM_Update and SetState at the same time
                    FsmUpdateRunning = false;
                    yield break;
                }
            }

            // if not then enter new one
            if (CurrActiveFSMState == null)
            {
                CurrActiveFSMState = newFSMState;

                IEnumerator enter = CurrActiveFSMState.Enter();
                while (enter.MoveNext())
                {
                    yield return enter.Current;
                }

                // take care that we are not using SM_Update and SetState at the same time
                FsmUpdateRunning = false;
                yield break;
            }
        }

        // update existing state
        if (CurrActiveFSMState != null)
        {
            // Also reached when the dequeued state has the same type as the current one. That
            // queued instance is dropped and the current state keeps updating.
            IEnumerator update = CurrActiveFSMState.Update();
            while (update.MoveNext())
            {
                yield return update.Current;
            }
        }

        FsmUpdateRunning = false;
    }

    public virtual bool ChangeState(FSMStateBase newState, GEUnit invoker)
    {
        // When the queue is full, an Idle at its head gives way to the new state. Any other head
        // rejects it and returns false. With a cap of 1 and a queued Idle, the Idle is replaced.
        if (m_maxStatesInQueue > 0 && m_stateQueue.Count >= m_maxStatesInQueue)
        {
            if (m_stateQueue.Peek() is FSMStateIdle)
            {
                m_stateQueue.Dequeue();
            }
            else
            {
                return false;
            }
        }

        Enqueue(newState);
        return true;
    }

    public virtual void ExitCurrentState()
    {
        if (CurrActiveFSMState != null)
        {
            CurrActiveFSMState.Exit();
        }

        CurrActiveFSMState = null;
    }

    /// <summary>
    /// Enqueues a new FSMState
    /// </summary>
    /// <param name="state">State</param>
    private void Enqueue(FSMStateBase state)
    {
        m_stateQueue.Enqueue(state);
    }

    /// <summary>
    /// Dequeues higher priority states first and returns it
    /// </summary>
    /// <returns>FSMState</returns>
    private FSMStateBase Dequeue()
    {
        // OnDequeue fires for one dequeue only and is cleared afterwards, so handlers must
        // subscribe again each time.
        if (OnDequeue != null)
        {
            OnDequeue();
        }
        OnDequeue = null;
        return m_stateQueue.Dequeue();
    }
}
