/*
 * Drives the camp shortcut buttons: it shows or hides them through the Animator's "Show" bool,
 * locks buttons of features that are not yet unlocked and labels them with their unlock level, and
 * controls a marker per feature plus one overall attention marker. Start caches the root and the
 * ShortcutsUIElement from its registry. UpdateAttentionMarkerStatus stores a flag on each feature
 * and sets the overall marker at once. The per-feature markers change only later, when
 * ShowShortcuts(true) calls VerifyAttentionMarkerVisibility.
 */
using System.Collections.Generic;
using SAC.Shared.Enums;
using UnityEngine;
using UnityEngine.UI;


public class CampShortcuts : MonoBehaviour
{
    [SerializeField]
    private Animator m_animator = null;

    [SerializeField]
    private AnimatedToggle m_animatedToggle = null;

    [SerializeField]
    private GameObject m_attentionMarker = null;

    [Header("Feature Data")]
    [SerializeField]
    private List<ShortcutFeature> m_shortcutFeatures = null;

    private Root m_root;

    /// <summary>
    /// Level at the last full unlock pass. It starts at 0, so the first pass runs unless the
    /// character is level 0.
    /// </summary>
    private int lastCheckedLevel;

    [System.Serializable]
    class ShortcutFeature
    {
        public FeatureType FeatureType;
        public AnimatedButton AnimatedButton;
        public TMPro.TextMeshProUGUI UnlockLevel;
        public GameObject AttentionMarker;
        /// <summary>
        /// Written by UpdateAttentionMarkerStatus and read by VerifyAttentionMarkerVisibility. It
        /// is worked out at runtime rather than set in the inspector.
        /// </summary>
        [HideInInspector]
        public bool DisplayAttentionMarker;
    }

    private ShortcutsUIElement m_shortcutsUiElement;

    void Start()
    {
        m_root = Root.Instance;

        if (m_root != null)
        {
            m_shortcutsUiElement = m_root.Registry.GetMonoBehaviour<ShortcutsUIElement>();
        }
    }

    public void ShowShortcuts(bool setVisible)
    {
       if (m_animator != null)
        {
            m_animator.SetBool("Show", setVisible);
        }

        // Hiding does no refresh, so lock states and markers keep their last values until the next
        // show.
        if (setVisible)
        {
            CheckUnlockStatus();

            VerifyAttentionMarkerVisibility();
        }
    }

    private void VerifyAttentionMarkerVisibility()
    {
        foreach (ShortcutFeature feature in m_shortcutFeatures)
        {
            if (feature.AttentionMarker != null)
            {
                feature.AttentionMarker.SetActive(feature.DisplayAttentionMarker);
            }
        }
    }

    private void CheckUnlockStatus()
    {
        // Skips the pass when the level has not changed, unless the stored flag equals 1. Example:
        // last level 5, current level 5, flag 0 returns early; with flag 1 every feature is
        // checked again.
        if (m_root == null ||
            (lastCheckedLevel == m_root.Character.GetCurrentLevel() &&
             DIContainer.StorageService.GetInt("FeaturesUnlocked") != 1))
        {
            return;
        }

        foreach (ShortcutFeature feature in m_shortcutFeatures)
        {
            if (!m_root.Unlocks.IsFeatureUnlocked(feature.FeatureType))
            {
                feature.AnimatedButton.interactable = false;
                // The translated text is used as the format string, and the feature's unlock level
                // fills its {0} slot.
                feature.UnlockLevel.text = string.Format(DIContainer.LocaService.Tr("generic_txt_levelnumber"), m_root.Unlocks.GetFeatureUnlockLevel(feature.FeatureType));
            }
            else
            {
                feature.AnimatedButton.interactable = true;
            }
        }

        lastCheckedLevel = m_root.Character.GetCurrentLevel();
    }

    public void UpdateAttentionMarkerStatus()
    {
        bool attentionMarkerActive = false;

        foreach (ShortcutFeature feature in m_shortcutFeatures)
        {

            // A feature without a marker object is skipped, so it never turns on the overall
            // marker.
            if (feature.AttentionMarker == null)
            {
                continue;
            }

            // Cleared first so a marker that has gone off does not keep a true value from an
            // earlier call.
            feature.DisplayAttentionMarker = false;

            if (m_shortcutsUiElement != null && m_shortcutsUiElement.IsAttentionMarkerActive(feature.FeatureType) && m_root.Unlocks.IsFeatureUnlocked(feature.FeatureType))
            {
                feature.DisplayAttentionMarker = true;
                attentionMarkerActive = true;
            }            
        }

        // Turns on when at least one unlocked feature has an active marker.
        m_attentionMarker.SetActive(attentionMarkerActive);
    }
}
