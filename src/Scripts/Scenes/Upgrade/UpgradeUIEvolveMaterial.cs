/*
 * Shows one material requirement of an evolve step: an icon from the resource balancing data and
 * an "available/needed" label, where the available count gets a TextMeshPro color tag when it is
 * short. Initialize must run first. It stores the amounts, sets the icon and label, and builds an
 * InventoryData record for the material. DisplayItemTooltip later hands that record to the
 * caller's press callback. UpdateAmountFactor rescales the needed amount and redraws the label,
 * and CanServeRequirement compares the same stored numbers.
 */
using System;
using Chimera.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeUIEvolveMaterial : MonoBehaviour {
    #region Fields

    [SerializeField]
    private Image m_itemIcon;

    [SerializeField]
    private TextMeshProUGUI m_txtAmount;

    [SerializeField]
    private string m_notEnoughResourceHexColorCode;

    private ResourceBalancingData m_materialBalancingData;
    private int m_availableAmount;
    private int m_neededAmount;
    /// <summary>
    /// Multiplier on m_neededAmount that gives the total required. It starts at 1, the same as
    /// Initialize's default argument.
    /// </summary>
    private int m_amountFactor = 1;
    private InventoryData m_inventoryData;
    private Action<InventoryData> m_onPressCallback;

    #endregion

    public bool CanServeRequirement {
        // Example: 7 available and 3 needed with factor 2 gives 7 >= 6, which is true; with factor
        // 3 it gives 7 >= 9, which is false.
        get { return m_availableAmount >= m_neededAmount * m_amountFactor; }
    }

    private Root m_root {
        get { return Root.Instance; }
    }

    private UIRoot m_uiRoot {
        get { return m_root.Registry.GetMonoBehaviour<UIRoot>(); }
    }

    private CurrencyPreviewUIElement m_currencyPreviewUiElement {
        get { return m_root.Registry.GetMonoBehaviour<CurrencyPreviewUIElement>(); }
    }

    private ItemPreviewUIElement m_itemPreviewUiElement {
        get { return m_root.Registry.GetMonoBehaviour<ItemPreviewUIElement>(); }
    }

    #region Public API

    public void Initialize(string materialName, int availableAmount, int neededAmount, int amountFactor = 1, Action<InventoryData> onPressCallback = null) {
        m_materialBalancingData = DIContainer.BalancingProvider.GetBalancingData<ResourceBalancingData>(materialName);
        // On an unknown material name this returns before anything else is stored, so a fresh
        // instance keeps no callback or record and DisplayItemTooltip does nothing.
        if (m_materialBalancingData == null) {
            return;
        }
        m_availableAmount = availableAmount;
        m_neededAmount = neededAmount;
        m_amountFactor = amountFactor;
        m_onPressCallback = onPressCallback;

        InitializeItemIcon();
        RefreshAmountDisplay();
        
        NamesBalancingData namesBalanacingData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>(materialName);
        // The type and subtype come from the resource balancing data, the name from the names
        // balancing data, and Value carries the available amount given to Initialize.
        m_inventoryData = new InventoryData {
            Id = "generated",
            Name = namesBalanacingData.DatabaseId,
            Subtype = (int) m_materialBalancingData.ResourceType,
            Type = (int) InventoryItemType.Resource,
            Value = availableAmount
        };
    }

    private void InitializeItemIcon() {
        if (m_itemIcon == null) {
            return;
        }
        string iconName = m_materialBalancingData.IconName;
        if (string.IsNullOrEmpty(iconName)) {
            return;
        }
        // If no sprite is found, the Image keeps whatever sprite it already had.
        if (!DIContainer.AssetService.TryGetInterfaceSprite(iconName, out Sprite itemSprite)) {
            return;
        }
        m_itemIcon.sprite = itemSprite;
        // Resizes the Image to the sprite's own pixel size.
        m_itemIcon.SetNativeSize();
    }

    public void UpdateAmountFactor(int amountFactor) {
        m_amountFactor = amountFactor;
        RefreshAmountDisplay();
    }

    private void RefreshAmountDisplay() {
        if (m_txtAmount == null) {
            return;
        }
        // A negative available amount means no count is shown, and only the scaled needed total is
        // printed.
        if (m_availableAmount >= 0) {
            // The serialized color code is inserted after "<#" in the tag. Example: 2 available, 3
            // needed and factor 2 render the colored "2" followed by "/6".
            string amount = m_availableAmount >= m_neededAmount ? m_availableAmount.ToString() : string.Format("<#{0}>{1}</color>", m_notEnoughResourceHexColorCode, m_availableAmount);
            m_txtAmount.text = amount + "/" + m_neededAmount * m_amountFactor;
        } else {
            m_txtAmount.text = (m_neededAmount * m_amountFactor).ToString();
        }
    }

    public void DisplayItemTooltip() {
        // Does nothing until Initialize has succeeded with a non-null callback.
        if (m_onPressCallback != null && m_inventoryData != null) {
            m_onPressCallback.Invoke(m_inventoryData);
        }
    }

    public void OnPress() {
    }

    public void OnRelease() {
    }
    #endregion
}
