/*
 * Draws a dotted path as text on a UI spline, adding one " -" per step, with one step per 100 /
 * m_stepsPer100Units units of distance. FillDistance adds all dots at once; AnimateDistance waits
 * for the object to be enabled, then a coroutine adds them one by one with sound and delay and
 * finally invokes the stored callback. m_isAnimating and m_distance let OnEnable restart an
 * interrupted run.
 */
using System.Collections;
using FluffyUnderware.Curvy;
using UnityEngine;
using UnityEngine.UI;

internal class StringOfPearlsController : MonoBehaviour
{
    private System.Action m_animationCompleteCallback;

    [SerializeField]
    private float m_stepsPer100Units = 2.6f;
    [SerializeField]
    private CurvyUISpline m_spline;
    [SerializeField]
    private Text m_textSpline;
    [SerializeField]
    private float m_drawTime = 0.5f;
    /// <summary>
    /// Distance still to draw; the coroutine lowers it per step, so a restart continues with the
    /// remainder.
    /// </summary>
    private float m_distance = 0;

    private Coroutine m_animationCoroutine;

    [SerializeField]
    private GameObject m_stringOfPearlsSound;

    public CurvyUISpline Spline
    {
        get
        {
            return m_spline;
        }
    }

    private bool m_isAnimating;

    private AudioManager m_audioPlayer
    {
        get
        {
            return (m_root != null) ? m_root.AudioManager : null;
        }
    }

    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    private void OnEnable()
    {
        // Unity stops coroutines when the object is deactivated, so an interrupted run restarts
        // here from m_distance.
        if (m_animationCoroutine == null && m_isAnimating)
        {
            m_animationCoroutine = StartCoroutine(StringOfPearlsAnimation(m_distance));
        }
    }

    private void OnDisable()
    {
        if (m_animationCoroutine != null)
        {
            m_animationCoroutine = null;
        }
    }

    public void Clear()
    {
        m_textSpline.text = string.Empty;
    }

    // ===================================================
    public void Refresh()
    {
        // Turning the text object off and on again puts it through its disable and enable cycle.
        m_textSpline.gameObject.SetActive(false);
        m_textSpline.gameObject.SetActive(true);
    }

    // ===================================================
    public void FillDistance(float distance)
    {
        if (distance <= 0f)
        {
            return;
        }

        // Example: at 2.6 steps per 100 units a step spans about 38.46 units, so distance 100
        // gives 2.6, rounded to 3 steps; any positive distance draws at least one.
        int steps = Mathf.Max(1, Mathf.RoundToInt(distance / (100f / m_stepsPer100Units)));
        for (int x = 0; x < steps; x++)
        {
            if (m_textSpline != null)
            {
                m_textSpline.text += " -";
            }
        }
    }

    // ===================================================
    public void AnimateDistance(float distance, System.Action animationCompleteCallback = null)
    {
        m_isAnimating = true;
        m_distance = distance;
        m_animationCompleteCallback = animationCompleteCallback;

        // The coroutine can only start on an active object, so it waits for enabling and stops any
        // run still going first.
        m_root.WaitForGameObjectEnabled(
            gameObject,
            () =>
            {
                if (m_animationCoroutine != null)
                {
                    StopCoroutine(m_animationCoroutine);
                }
                m_animationCoroutine = StartCoroutine(StringOfPearlsAnimation(distance));
            }
        );
    }
    
    // ===================================================
    private IEnumerator StringOfPearlsAnimation(float distance)
    {
        if (distance > 0f)
        {
            m_distance = distance;

            yield return new WaitForSeconds(0.75f);

            int steps = Mathf.Max(1, Mathf.RoundToInt(distance / (100.0f / m_stepsPer100Units)));

            for (int i = 0; i < steps; i++)
            {
                if (m_textSpline != null)
                {
                    m_textSpline.text += " -";
                    // The remainder can drop below zero through rounding, as 100 minus 3 steps of
                    // 38.46 gives about -15.4.
                    m_distance -= (100.0f / m_stepsPer100Units);
                }

                // play sound
                if (m_stringOfPearlsSound != null && m_audioPlayer != null)
                {
                    m_audioPlayer.PlayFromAsset(m_stringOfPearlsSound.name);
                }

                yield return new WaitForSeconds(m_drawTime);
            }
        }

        // Also reached when distance is zero or negative, in which case no dots are drawn.
        if (m_animationCompleteCallback != null)
        {
            m_animationCompleteCallback.Invoke();
        }

        m_isAnimating = false;
        m_animationCoroutine = null;
    }
}
