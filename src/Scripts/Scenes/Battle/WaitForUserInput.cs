/*
 * Holds the battle between waves: Wait sets the shared waiting flag and, when asked to show
 * continue, either continues at once under auto battle or shows the button; Continue hides the
 * button, clears the flag and increments the current wave.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaitForUserInput : MonoBehaviour
{
    [SerializeField]
    private Button m_continue;

    private Root m_root
    {
        get { return Root.Instance; }
    }

    private void Awake()
    {
        m_root.Registry.AddMonoBehaviour(this);
    }

    private void OnDestroy()
    {
        m_root.Registry.RemoveMonoBehaviour<WaitForUserInput>();
    }

    public void Wait(bool showContinue)
    {
        m_root.Gamestate.IsWaitingForNextWave = true;
        if (showContinue)
            if(m_root.Gamestate.IsAutoBattleActive)
                Continue();
            else
                m_continue.gameObject.SetActive(true);
    }

    public void Continue()
    {
        // Without a pending wait this returns, so each Wait advances the wave at most once.
        if (!m_root.Gamestate.IsWaitingForNextWave)
            return;

        m_continue.gameObject.SetActive(false);
        m_root.Gamestate.IsWaitingForNextWave = false;
        m_root.Gamestate.m_CurrentWave++;
    }
}
