using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles the behaviour of the visible and shown overlay in the MapScreen
/// </summary>
internal class LootPreviewController : MonoBehaviour
{
    private bool m_isPeeking;

    // Could also be handled with an animation, but a simple factor in the code is an easy solution
    [SerializeField]
    private float m_fadeInFactor = 2.0f; //!< Multiplicator for the fade in, new alpha channel = value / m_fadeInFactor

    [SerializeField]
    private ChapterMapStagesGenerator m_stagesGenerator; //!< Needed for access to the stage icon objects for the loot preview
    [SerializeField]
    private CanvasGroup m_overlayCanvas; //!< Needed for fade in/fade out behaviour

    [SerializeField]
    private GraphicRaycaster OverlayRaycaster; //Raycaster for the elements which are displayed with peek over


    /// <summary>
    /// Disable the touch raycaster of loot overlay on end of (peek)hold
    /// </summary>
    private void Update()
    {
        // Keeps the raycaster off whenever no peek is active, even if something else enabled it.
        if (OverlayRaycaster.enabled)
        {
            if (!m_isPeeking)
            {
                OverlayRaycaster.enabled = false;
            }
        }
    }

    /// <summary>
    /// Disable the overlays when own object gets enabled again
    /// </summary>
    private void OnEnable()
    {
        // Returns early unless a peek was still shown when the object was disabled. In that case
        // it hides the overlay and icons again.
        SetLootOverlayActive(false);
    }

    /// <summary>
    /// Interface for the animated button script to change the visibility of the overlay in dependency of how long someone presses
    /// </summary>
    /// <param name="alpha">new alpha value, will be multiplied with m_fadeInFactor</param>
    public void ChangeOverlayVisibility(float alpha)
    {
        // Fading applies only before a full peek. With a factor of 2, an input of 0.3 gives alpha
        // 0.6, and 0.5 or more gives 1.
        if (!m_isPeeking)
        {
            alpha *= m_fadeInFactor;
            alpha = Mathf.Clamp01(alpha);
            m_overlayCanvas.alpha = alpha;
        }
    }

    /// <summary>
    /// Interface to call to completely enable or disable the overlays
    /// </summary>
    /// <param name="show">true = complete show, false = hide, normal state</param>
    public void SetLootOverlayActive(bool show)
    {
        // Repeated calls with the same value do nothing, so the icons and raycaster are not
        // toggled twice.
        if (show == m_isPeeking)
        {
            // same value than already set => do nothing
            return;
        }
        m_isPeeking = show;
        m_overlayCanvas.alpha = show ? 1 : 0;

        foreach (StageDifficultyIcon icon in m_stagesGenerator.StageMarkers)
        {
            icon.ShowLootPreview(show);
        }

        // The raycaster is enabled only during a full peek, so overlay elements receive touches
        // only then.
        OverlayRaycaster.enabled = show;
    }
}
