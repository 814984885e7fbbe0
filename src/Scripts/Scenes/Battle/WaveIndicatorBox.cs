/*
 * A single wave box. SetState swaps the body sprite between the normal and current versions and
 * fires the "Done" trigger on the status animator for the done states. The None state deactivates
 * the box.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaveIndicatorBox : MonoBehaviour
{
    [SerializeField]
    private Image m_body;
    [SerializeField]
    private Sprite m_normalBody;
    [SerializeField]
    private Sprite m_currentBody;
    [SerializeField]
    private Animator m_statusAnimator;

    public void SetState(WaveIndicatorBoxState boxState)
    {
        switch (boxState)
        {
            // Nothing in this class reactivates the object, so a box set to None stays hidden
            // through later state changes.
            case WaveIndicatorBoxState.None: gameObject.SetActive(false); break;
            case WaveIndicatorBoxState.ToDo: m_body.sprite = m_normalBody; break;
            // The trigger is set again on every call with a done state, including repeated
            // refreshes of the same wave.
            case WaveIndicatorBoxState.Done: m_body.sprite = m_normalBody; m_statusAnimator.SetTrigger("Done"); break;
            case WaveIndicatorBoxState.Current: m_body.sprite = m_currentBody; break;
            case WaveIndicatorBoxState.CurrentDone: m_body.sprite = m_currentBody; m_statusAnimator.SetTrigger("Done"); break;
            default: break;
        }
    }


}
