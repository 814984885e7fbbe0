/*
 * Works out combat power for inventory items and orders inventory lists for display. The
 * constructor loads per-attribute point values from the combat power balancing sheet.
 * GetSortedInventory splits new items into equipped and unequipped. It then ranks the unequipped
 * ones by how much they beat the item the character wears in the same subtype. GetCombatPower
 * caches equipment results per item Id and is used by both the ranking and outside callers. The
 * balancing lookup helpers map inventory types to the matching balancing sheet.
 */
using Chimera.Library.Components.Interfaces;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using SAC.Shared.Services.UnitAttributeSystem;
using System;
using System.Collections.Generic;

/// <summary>
/// This is a utility service helping with the combat power calculation of equipment.
/// </summary>
public class InventoryService 
{
    /// <summary>
    /// Points per attribute name, keyed by the balancing NameId; attributes missing here count as
    /// zero combat power.
    /// </summary>
    private readonly Dictionary<string, float> m_attributeCpModifiers;
    /// <summary>
    /// Incremented each time equipment combat power is computed rather than served from the cache.
    /// </summary>
    private int m_cpAccessCounter;
    /// <summary>
    /// Keyed by InventoryData.Id; each entry keeps the item it was computed for so a changed item
    /// with the same Id is recomputed.
    /// </summary>
    private Dictionary<string, CombatPowerCache> m_combatPowerCache;
    /// <summary>
    /// Constructor, initialises all the values we'll need later.
    /// </summary>
    public InventoryService()
    {
        m_combatPowerCache = new Dictionary<string, CombatPowerCache>();
        m_attributeCpModifiers = new Dictionary<string, float>();

        IBalancingDataProvider<CombatPowerBalancingData> balancingDataProvider = DIContainer.BalancingProvider.GetBalancingDataProvider<CombatPowerBalancingData>();
        // Without a provider the modifier table stays empty, so every equipment item later scores
        // 0 and logs a missing modifier per attribute.
        if (balancingDataProvider == null)
        {
            DebugLog.Error(GetType(), "Couldn't find balancing data provider for combat power.");
            return;
        }

        foreach (CombatPowerBalancingData combatPowerData in balancingDataProvider.GetBalancingDataList())
        {
            // On duplicate NameIds the first row wins and later ones are skipped.
            if (m_attributeCpModifiers.ContainsKey(combatPowerData.NameId))
            {
                DebugLog.Error(GetType(), "Double entry found in combat power balancing data!");
                continue;
            }
            m_attributeCpModifiers.Add(combatPowerData.NameId, combatPowerData.PointValue);
        }
    }

    /// <summary>
    /// This method takes in an unsorted dictionary of lists and returns a list sorted by item combat power.
    /// the ordering of the combined list is Consumables, Equipped Inventory Sorted by Subtype, New Inventory Sorted by Combat Power, Unit Equipped Inventory Sorted by Database Id
    /// </summary>
    /// <param name="inventoryToSort">The inventory sorted by type as returned by the Server.</param>
    /// <param name="characterController">The characterController.</param>
    /// <returns>List<InventoryData> sorted by Item type, Equipped status and Combat Power</returns>
    public List<InventoryData> GetSortedInventory(Dictionary<InventorySortType, List<InventoryData>> inventoryToSort, CharacterController characterController)
    {
        List<InventoryData> sortedInventory = new List<InventoryData>();

        //sort the consumables by database id
        SortListByDatabaseId(inventoryToSort[InventorySortType.Consumables]);
        //sort the equipped unit inventory by database id
        SortListByDatabaseId(inventoryToSort[InventorySortType.UnitEquippedInventory]);

        // Mutates the caller's dictionary: Add throws if EquippedInventory is already present, and
        // the indexers throw if Consumables, UnitEquippedInventory or NewInventory are missing.
        inventoryToSort.Add(InventorySortType.EquippedInventory, new List<InventoryData>());
        // NewInventory is copied and cleared so it can be rebuilt in ranked order by repeated
        // insertion.
        List<InventoryData> tempInventoryList = new List<InventoryData>(inventoryToSort[InventorySortType.NewInventory]);
        inventoryToSort[InventorySortType.NewInventory].Clear();

        foreach (InventoryData inventoryData in tempInventoryList.ToArray())
        {
            if (characterController.IsItemEquipped(inventoryData))
            {
                inventoryToSort[InventorySortType.EquippedInventory].Add(inventoryData);
            }
            else
            {
                // Each unequipped item is inserted into its ranked position, so the list stays
                // sorted by combat power difference, highest first.
                inventoryToSort[InventorySortType.NewInventory] = SortInventoryItemIntoList(inventoryData, inventoryToSort[InventorySortType.NewInventory], characterController);
            }
        }

        inventoryToSort[InventorySortType.EquippedInventory].Sort((InventoryData inventoryData1, InventoryData inventoryData2) =>
        {
            // Arguments are swapped, giving descending subtype order.
            return inventoryData2.Subtype.CompareTo(inventoryData1.Subtype);
        });

        // Final order: consumables, equipped items, ranked new items, then items equipped on
        // units.
        sortedInventory.AddRange(inventoryToSort[InventorySortType.Consumables]);
        sortedInventory.AddRange(inventoryToSort[InventorySortType.EquippedInventory]);
        sortedInventory.AddRange(inventoryToSort[InventorySortType.NewInventory]);
        sortedInventory.AddRange(inventoryToSort[InventorySortType.UnitEquippedInventory]);

        return sortedInventory;
    }

