/*
 * Shows an item preview tooltip. It registers itself in the root registry for its lifetime so
 * other code can find it. InitializeInfoPopup fills the inventory popup with the item and then
 * places it beside the given position. The side and the vertical offset are chosen from where the
 * popup lands and from whether the popup chose its small layout.
 */
using Chimera.UI;
using static InventoryBlind;
using SAC.Shared.Models;
using UnityEngine;

public class ItemPreviewUIElement : BaseUIElement
{
    [SerializeField]
    private InventoryInfoPopup m_inventoryInfoPopup;

    [SerializeField]
    private RectTransform m_popupRoot;

    [SerializeField]
    private RectTransform m_contentRoot;

    [SerializeField]
    private RectTransform m_content;
    
    [SerializeField]
    private RectTransform m_arrowLeft;
    
    [SerializeField]
    private RectTransform m_arrowRight;

    /// <summary>
    /// Registration lets other code reach this element through the registry until OnDestroy removes
    /// it.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour(this);
        }
    }

    private void OnDestroy()
    {
        if (m_root != null)
        {
            m_root.Registry.RemoveMonoBehaviour<ItemPreviewUIElement>();
        }
    }
    
    public void InitializeInfoPopup(InventoryData inventoryData,
                                    InventoryBlindSettings inventoryBlindSettings,
                                    Vector3 positionOfPrefab)
    {
        bool canApplyFilter = m_root.Registry.GetMonoBehaviour<UIRoot>().CurrentState == "Menu_BattlePreparation";

        // The returned flag says whether the popup uses its small layout, which sets the vertical
        // offset below.
        bool isSmallVersionActive = m_inventoryInfoPopup.Initialize(inventoryData, inventoryBlindSettings,
                                                                    closeCallback: null, showCloseButton: false, isPreviewTooltip: true, isNoSkillAllowed: false);

        InitializePosition(positionOfPrefab, isSmallVersionActive);
    }

    private void InitializePosition(Vector3 positionOfPrefab, bool isSmallVersionActive)
    {
        m_popupRoot.transform.position = positionOfPrefab;
        // Nudges the popup 55 units right and 55 down from the item.
        m_popupRoot.anchoredPosition += new Vector2(55, -55);

        // Past x = -80 the content sits at -90 with the right arrow shown; otherwise it sits at
        // 530 with the left arrow shown.
        bool rightSpawn = m_popupRoot.anchoredPosition.x > -80;
        Vector2 contentPosition = m_contentRoot.anchoredPosition;
        contentPosition.x = rightSpawn ? -90 : 530;
        m_contentRoot.anchoredPosition = contentPosition;

        m_arrowLeft.gameObject.SetActive(!rightSpawn);
        m_arrowRight.gameObject.SetActive(rightSpawn);
        
        int offset = isSmallVersionActive ? 60 : 160;
        int contentPositionY;
        // Above y = 80 the content moves down by the offset, below -80 it moves up, and in between
        // it stays at 0; e.g. y = 120 with the small layout gives -60.
        if (m_popupRoot.anchoredPosition.y > 80)
        {
            contentPositionY = -offset;
        }
        else if (m_popupRoot.anchoredPosition.y < -80)
        {
            contentPositionY = offset;
        }
        else
        {
            contentPositionY = 0;
        }
        contentPosition = m_content.anchoredPosition;
        contentPosition.y = contentPositionY;
        m_content.anchoredPosition = contentPosition;
    }
}
