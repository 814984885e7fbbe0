/*
 * Stage countdown shown as m:ss. Initialize stores a time-up callback, resets the elapsed counter,
 * clamps the maximum time and starts RunStageTimer once Root reports the object enabled. Each
 * frame the coroutine lowers the remaining time and raises the elapsed time, except while the
 * gamestate waits for the next wave or sequence step. Along the way it starts a blink animation
 * below a threshold, refreshes the text and invokes the callback at zero. OnDisable and OnEnable
 * let the countdown continue after the object is reactivated.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class UIElementCombatTimer : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI m_txtTimer;
    /// <summary>
    /// Seconds: the blink starts once the remaining time drops below this value.
    /// </summary>
    [SerializeField]
    private float m_blinkTime = 15;
    /// <summary>
    /// Remaining seconds. It is -1 until Initialize sets it to a value of 0 or more.
    /// </summary>
    private float m_currentStageTimer = -1;
    [SerializeField]
    private Animator m_timerAnimator;
    /// <summary>
    /// Counted seconds, excluding frames spent waiting between waves or steps. GetTimer returns
    /// this value.
    /// </summary>
    private float m_timeNeeded;
    private Action m_timeUpCallback;
    private Root m_root
    {
        get { return Root.Instance; }
    }
    /// <summary>
    /// Cached in Start. RunStageTimer reads it every frame, so it depends on Start having found
    /// Root.
    /// </summary>
    private Gamestate m_gamestate;
    private Coroutine m_timerCoroutine;
    private bool m_isInitialized;

    public float GetTimer()
    {
        return m_timeNeeded;
    }

    void Start()
    {
        if (m_root != null)
        {
            m_gamestate = m_root.Gamestate;
        }
    }

    void OnEnable()
    {
        // Resumes after reactivation only when the timer is initialized, time is left and no
        // coroutine handle is held.
        if (m_isInitialized && m_currentStageTimer > 0 && m_timerCoroutine == null)
        {
            m_root.WaitForGameObjectEnabled(gameObject, () =>
            {
                m_timerCoroutine = StartCoroutine(RunStageTimer());
            });
        }
    }

    void OnDisable()
    {
        if (m_isInitialized)
        {
            // Deactivating the GameObject stops its coroutines, so the handle is cleared to let
            // OnEnable start a fresh one.
            m_timerCoroutine = null;
        }
    }

    public void Initialize(float stageMaxTime, Action timeUpCalback)
    {
        m_timeUpCallback = timeUpCalback;
        m_timeNeeded = 0;
        // A negative or zero maximum becomes 0. In that case no coroutine starts and the callback
        // is never invoked: Initialize(-5, cb) leaves the timer at 0.
        m_currentStageTimer = Mathf.Max(0, stageMaxTime);

        if (m_currentStageTimer > 0)
        {
            m_root.WaitForGameObjectEnabled(gameObject, () =>
            {
                // Calling Initialize again while a run is active does not start a second
                // coroutine. The running one simply continues with the new remaining time.
                if (m_timerCoroutine == null)
                {
                    m_timerCoroutine = StartCoroutine(RunStageTimer());
                }
            });
        }
        m_isInitialized = true;
    }

    private IEnumerator RunStageTimer()
    {
        // Exact zero is reachable because the decrement below clamps at 0.
        while (m_currentStageTimer != 0)
        {
            // Yields first, so the first decrement happens on the frame after the start.
            yield return null;

            // While waiting, neither counter changes and the text is not refreshed.
            if (m_gamestate.IsWaitingForNextWave || m_gamestate.IsWaitingForNextSequenceStep)
            {
                continue;
            }

            // The blink is switched on once and is never switched off in this class.
            if (m_currentStageTimer < m_blinkTime && m_timerAnimator != null && !m_timerAnimator.GetBool("Blink"))
            {
                m_timerAnimator.SetBool("Blink", true);
            }

            m_currentStageTimer -= Time.deltaTime;
            if (m_currentStageTimer < 0)
            {
                m_currentStageTimer = 0;
            }

            // Elapsed time takes the full frame time even when the remaining time was clamped:
            // with 0.01 left and a delta of 0.016, remaining becomes 0 and elapsed grows by 0.016.
            m_timeNeeded += Time.deltaTime;
            RefreshText();
        }

        // The handle is cleared before the callback runs, so the callback can call Initialize and
        // start a new run.
        m_timerCoroutine = null;

        if (m_timeUpCallback != null)
        {
            m_timeUpCallback.Invoke();
        }
    }

    void RefreshText()
    {
        // For example, 75.6 seconds gives min 1 and sec 15, shown as "1:15". Seconds are
        // truncated, so 0.9 shows "0:00".
        int min = Mathf.FloorToInt(m_currentStageTimer / 60);
        int sec = (int)(m_currentStageTimer % 60);

        m_txtTimer.text = min + ":" + sec.ToString("00");
    }
}