    private List<InventoryData> SortListByDatabaseId(List<InventoryData> inventoryListToSort)
    {
        if(inventoryListToSort != null && inventoryListToSort.Count > 1)
        {
            inventoryListToSort.Sort((InventoryData inventoryData1, InventoryData inventoryData2) =>
            {
                // Arguments are swapped, so the list ends up in descending Name order; Name holds
                // the database id that DatabaseIdToNameId translates.
                return inventoryData2.Name.CompareTo(inventoryData1.Name);
            });
        }

        return inventoryListToSort;
    }

    private List<InventoryData> SortInventoryItemIntoList(InventoryData itemToSort, List<InventoryData> listToSortInto, CharacterController characterController)
    {
        if(listToSortInto.Count < 1)
        {
            listToSortInto.Add(itemToSort);
        }
        else
        {
            float combatPowerDifference = 0;
            combatPowerDifference = GetCombatPowerDifference(itemToSort, characterController);

            int index = 0;

            // Iterates over a snapshot because the list is modified inside the loop. Example with
            // differences [10, 5]: a new 7 passes 10 and is inserted at index 1, giving [10, 7,
            // 5]; a new 3 reaches the last element and is appended, giving [10, 5, 3].
            foreach(InventoryData inventoryData in listToSortInto.ToArray())
            {
                float checkCombatPowerDifference = GetCombatPowerDifference(inventoryData, characterController);

                // Using >= puts a new item ahead of existing items with an equal difference.
                if(combatPowerDifference >= checkCombatPowerDifference)
                {
                    listToSortInto.Insert(index, itemToSort);
                    break;
                }
                else if(index == listToSortInto.Count -1)
                {
                    // No break is needed here because this was the last element of the snapshot,
                    // so the loop ends.
                    listToSortInto.Add(itemToSort);
                }
                else
                {
                    index++;
                }
            }
        }

        return listToSortInto;
    }

    /// <summary>
    /// Example: item scoring 120 while the equipped item of that subtype scores 100 gives 20; with
    /// nothing equipped the difference is the full 120.
    /// </summary>
    private float GetCombatPowerDifference(InventoryData inventoryData, CharacterController characterController)
    {
        float combatPowerDifference = GetCombatPower(inventoryData);
        float equippedItemCpValue = 0;

        InventoryData characterEquippedInventory = characterController.GetEquippedInventory((InventorySubType)inventoryData.Subtype);

        if (characterEquippedInventory != null)
        {
            equippedItemCpValue = GetCombatPower(characterEquippedInventory);
        }

        combatPowerDifference -= equippedItemCpValue;

        return combatPowerDifference;
    }

