/*
 * Builds the list of inventory entries shown for an upgrade category. Initialize first clears the
 * previous entries. It then takes the sorted UI-relevant inventory, keeps the items that pass the
 * caller's predicate, and instantiates one blind under this transform for each armor, weapon,
 * accessory or resource item. Each blind is also registered with the scene's tutorial handler.
 * Blinds are indexed by inventory id in m_blindInstances, which SetAdditionalState,
 * CleanupContainer and the selection handler all read. Selecting a blind may play a sound and
 * always forwards the item to the caller's callback.
 */
using System;
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using SAC.Shared.Enums;

public class UpgradeUIItemList : MonoBehaviour {
    #region Fields

    [SerializeField]
    private GameObject m_inventoryBlindPrefab;

    [SerializeField]
    private GameObject m_materialBlindPrefab;

    [SerializeField]
    private TextMeshProUGUI m_txtAvailableItems;

    [SerializeField]
    private GameObject m_emptyIndicator;

    /// <summary>
    /// Appended to every created blind's name before the blind is handed to the tutorial handler.
    /// </summary>
    [SerializeField]
    private string m_tutorialSuffix;

    /// <summary>
    /// Keyed by inventory id. When ids repeat, only the first blind for that id is stored here.
    /// </summary>
    private Dictionary<String, InventoryBlind> m_blindInstances;
    private InventoryController m_inventoryController;
    private Action<InventoryData> m_itemSelectionCallback;
    private Root m_root;

    #endregion

    #region Properties

    private UpgradeUIScene m_upgradeUiScene {
        get { return m_root.Registry.GetMonoBehaviour<UpgradeUIScene>(); }
    }

    #endregion

    #region Public API

    public void Initialize(Predicate<InventoryData> itemFilter, Action<InventoryData> itemSelectionCallback, string availableAmountLocaIdent) {
        // Root is fetched on the first call and kept.
        if (m_root == null) {
            m_root = Root.Instance;
        }
        // Clearing before rebuilding stops repeated calls from stacking blinds left over from
        // earlier filters.
        CleanupContainer();
        InitializeItems(itemFilter, itemSelectionCallback, availableAmountLocaIdent);
    }
    
    #endregion

    #region Helper Methods

    private void InitializeItems(Predicate<InventoryData> itemFilter, Action<InventoryData> itemSelectionCallback, string availableAmountLocaIdent) {
        m_blindInstances = new Dictionary<string, InventoryBlind>();
        m_itemSelectionCallback = itemSelectionCallback;
        if (m_inventoryController == null) {
            m_inventoryController = m_root.Inventory;
        }
        // Sorting runs before filtering, so the filtered list keeps the inventory's sort order.
        List<InventoryData> allInventoryItems = DIContainer.Inventory.GetSortedInventory(m_root.Inventory.GetInventoryUIRelevantData(), m_root.Character);
        // FindAll returns a new list that holds only the items the predicate accepts.
        allInventoryItems = allInventoryItems.FindAll(itemFilter);
        int inventoryItemCount = 0;
        foreach (InventoryData inventoryData in allInventoryItems) {
            GameObject blindPrefab = null;
            // Only the four listed item types get a blind. Any other type is skipped and not
            // counted.
            switch ((InventoryItemType) inventoryData.Type) {
            case InventoryItemType.Armor:
            case InventoryItemType.Weapon:
            case InventoryItemType.Accessoire:
            case InventoryItemType.Resource:
                blindPrefab = m_inventoryBlindPrefab;
                break;
            default:
                continue;
            }
            GameObject inventoryBlindInstance = Instantiate(blindPrefab);
            if (inventoryBlindInstance == null) {
                continue;
            }
            // The count rises before the component check, so a prefab without an InventoryBlind
            // still adds to the displayed total.
            inventoryItemCount++;
            inventoryBlindInstance.transform.SetParent(transform);
            inventoryBlindInstance.transform.localScale = Vector3.one;
            
            InventoryBlind inventoryBlind = inventoryBlindInstance.GetComponent<InventoryBlind>();
            if (inventoryBlind != null) {
                // The blind's callback ignores the settings argument and passes only the item data
                // to OnBlindSelected.
                inventoryBlind.Initialize(inventoryData, (inventoryDataObject, inventoryBlindSettings) => OnBlindSelected(inventoryDataObject), new InventoryBlind.InventoryBlindSettings(true, true, true, true, true));
                if (!m_blindInstances.ContainsKey(inventoryData.Id)) {
                    m_blindInstances.Add(inventoryData.Id, inventoryBlind);
                }
            }
            inventoryBlindInstance.name += "_" + m_tutorialSuffix;
            m_upgradeUiScene.TutorialStateHandler.AddTutorialElement(inventoryBlindInstance);
        }
        
        if (m_txtAvailableItems != null) {
            // The localized text is a format string whose {0} receives the number of blinds
            // created.
            m_txtAvailableItems.text = string.Format(DIContainer.LocaService.Tr(availableAmountLocaIdent), inventoryItemCount);
        }
        if (m_emptyIndicator != null) {
            // The empty indicator is active only when no blind was created.
            m_emptyIndicator.SetActive(inventoryItemCount == 0);
        }
    }
    
    public void SetAdditionalState(string inventoryId, AdditionalInventorySlotState state) {
        // Ids that have no stored blind are ignored.
        if (m_blindInstances.TryGetValue(inventoryId, out InventoryBlind blindObject)) {
            blindObject.SetAdditionalState(state);
        }
    }

    public void CleanupContainer() {
        if (m_blindInstances == null || m_blindInstances.Count < 1) {
            return;
        }
        foreach (KeyValuePair<String, InventoryBlind> keyValuePair in m_blindInstances) {
            // Destroys each stored blind through Root. The dictionary is cleared only after the
            // loop because it cannot change while it is being enumerated.
            Root.Instance.ReparentAndDestroy(keyValuePair.Value.gameObject);
        }
        m_blindInstances.Clear();
    }

    #endregion
    #region Callbacks
    
    private void OnBlindSelected(InventoryData inventoryData) {
        if (m_itemSelectionCallback != null) {
            // The add sound plays only for equipment or FuBead resources whose blind is in the
            // None, Add or Deduct state. The callback is invoked for every selection either way.
            if (inventoryData.IsEquipment() || inventoryData.Subtype == (int) ResourceType.FuBead) {
                if (m_blindInstances.TryGetValue(inventoryData.Id, out InventoryBlind blindObject)) {
                    if (blindObject.AdditionalInventorySlotState == AdditionalInventorySlotState.None || 
                        blindObject.AdditionalInventorySlotState == AdditionalInventorySlotState.Add || 
                        blindObject.AdditionalInventorySlotState == AdditionalInventorySlotState.Deduct) {

                        m_root.AudioManager.PlayFromAsset("Sfx_UI_Item_Add");
                    }
                }
            }
            m_itemSelectionCallback.Invoke(inventoryData);
        }
    }
    
    #endregion
}
