/*
 * Runs the enhance tab of the upgrade screen, where the player picks up to ten inventory items to
 * fuse into the item being upgraded. Manual picks and AutoFill both go through SelectItem, which
 * adds items to m_selectedItems and spawns a material widget for each. After each add or removal,
 * RefreshInfos recomputes cost, fusion XP and level-ups. StartEnhance sends the selected ids to
 * the web client, and OnFusionEnhanceResponse applies the returned character and inventory data
 * and then opens the result popup. InitContent must run first, because it sets the list filter,
 * the max level and the selection list that the rest reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeUICategoryEnhance : UpgradeUICategory
{
    /// <summary>
    /// Cap on selected entries; an enhancer orb counts once for every time it is added.
    /// </summary>
    private const int MaxAmountOfFuseItems = 10;
    [SerializeField] private ItemInfoBoxBlind m_infoBoxBlind;
    [SerializeField] private TextMeshProUGUI m_txtEnhancementCost;
    [SerializeField] private TextMeshProUGUI m_txtLevelUps;
    [SerializeField] private TextMeshProUGUI m_txtAttributeUpgrade;
    [SerializeField] private Transform m_selectedItemsContainer;
    [SerializeField] private GameObject m_selectedItemPrefab;
    [SerializeField] private GameObject m_upgradeProgressArrow;
    [SerializeField] private UpgradeUILevelProgress m_lvlProgress;
    [SerializeField] private TextMeshProUGUI m_txtPrevLevel;
    [SerializeField] private TextMeshProUGUI m_txtNextLevel;
    [SerializeField] private List<TextMeshProUGUI> m_txtLevelProgress;
    [SerializeField] private Image m_imgLevelProgress;
    [SerializeField] private AnimatedButton m_enhanceButton;
    [SerializeField] private AnimatedButton m_autoFillButton;
    /// <summary>
    /// Inventory type ids allowed as fuse material, filled in the constructor and checked by
    /// IsItemEnhanceable.
    /// </summary>
    private HashSet<int> m_fusableItemTypes;
    /// <summary>
    /// Current fuse materials in pick order. The same enhancer orb instance can appear several
    /// times, once per orb used.
    /// </summary>
    private List<SAC.Shared.Models.InventoryData> m_selectedItems;
    /// <summary>
    /// Fusion XP the item will have after enhancing, written by CalculateEnhancementCost or reset
    /// to the item's own FusionXp when nothing is selected.
    /// </summary>
    private int m_newFusionXp;
    /// <summary>
    /// Predicted level gain, clamped in RefreshInfos so that Value plus this never exceeds
    /// m_currentItemMaxLevel.
    /// </summary>
    private int m_itemLevelUps;
    /// <summary>
    /// Holds the last attribute text shown. It is only rewritten when a level gain is displayed,
    /// and it is handed to the result popup.
    /// </summary>
    private string m_statChangeString = string.Empty;
    /// <summary>
    /// Max enhancement level for the item's rarity; SelectItem stops accepting materials once Value
    /// plus m_itemLevelUps reaches it.
    /// </summary>
    private int m_currentItemMaxLevel;

    private SAC.Shared.BalancingData.IItemBalancingData m_itemBalancingData;
    /// <summary>
    /// Gemstone price of the current selection, set by RefreshInfos and checked against the
    /// player's currency in StartEnhance.
    /// </summary>
    private KeyValuePair<SAC.Shared.Enums.InventorySubType, float> m_enhancementCost;

    public UpgradeUICategoryEnhance()
    {
        m_fusableItemTypes = new HashSet<Int32> { (int)SAC.Shared.Enums.InventoryType.Attire, (int)SAC.Shared.Enums.InventoryType.Weapon, (int)SAC.Shared.Enums.InventoryType.Relic, (int)SAC.Shared.Enums.InventoryType.Consumable };
    }

    protected override void InitContent()
    {
        if (m_infoBoxBlind != null)
            m_infoBoxBlind.InitializeInfoBox(m_itemToUpgrade, new InventoryBlind.InventoryBlindSettings(true, true, true, true, true));

        // Balancing data may be null, in which case the max level is left unchanged here and the
        // max-enhance event is never raised.
        m_itemBalancingData = DIContainer.Inventory.GetItemBalancingData(m_itemToUpgrade);
        if (m_itemBalancingData != null)
            m_currentItemMaxLevel = DIContainer.InventoryHelper.GetMaxEnhancableLevel(m_itemBalancingData.Rarity);

        // The filter must be set before HasInventoryAutoFillItems, AutoFill and the base item list
        // use it.
        m_itemListFilter = IsItemEnhanceable;
        m_selectedItems = new List<SAC.Shared.Models.InventoryData>();
        if (m_lvlProgress != null)
            m_lvlProgress.Clear();

        // Widget cleanup and the first refresh wait until the end of the frame. The refresh passes
        // true so the progress bar starts over for the new item.
        m_root.CallDelayed(new WaitForEndOfFrame(), () =>
        {
            ClearEnhancementMaterials();
            RefreshInfos(true);

            if (m_autoFillButton != null)
                m_autoFillButton.interactable = HasInventoryAutoFillItems();
        });
    }

    /// <summary>
    /// Filter for candidate materials: equipped items are rejected, then types outside
    /// m_fusableItemTypes, then consumables other than enhancer orbs.
    /// </summary>
    private bool IsItemEnhanceable(SAC.Shared.Models.InventoryData itemInventoryData)
    {
        if (m_root.Character.IsItemEquipped(itemInventoryData))
            return false;

        if (!m_fusableItemTypes.Contains(itemInventoryData.Type))
            return false;
        else if (itemInventoryData.Type == (int)SAC.Shared.Enums.InventoryType.Consumable && itemInventoryData.Subtype != (int)SAC.Shared.Enums.InventorySubType.EnhancerOrb)
            return false;

        return true;
    }

    private void ClearEnhancementMaterials()
    {
        // Iterates backwards so removing a child does not shift the indices still to be visited.
        for (int childIndex = m_selectedItemsContainer.childCount - 1; childIndex >= 0; childIndex--)
            m_root.ReparentAndDestroy(m_selectedItemsContainer.GetChild(childIndex).gameObject);
    }

    /// <summary>
    /// Uses the same test AutoFill uses to pick items (an enhancer orb, or rarity below 3), so the
    /// button is enabled only when AutoFill has something to add.
    /// </summary>
    private bool HasInventoryAutoFillItems()
    {
        var selectableItems = m_root.Inventory.GetAllDataUnsorted().FindAll(m_itemListFilter);

        return selectableItems.Find(inventoryData =>
        {
            int rarity = DIContainer.Inventory.GetItemBalancingData(inventoryData).Rarity;
            return inventoryData.Subtype == (int)SAC.Shared.Enums.InventorySubType.EnhancerOrb || rarity < 3;
        }) != null;
    }

    /// <summary>
    /// Buckets candidates by rarity into five lists (index = rarity - 1, so rarities 1 to 5). Each
    /// enhancer orb entry is added once per orb it holds, and other items only when rarity is 1 or
    /// 2. The lists are then trimmed to at most ten entries and selected one by one.
    /// </summary>
    public void AutoFill()
    {
        var autoFillList = new List<List<SAC.Shared.Models.InventoryData>>() { new List<SAC.Shared.Models.InventoryData>(), new List<SAC.Shared.Models.InventoryData>(), new List<SAC.Shared.Models.InventoryData>(), new List<SAC.Shared.Models.InventoryData>(), new List<SAC.Shared.Models.InventoryData>() };
        var selectableItems = m_root.Inventory.GetAllDataUnsorted().FindAll(m_itemListFilter);
        SAC.Shared.BalancingData.IItemBalancingData balancingData;
        foreach (var inventoryData in selectableItems)
        {
            balancingData = DIContainer.Inventory.GetItemBalancingData(inventoryData);
            if ((inventoryData.Subtype == (int)SAC.Shared.Enums.InventorySubType.EnhancerOrb))
            {
                for (int i = 0; i < inventoryData.Value; i++)
                {
                    autoFillList[balancingData.Rarity - 1].Add(inventoryData);
                }
            }
            else if (balancingData.Rarity < 3)
            {
                autoFillList[balancingData.Rarity - 1].Add(inventoryData);
            }
        }
        ReduceAutoFillList(autoFillList);
        StartCoroutine(AutoSelectCoroutine(autoFillList));
    }

    /// <summary>
    /// Selects items from lowest rarity upward, pausing 0.1 s between picks, and stops once ten are
    /// selected. SelectItem can still reject an item without adding it, for example at max level,
    /// in which case the loop just moves on.
    /// </summary>
    private IEnumerator AutoSelectCoroutine(List<List<SAC.Shared.Models.InventoryData>> SelectableItems)
    {
        foreach (var rarityList in SelectableItems)
        {
            if (rarityList != null && rarityList.Count > 0)
            {
                foreach (var item in rarityList)
                {
                    if (m_selectedItems.Count >= MaxAmountOfFuseItems)
                        yield break;
                    if (item != null)
                    {
                        SelectItem(item);
                        yield return new WaitForSeconds(0.1f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Trims the buckets to at most ten entries, starting at the highest rarity. Example: 8 entries
    /// in rarity 1 and 6 in rarity 2 give 14. Indices 4 to 2 are empty. At index 1, the first four
    /// non-orb items are removed, leaving 10, and the loop stops.
    /// </summary>
    private void ReduceAutoFillList(List<List<SAC.Shared.Models.InventoryData>> AutoFillList)
    {
        int currentAmountOfNeededItems = GetInventoryTotalCount(AutoFillList);

        for (int index = 4; index >= 0; index--)
        {
            // Already within the cap, so lower rarities are left untouched.
            if (currentAmountOfNeededItems <= MaxAmountOfFuseItems)
                break;


            var itemsToBeRemoved = new List<SAC.Shared.Models.InventoryData>();
            // Orders the bucket so items whose Subtype differs from the upgraded item's come first
            // and are removed first, which keeps same-subtype items. List.Sort is unstable, so the
            // order among equal items can vary.
            AutoFillList[index].Sort(delegate (SAC.Shared.Models.InventoryData left, SAC.Shared.Models.InventoryData right)
            {
                if (left == null || right == null)
                    return 0;
                if (left.Subtype == m_itemToUpgrade.Subtype)
                {
                    if (right.Subtype != m_itemToUpgrade.Subtype)
                        return 1;
                }
                else if (right.Subtype == m_itemToUpgrade.Subtype)
                    return -1;

                return 0;
            });

            foreach (var item in AutoFillList[index])
            {
                if (currentAmountOfNeededItems <= MaxAmountOfFuseItems)
                    break;

                // The first pass removes only non-orb items, keeping orbs where possible.
                if ((item.Subtype != (int)SAC.Shared.Enums.InventorySubType.EnhancerOrb))
                {
                    itemsToBeRemoved.Add(item);
                    currentAmountOfNeededItems--;
                }
            }
            // If non-orb removal was not enough, a second pass removes entries from the front of
            // the bucket regardless of subtype.
            if (currentAmountOfNeededItems >= MaxAmountOfFuseItems)
            {
                foreach (var item in AutoFillList[index])
                {
                    if (currentAmountOfNeededItems <= MaxAmountOfFuseItems)
                        break;
                    itemsToBeRemoved.Add(item);
                    currentAmountOfNeededItems--;
                }
            }
            foreach (var item in itemsToBeRemoved)
            {
                AutoFillList[index].Remove(item);
            }
        }

        // Last resort: removes entries from the end of the highest remaining bucket, moving down
        // one rarity when the current bucket is empty.
        int rarityIndex = 4;

        while (currentAmountOfNeededItems > MaxAmountOfFuseItems)
        {
            if (AutoFillList[rarityIndex].Count == 0)
            {
                rarityIndex--;
            }
            AutoFillList[rarityIndex].RemoveAt(AutoFillList[rarityIndex].Count - 1);
            currentAmountOfNeededItems--;
        }
    }

    /// <summary>
    /// Counts every entry, including repeated orb entries and null slots.
    /// </summary>
    int GetInventoryTotalCount(List<List<SAC.Shared.Models.InventoryData>> inventoryList)
    {
        int count = 0;
        foreach (var rarityList in inventoryList)
        {
            foreach (var item in rarityList)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Guards run in order: null, level cap already reached by pending level-ups, ten-entry cap,
    /// the item itself, a repeat of a non-orb item, and an orb with no orbs left. Only an item that
    /// passes every guard is added, after which the display refreshes with it marked as the newest
    /// addition.
    /// </summary>
    protected override void SelectItem(SAC.Shared.Models.InventoryData inventoryData)
    {
        if (inventoryData == null)
            return;

        if (m_itemToUpgrade.Value + m_itemLevelUps >= m_currentItemMaxLevel)
            return;

        if (m_selectedItems.Count >= MaxAmountOfFuseItems)
            return;

        if (inventoryData.Equals(m_itemToUpgrade)) //prevent from using itself
            return;

        if (m_selectedItems.Contains(inventoryData))
        {
            if (inventoryData.Subtype != (int)SAC.Shared.Enums.InventorySubType.EnhancerOrb) //if is an enhancer orb, add orb
                return;
        }

        if (inventoryData.Subtype == (int)SAC.Shared.Enums.InventorySubType.EnhancerOrb && inventoryData.Value == 0)
            return;

        AddItemToList(inventoryData);
        RefreshInfos(false, inventoryData);
    }
    public void StartEnhance()
    {
        // Nothing is sent when no materials are selected.
        if (m_selectedItems.Count == 0)
            return;

        float missingCurrencyForPurchase;
        // m_enhancementCost is the Gemstone amount from the last RefreshInfos. If it is short, a
        // popup shows the missing amount and nothing is sent.
        if (!ControllerContainer.ShopData.HasPlayerEnoughCurrency(m_enhancementCost, out missingCurrencyForPurchase))
        {
            DIContainer.PopupService.DisplayMissingCurrencyPopup(m_enhancementCost, missingCurrencyForPurchase, DIContainer.LocaService.Tr("ui_menu_upgrade_enhance_equipment"), "Menu_Upgrade");
            return;
        }

        // Ids are collected in selection order; a repeated orb contributes its id once per use.
        var inventoryIDList = new List<string>();

        foreach (var material in m_selectedItems)
            inventoryIDList.Add(material.Id);

        // When no weapon is equipped and a weapon is among the materials, the request is blocked
        // if the inventory's weapon-subtype weapon count is not above the total number of selected
        // entries.
        foreach (var material in m_selectedItems)
        {
            if (material.Subtype == (int)SAC.Shared.Enums.InventorySubType.Weapon)
            {
                if (m_root.Character.GetEquippedInventory(SAC.Shared.Enums.InventorySubType.Weapon) == null)
                {
                    if (m_root.Inventory.GetInventoryByType(SAC.Shared.Enums.InventoryType.Weapon).FindAll(inventoryData => inventoryData.Subtype == (int)SAC.Shared.Enums.InventorySubType.Weapon).Count <= m_selectedItems.Count)
                    {
                        DIContainer.PopupService.DisplayNotificationPopup("txt_notification_popup_lastweapon_fuse");
                        return;
                    }
                }
            }
        }

        // The spinner stays up until OnFusionEnhanceResponse hides it, whatever the result.
        m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        DIContainer.SACWebClient.FusionEnhance(OnFusionEnhanceResponse, m_root.Character.GetCharacterName(), m_itemToUpgrade.Id, inventoryIDList);
    }

    /// <summary>
    /// On success, fires the enhance events and applies the returned character and inventory. It
    /// then opens the result popup with the level-ups, stat text and XP computed before the
    /// request. Any other result reopens the enhance category.
    /// </summary>
    private void OnFusionEnhanceResponse(SAC.Shared.DTO.FusionEnhanceResponseDto response)
    {
        m_root.HideLoadingSpinner();

        if (response != null && response.Result == SAC.Shared.Enums.RESTResultEnum.Success)
        {
            if (ControllerContainer.EventRegistry.OnEnhanceItem != null)
                ControllerContainer.EventRegistry.OnEnhanceItem();

            // m_itemLevelUps is the value clamped in RefreshInfos, so this fires when the
            // enhancement brings the item to its max level.
            if (m_itemToUpgrade.Value + m_itemLevelUps >= m_currentItemMaxLevel && ControllerContainer.EventRegistry.OnMaxEnhanceItem != null && m_itemBalancingData != null)
                ControllerContainer.EventRegistry.OnMaxEnhanceItem(m_itemBalancingData.Rarity);

            if (response.Character != null)
                m_root.Character.UpdateCharacterData(response.Character);

            if (response.InventoryBlob != null)
            {
                var inventory = DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob);

                if (inventory != null)
                    m_root.Inventory.ReceiveInitialUpdate(inventory);
            }

            m_root.Registry.GetMonoBehaviour<UpgradeUIPopupEnhanced>().Initialize(m_itemToUpgrade, m_itemLevelUps, m_statChangeString, m_newFusionXp);
            m_uiRoot.AddUiState("Popup_Enhance");

            if (m_updateCompleteCallback != null)
                m_updateCompleteCallback();
        }
        else
            m_root.Registry.GetMonoBehaviour<UpgradeUIScene>().OpenEnhanceCategory();

        // Runs on both paths, because the inventory may have changed and the button state depends
        // on it.
        if (m_autoFillButton != null)
            m_autoFillButton.interactable = HasInventoryAutoFillItems();
    }

    private void AddItemToList(SAC.Shared.Models.InventoryData inventoryData)
    {
        // The entry is recorded before any prefab check, so it counts toward the cap and the cost
        // even if no widget is created.
        m_selectedItems.Add(inventoryData);

        if (m_selectedItemPrefab == null)
        {
            DebugLog.Error(GetType(), "No selected item prefab has been assigned!");
            return;
        }

        var materialObject = Instantiate(m_selectedItemPrefab);

        if (materialObject == null)
            return;

        if (m_selectedItemsContainer != null)
            materialObject.transform.SetParent(m_selectedItemsContainer);

        materialObject.transform.localScale = Vector3.one;

        var material = materialObject.GetComponent<UpgradeUIEnhancementMaterial>();

        if (material == null)
            return;

        // The widget is wired to DeselectItem so it can remove its own entry from the selection.
        material.Initialize(inventoryData, 1, DeselectItem, true);

        // Orbs with any left are shown as deducted in the item list; other materials and empty
        // orbs are shown as selected.
        if (inventoryData.Type == (int)SAC.Shared.Enums.InventoryType.Consumable && inventoryData.Subtype == (int)SAC.Shared.Enums.InventorySubType.EnhancerOrb)
        {
            if (inventoryData.Value > 0)
                m_itemList.SetAdditionalState(inventoryData.Id, AdditionalInventorySlotState.Deduct);
            else
                DebugLog.Error(GetType(), "Trying to deduct orbs while Orb amount is 0");
            if (inventoryData.Value == 0)
                m_itemList.SetAdditionalState(inventoryData.Id, AdditionalInventorySlotState.Selected);
        }
        else
            m_itemList.SetAdditionalState(inventoryData.Id, AdditionalInventorySlotState.Selected);
    }

    /// <summary>
    /// DeselectItem removes one entry per call, so the loop ends when the list is empty.
    /// </summary>
    public void ClearSelection()
    {
        while (m_selectedItems.Count > 0)
            DeselectItem(m_selectedItems[0]);
    }

    /// <summary>
    /// List.Remove drops only the first matching entry, so one call takes back a single orb use.
    /// The orb slot then goes to the Add state, and other items return to no state.
    /// </summary>
    private void DeselectItem(SAC.Shared.Models.InventoryData inventoryData)
    {
        m_selectedItems.Remove(inventoryData);

        if (inventoryData.Type == (int)SAC.Shared.Enums.InventoryType.Consumable && inventoryData.Subtype == (int)SAC.Shared.Enums.InventorySubType.EnhancerOrb)
            m_itemList.SetAdditionalState(inventoryData.Id, AdditionalInventorySlotState.Add);
        else
            m_itemList.SetAdditionalState(inventoryData.Id, AdditionalInventorySlotState.None);

        RefreshInfos(false);
    }

    /// <summary>
    /// With no selection, XP and level-ups reset and the cost stays 0. Otherwise
    /// CalculateEnhancementCost fills the cost, XP, level-ups and per-item bonus factors through
    /// ref. If that call fails, an error text is shown and the rest of the display is left as it
    /// was.
    /// </summary>
    private void RefreshInfos(bool resetProgressbar, SAC.Shared.Models.InventoryData lastAdded = null)
    {
        int cost = 0;
        var bonusFactors = new Dictionary<SAC.Shared.Models.InventoryData, float>();

        if (m_selectedItems.Count == 0)
        {
            m_newFusionXp = m_itemToUpgrade.FusionXp;
            m_itemLevelUps = 0;
        }
        else
        {
            if (!DIContainer.InventoryHelper.CalculateEnhancementCost(m_itemToUpgrade, DIContainer.BalancingProvider, m_selectedItems, ref cost, ref m_newFusionXp, ref m_itemLevelUps, ref bonusFactors))
            {
                if (m_txtEnhancementCost != null)
                    m_txtEnhancementCost.text = "Enhancement cost calculation failed!";
                return;
            }
        }

        // Only the widget of the newly added item is checked for a bonus factor.
        if (lastAdded != null && bonusFactors != null && bonusFactors.ContainsKey(lastAdded))
        {
            foreach (Transform child in m_selectedItemsContainer)
            {
                if (child.GetComponent<UpgradeUIEnhancementMaterial>().m_InventoryDataItem == lastAdded)
                    child.GetComponent<UpgradeUIEnhancementMaterial>().CheckForBonusFactor(bonusFactors[lastAdded]);
            }
        }

        m_enhancementCost = new KeyValuePair<SAC.Shared.Enums.InventorySubType, float>(SAC.Shared.Enums.InventorySubType.Gemstone, cost);
        if (m_txtEnhancementCost != null)
            m_txtEnhancementCost.text = cost.ToString();

        // Example: max level 20 and Value 17 with 5 computed level-ups gives 3.
        m_itemLevelUps = Mathf.Min(m_itemLevelUps, m_currentItemMaxLevel - m_itemToUpgrade.Value);

        if (m_lvlProgress != null)
        {
            m_lvlProgress.Initialize(m_itemToUpgrade, resetProgressbar);
            m_lvlProgress.UpdateDesiredValues(m_itemLevelUps, m_newFusionXp
    );
        }

        if (m_enhanceButton != null)
            m_enhanceButton.interactable = m_selectedItems.Count > 0;

        // Arrow, level text and attribute text are shown only when there is a selection that
        // actually gains levels.
        bool showUpgradesElement = (m_selectedItems.Count > 0 && m_itemLevelUps > 0);
        m_upgradeProgressArrow.SetActive(showUpgradesElement);
        if (m_txtLevelUps != null)
        {
            m_txtLevelUps.enabled = showUpgradesElement;
            if (showUpgradesElement)
                m_txtLevelUps.text = string.Format("+{0} {1}", m_itemLevelUps, DIContainer.LocaService.Tr("txt_level"));
        }
        if (m_txtAttributeUpgrade != null)
        {
            m_txtAttributeUpgrade.enabled = showUpgradesElement;
            if (showUpgradesElement)
            {
                m_statChangeString = DIContainer.FormattingHelper.GetAttributeUpgradeString(m_itemToUpgrade.Name, m_itemLevelUps);
                m_txtAttributeUpgrade.text = m_statChangeString;
            }
        }
    }
}