    public float GetCombatPower(InventoryData inventoryData)
    {
        CombatPowerCache cpCache;
        if (m_combatPowerCache.TryGetValue(inventoryData.Id, out cpCache))
        {
            // The Id alone is not enough: items created by CreateInventoryData all share the Id
            // "ClientGenerated", so the stored item must also be equal.
            if (inventoryData.Equals(cpCache.Item))
            {
                return cpCache.CombatPowerValue;
            }

            // A stale entry is dropped so the Add further down cannot hit an existing key.
            m_combatPowerCache.Remove(inventoryData.Id);
        }

        float combatPower = 0;

        if (inventoryData.Type == (int)InventoryType.Consumable || inventoryData.Type == (int)InventoryType.Resource)
        {
            // Consumables and resources use their Name value directly as combat power and are
            // never cached.
            combatPower = inventoryData.Name;
        }
        else
        {
            m_cpAccessCounter++;

            string inventoryNameId = DIContainer.BalancingProvider.DatabaseIdToNameId(inventoryData.Name);

            if (!DIContainer.BalancingProvider.TryGetBalancingData(inventoryNameId, out EquipmentBalancingData equipmentBalancingData))
            {
                DebugLog.Error(GetType(), "Couldn't find equipment balancing for inventory: " + inventoryNameId);
                // Missing equipment balancing returns 0 without caching, so the lookup and error
                // log repeat on every call.
                return 0;
            }

            int inventoryLevel = inventoryData.Value;
            float levelFactor = 0;
            // Get level factor from global balancing. We could cache this for optimization, but logically it would be CSV dependent
            GlobalBalancingData levelFactorBalancing = DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>("EnhancementLevelFactor");
            if (levelFactorBalancing != null)
            {
                // Stays 0 when the global entry is missing, which removes all level scaling.
                levelFactor = levelFactorBalancing.NumberValue;
            }


            Dictionary<string, float> primaryStats = equipmentBalancingData.PrimaryStats;
            if (primaryStats != null)
            {
                // Add primary stats ignoring cap
                foreach (var stat in primaryStats)
                {
                    combatPower += CalculateCombatPower(stat.Key, stat.Value, inventoryLevel, levelFactor);
                }
            }

            Dictionary<string, float> additionalStats = equipmentBalancingData.AdditionalStats;
            if (additionalStats != null)
            {
                // Add additional stats ignoring cap
                foreach (var stat in additionalStats)
                {
                    // Additional stats have no level factor
                    combatPower += CalculateCombatPower(stat.Key, stat.Value, 0, levelFactor);
                }
            }

            // Reached only when no entry exists for this Id, either from the start or after the
            // stale one was removed.
            m_combatPowerCache.Add(inventoryData.Id, new CombatPowerCache()
            {
                Item = inventoryData,
                CombatPowerValue = combatPower
            });
        }

        return combatPower;
    }

    private float CalculateCombatPower(string attributeName, float attributeBaseValue, int level, float levelFactor)
    {
        UnitStatsAttribute calcAttribute = new UnitStatsAttribute(AttributeCapType.Ignore, 0.8f);
        // Attributes whose name contains "Factor" are added as percentile modifiers; all others
        // are flat increases.
        AttributeModifierType modifierType = attributeName.Contains("Factor") ? AttributeModifierType.PercentileIncreaseAdditive : AttributeModifierType.FlatIncrease;

        float attributeValue = attributeBaseValue;
        // Apply level specific factor
        attributeValue += attributeBaseValue * level * levelFactor;

        calcAttribute.AddAttributeModifier("equipment", new AttributeModifier(attributeValue, modifierType));

        // The uncapped attribute value is weighted by the attribute's points from the balancing
        // sheet.
        return GetAttributeCombatPowerModifier(attributeName) * calcAttribute.GetAttributeValueWithoutCap(0, 0, 1);
    }

    private float GetAttributeCombatPowerModifier(string attribute)
    {
        float value = 0;
        // Unknown attributes log an error and yield 0, so they add nothing to combat power.
        if (!m_attributeCpModifiers.TryGetValue(attribute, out value))
        {
            DebugLog.Error(GetType(), "Couldn't find attribute combat power modifier for: " + attribute);
        }
        return value;
    }

