/*
 * Defines a base panel and three variants for picking the item of an upgrade category. Initialize
 * stores the category setup and the selection callback. ShowItemSelection then lets the subclass
 * install its filter through InitContent, rebuilds the shared UpgradeUIItemList with that filter,
 * and fires the setup's "Show" animator trigger. Items picked in the list reach SelectItem, which
 * forwards them to the stored callback. The enhance variant keeps items the inventory helper calls
 * enhancable, the evolve variant keeps equipment the helper calls evolvable, and the forge variant
 * keeps items by subtype.
 */
using System;
using SAC.Shared.BalancingData;
using SAC.Shared.Models;
using UnityEngine;

/// <summary>
/// helper overview
/// </summary>
public abstract class UpgradeUIItemSelection : MonoBehaviour {
    #region Fields

    [SerializeField]
    public UpgradeUIItemList m_itemList;

    protected UpgradeUIScene.CategorySetup m_categorySetup;
    private Action<InventoryData> m_itemSelectionCallback;
    protected Transform m_itemContainer;

    /// <summary>
    /// The default filter accepts every item. Each subclass replaces it in InitContent.
    /// </summary>
    protected Predicate<InventoryData> m_itemListFilter = inventoryData => true;

    #endregion

    private Root m_root {
        get { return Root.Instance; }
    }

    /// <summary>
    /// Runs at the start of every ShowItemSelection, before the list is rebuilt, so the filter set
    /// here is the one that gets used.
    /// </summary>
    protected abstract void InitContent();

    #region Public API

    public void Initialize(UpgradeUIScene.CategorySetup setup, Action<InventoryData> itemSelectionCallback) {
        this.m_categorySetup = setup;
        this.m_itemSelectionCallback = itemSelectionCallback;
        if (m_itemList != null) {
            // m_itemContainer is assigned only when a list is wired in the inspector.
            this.m_itemContainer = m_itemList.transform;
        }
    }

    public void ShowItemSelection() {
        InitContent();
        // SelectItem is passed as the list's selection callback, which routes list clicks to the
        // callback stored by Initialize.
        m_itemList.Initialize(m_itemListFilter, SelectItem, m_categorySetup.m_AvailableAmountInSelectionLocaIdent);
        if (m_categorySetup.m_ItemSelectionAnimator != null) {
            m_categorySetup.m_ItemSelectionAnimator.SetTrigger("Show");
        }
    }

    public void HideItemSelection() {
        if (m_categorySetup.m_ItemSelectionAnimator != null) {
            m_categorySetup.m_ItemSelectionAnimator.SetTrigger("Hide");
        }
    }

    protected void SelectItem(InventoryData inventoryData) {
        if (m_itemSelectionCallback != null) {
            m_itemSelectionCallback.Invoke(inventoryData);
        }
    }

    #endregion
}

/// <summary>
/// helper overview for item get enhanced
/// </summary>
public class UpgradeUIItemSelectionEnhance : UpgradeUIItemSelection
{
    protected override void InitContent()
    {
        m_itemListFilter = IsItemValid;
    }

    private bool IsItemValid(InventoryData inventoryData)
    {
        // Items without balancing data are excluded.
        IItemBalancingData itemBalancingData = DIContainer.Inventory.GetItemBalancingData(inventoryData);
        if (itemBalancingData == null)
        {
            return false;
        }
        int rarity = itemBalancingData.Rarity;
        // inventoryData.Value is the item's level, the same field UpgradeUILevelProgress reads as
        // the level.
        return DIContainer.InventoryHelper.IsItemEnhancable(inventoryData.Type, rarity, inventoryData.Value);
    }
}

/// <summary>
/// helper overview for item get evolve
/// </summary>
public class UpgradeUIItemSelectionEvolve : UpgradeUIItemSelection
{
    protected override void InitContent()
    {
        m_itemListFilter = IsItemValid;
    }

    private bool IsItemValid(InventoryData inventoryData)
    {
        // The "as" cast yields null for balancing data that is not equipment, so such items are
        // rejected.
        EquipmentBalancingData itemBalancingData = DIContainer.Inventory.GetItemBalancingData(inventoryData) as EquipmentBalancingData;
        if (itemBalancingData == null)
        {
            return false;
        }
        int rarity = itemBalancingData.Rarity;
        int maxRarity = itemBalancingData.MaxRarity;
        return DIContainer.InventoryHelper.IsItemEvolvable(rarity, maxRarity, inventoryData.Value);
    }
}

/// <summary>
/// helper overview
/// </summary>
public class UpgradeUIItemSelectionForge : UpgradeUIItemSelection
{
    protected override void InitContent()
    {
        m_itemListFilter = IsItemValid;
    }

    private bool IsItemValid(InventoryData inventoryData)
    {
        return inventoryData.Subtype == (int) InventoryItemType.Fubead;
    }
}
