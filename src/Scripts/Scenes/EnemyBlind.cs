/*
 * Shows one enemy as a small tile with its level, icon and boss marker. While the UI is in the
 * battle-preparation state, pressing the tile opens a shared enemy preview element and releasing
 * it hides the element again. Initialize must run before any press, because it caches the UI root
 * and the enemy data. If no Root instance exists, Initialize returns at once, m_uiRoot stays null,
 * and OnPress and OnRelease then do nothing. The preview element is looked up in the registry on
 * the first press and cached after that.
 */
using Chimera.Library.Components.Unity3D;
using Chimera.UI;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EnemyBlind : MonoBehaviour
{
    /// <summary>
    /// Switched only when the enemy has unit balancing data; otherwise it keeps the active state it
    /// has in the scene.
    /// </summary>
    [SerializeField] private GameObject m_bossLabel = null;
    [SerializeField] private TextMeshProUGUI m_stageLevelText = null;
    [SerializeField] private Image m_enemyIconImage = null;

    private Root m_root = null;
    private UIRoot m_uiRoot = null;
    private EnemyPreviewUIElement m_enemyPreviewUIElement = null;
    /// <summary>
    /// Set by Initialize and passed on to the preview popup on every press.
    /// </summary>
    private EnemyData m_enemyData;
    #region Initialization

    /// <summary>
    /// Initializes a enemy blind with a enemy.
    /// </summary>
    /// <param name="enemyData"> Specifies the enemy data to force a new enemy display. </param>
    public void Initialize(EnemyData enemyData)
    {
        m_root = Root.Instance;

        // Nothing else is assigned on this path, so presses and releases are ignored later.
        if (m_root == null)
        {
            return;
        }

        m_uiRoot = m_root.Registry.GetMonoBehaviour<Chimera.UI.UIRoot>();
        m_enemyData = enemyData;
        m_stageLevelText.text = m_enemyData.MonsterLevel.ToString();
        InitializeIcon();
        if(enemyData.UnitBalancingData != null)
        {
            m_bossLabel.SetActive(enemyData.UnitBalancingData.Boss);
        }
    }

    private void InitializeIcon()
    {
        Sprite sprite = null;

        // If the asset service finds no sprite for the icon name, the image keeps whatever sprite
        // it already had.
        if (!DIContainer.AssetService.TryGetInterfaceSprite(m_enemyData.UnitBalancingData.IconName, out sprite))
        {
            return;
        }
        m_enemyIconImage.sprite = sprite;
        // Resizes the image to the sprite's own pixel size.
        m_enemyIconImage.SetNativeSize();
        
    }

    #endregion

    // Triggered by a EventTrigger OnPointerDown 
    public void OnPress()
    {
        if (m_uiRoot != null && m_uiRoot.CurrentState == "Menu_BattlePreparation")
        {
            m_uiRoot.ShowUIElement("Element_EnemyPreview");


            // The assignment inside the condition fetches the element once and caches it; if the
            // registry has none, the method returns before the sound plays, after the element was
            // already shown.
            if (m_enemyPreviewUIElement == null && (m_enemyPreviewUIElement = m_root.Registry.GetMonoBehaviour<EnemyPreviewUIElement>()) == null)
            {
                return;
            }

            m_root.AudioManager.PlayFromAsset("Sfx_UI_TooltipOpen");
            // The tile's world position lets the preview place the popup next to the tile that was
            // pressed.
            m_enemyPreviewUIElement.InitializeInfoPopup(m_enemyData, transform.position);
        }
    }

    // Triggered by a EventTrigger OnPointerUp
    public void OnRelease()
    {
        if (m_uiRoot != null && m_uiRoot.CurrentState == "Menu_BattlePreparation")
        {
            m_uiRoot.HideUIElement("Element_EnemyPreview");
        }
    }
}