    /// <summary>
    /// Equipment, consumable and resource types go through GetItemBalancingData; skills read the
    /// skill sheet; Maker and any other type return null.
    /// </summary>
    public IBalancingData GetInventoryBalancingData(InventoryData data)
    {
        string nameId = DIContainer.BalancingProvider.DatabaseIdToNameId(data.Name);
        switch ((InventoryType)data.Type)
        {
            case InventoryType.Accessories:
            case InventoryType.Boots:
            case InventoryType.Chest:
            case InventoryType.Consumable:
            case InventoryType.Resource:
                var itemBalancingData = GetItemBalancingData(data);
                if (itemBalancingData is IBalancingData)
                    return GetItemBalancingData(data) as IBalancingData;
                return null;
            case InventoryType.Skill:
                return DIContainer.BalancingProvider.GetBalancingData<SkillBalancingData>(nameId);
            case InventoryType.Maker:
            default:
                return null;
        }
    }

    /// <summary>
    /// Returns the balancing entry (e.g. ConsumableBalancingData, EquipmentBalancingData) for this item.
    /// </summary>
    /// <param name="data">The inventory database data.</param>
    /// <returns>The balancing.</returns>
    public IItemBalancingData GetItemBalancingData(InventoryData data)
    {
        string nameId = DIContainer.BalancingProvider.DatabaseIdToNameId(data.Name);
        return GetItemBalancingData((InventoryType)data.Type, nameId);
    }

    /// <summary>
    /// Resource and Resources both map to the resource sheet. A failed lookup for a known type is
    /// logged and returns null. Any type not listed returns null without logging.
    /// </summary>
    public IItemBalancingData GetItemBalancingData(InventoryType inventoryType, string nameId)
    {
        IItemBalancingData itemBalancing = null;
        switch (inventoryType)
        {
            case InventoryType.Consumable:
                itemBalancing = DIContainer.BalancingProvider.GetBalancingData<ConsumablesBalancingData>(nameId);
                break;
            case InventoryType.Chest:
            case InventoryType.Accessories:
            case InventoryType.Boots:
                itemBalancing = DIContainer.BalancingProvider.GetBalancingData<EquipmentBalancingData>(nameId);
                break;
            case InventoryType.Resource:
            case InventoryType.Resources:
                itemBalancing = DIContainer.BalancingProvider.GetBalancingData<ResourceBalancingData>(nameId);
                break;
            default:
                return null;
        }

        if (itemBalancing == null)
        {
            DebugLog.Error(GetType(), "Couldn't find item balancing data for item nameId: " + nameId);
        }

        return itemBalancing;
    }


    /// <summary>
	/// Creates client side inventory data for the given subtype and name id.
	/// </summary>
	/// <returns>
	/// Returns the created inventory data.
	/// </returns>
	public InventoryData CreateInventoryData(InventorySubType inventorySubType, string nameId, int value = 1)
    {
        InventoryData inventoryData = new InventoryData();

        inventoryData.Type = (int)DIContainer.InventoryHelper.GetInventoryTypeFromInventorySubType(inventorySubType);
        inventoryData.Subtype = (int)inventorySubType;
        // Every client-created item shares this Id, which GetCombatPower's cache check relies on
        // telling apart by item equality.
        inventoryData.Id = "ClientGenerated";
        inventoryData.Value = value;

        if (DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>(nameId) != null)
        {
            inventoryData.Name = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>(nameId).DatabaseId;
        }
        else
        {
            // -1 marks a name with no entry in the names sheet; later lookups by this Name will
            // not resolve to balancing data.
            inventoryData.Name = -1;
            DebugLog.Error("Entry in NamesBalancingData sheet is missing for: " + nameId);
        }

        return inventoryData;
    }

    /// <summary>
    /// Pairs a computed value with the item it was computed for, so GetCombatPower can check that
    /// an entry still belongs to the same item.
    /// </summary>
    private class CombatPowerCache
    {
        public InventoryData Item { get; set; }
        public float CombatPowerValue { get; set; }
    }
}
