/*
 * Builds loot previews and rolls actual loot for stages from balancing data. A stage's loot is
 * resolved once, as the fixed chests' contents plus each variable chest's contents, and the result
 * is cached per stage id; both public methods start from that cached record. GetFourBestLoot
 * filters the stage's combined loot to previewable sub-types, unique names and fulfilled
 * requirements, then keeps the four entries with the highest rarity. RollLootForStage draws a
 * random number of variable chests by weight, adds the fixed loot, filters by requirements, and
 * randomizes each amount within its entry's span.
 */
using System;
using System.Linq;

using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO.Friend;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;

public class LootController
{
    /// <summary>
    /// Only the preview checks this list; rolled loot is not limited to these sub-types.
    /// </summary>
    private readonly List<InventorySubType> m_lootTypesToPreview = new List<InventorySubType>
    {
        InventorySubType.Currency,
        InventorySubType.Equipment,
        InventorySubType.Gem,
        InventorySubType.Delivery,
        InventorySubType.Skats,
        InventorySubType.Stamina,
        InventorySubType.Weapon,
        InventorySubType.TavernSidePart,
        InventorySubType.TavernSidePartBatch,
        InventorySubType.Reputation,
        InventorySubType.LabyrinthKey,
        InventorySubType.PartyDesignXP,
        InventorySubType.PartyDesignAttackPart,
        InventorySubType.PartyDesignDefensePart,
        InventorySubType.PartyDesignSpecialPart,
        InventorySubType.PartyDesignAttackPartPack,
        InventorySubType.PartyDesignDefensePartPack,
        InventorySubType.PartyDesignSpecialPartPack,
        InventorySubType.Costume,
        InventorySubType.CostumeBatch,
        InventorySubType.GachaPointsSkats,
        InventorySubType.GachaPointsMammon,
        InventorySubType.GachaPointsGreed,
        InventorySubType.GachaPointsWrath,
        InventorySubType.GachaPointsPride,
        InventorySubType.GachaPointsSloth,
        InventorySubType.GachaPointsLust,
        InventorySubType.GachaPointsEnvy,
        InventorySubType.GachaPointsGluttony,
        InventorySubType.GachaPointsEvent,
        InventorySubType.GachaPointsPremium,
        InventorySubType.GachaPointsFriend,
        InventorySubType.GachaPointsGuild,
        InventorySubType.CharacterXp,
        InventorySubType.Success
    };
    /// <summary>
    /// Keyed by stage id; entries are never removed, so each stage is resolved against balancing
    /// only once per controller.
    /// </summary>
    private readonly Dictionary<string, StageLootDatas> m_stageLootBalancingCache = new Dictionary<string, StageLootDatas>();

    public List<InventoryData> GetFourBestLoot(string stageId, List<InventoryData> inventoryList)
    {
        var lootPreview = new List<InventoryData>();
        var itemDatas = new List<ItemData>();
        var allLootByStageId = GetAllLootByStageID(stageId);
        // Tracks NameIds already taken. A name is claimed only after its entry passes the
        // requirement check, so an earlier entry that fails leaves the name free for a later one.
        var hashSet = new HashSet<string>();
        foreach (var lootBalancingData in allLootByStageId.AllLoot)
        {
            if (!m_lootTypesToPreview.Contains(lootBalancingData.InventorySubType))
            {
                continue;
            }
            if (hashSet.Contains(lootBalancingData.NameId))
            {
                continue;
            }
            // The requirement is checked against the full character data, the stage balancing and
            // the caller's inventory list.
            if (!DIContainer.RequirementService.IsRequirementFulfilled(lootBalancingData.Requirement, Root.Instance.Character.GetFullCharacterData(), allLootByStageId.StageBalancingData, inventoryList))
            {
                continue;
            }
            hashSet.Add(lootBalancingData.NameId);
            var inventoryData = DIContainer.Inventory.CreateInventoryData(lootBalancingData.InventorySubType, lootBalancingData.ContentName, lootBalancingData.Value);
            var inventoryType = DIContainer.InventoryHelper.GetInventoryTypeFromInventorySubType(lootBalancingData.InventorySubType);
            IItemBalancingData itemBalancingData = null;
            if (inventoryType != InventoryType.Currency)
            {
                itemBalancingData = DIContainer.Inventory.GetItemBalancingData(inventoryType, lootBalancingData.ContentName);
            }
            else
            {
                itemBalancingData = new CurrencyBalancing("Icon_" + lootBalancingData.ContentName, lootBalancingData.ContentName + "_name", 0, lootBalancingData.Value);
            }
            // Entries missing either piece are dropped, but their NameId stays claimed.
            if (inventoryData != null && itemBalancingData != null)
            {
                itemDatas.Add(new ItemData(lootBalancingData, inventoryData, itemBalancingData));
            }
        }
        // An ascending sort followed by Reverse gives descending rarity: rarities 1,3,2,3,0 become
        // 3,3,2,1,0. List.Sort is not stable, so the order among equal rarities is not fixed.
        itemDatas.Sort((itemData1, itemData2) => itemData1.ItemBalancingData.Rarity.CompareTo(itemData2.ItemBalancingData.Rarity));
        itemDatas.Reverse();
        if (itemDatas.Count > 4)
        {
            // Keeps the first four, e.g. 3,3,2,1 from the example above, and drops the rest.
            itemDatas.RemoveRange(4, itemDatas.Count - 4);
        }
        foreach (var itemData in itemDatas)
        {
            lootPreview.Add(itemData.InventoryData);
        }
        return lootPreview;
    }

    /// <summary>
    /// On a cache miss the stage balancing is loaded. A missing stage is logged and returns null
    /// without being cached, so a later call looks it up again.
    /// </summary>
    private StageLootDatas GetAllLootByStageID(string stageId)
    {
        StageLootDatas stageLootData;
        if (m_stageLootBalancingCache.TryGetValue(stageId, out stageLootData))
        {
            return stageLootData;
        }
        var stageBalancingData = DIContainer.BalancingProvider.GetBalancingData<StageBalancingData>(stageId);
        if (stageBalancingData == null)
        {
            DIContainer.Logger.Error(GetType(), "Couldn't find StageBalancingData for stage id: '" + stageId + "'");
            return null;
        }
        stageLootData = new StageLootDatas { StageBalancingData = stageBalancingData };
        var chestIDs = new List<string>();
        if (stageBalancingData.FixedChest != null)
        {
            chestIDs.AddRange(stageBalancingData.FixedChest);
        }
        stageLootData.FixedLootData = GetBalancingDataListForChestIDs(chestIDs, stageBalancingData);
        // The out argument fills the record's chest-to-loot map, which RollVariableChests uses to
        // add a drawn chest's contents.
        stageLootData.VariableLootData = GetVariableChestData(stageBalancingData, out stageLootData.m_VariableSlotAssignment);
        m_stageLootBalancingCache.Add(stageId, stageLootData);
        return stageLootData;
    }

    /// <summary>
    /// Each key of VariableChest is used as a chest id, and the weights are ignored here. The
    /// returned list is the union of all variable chests, which is what the preview shows; a chest
    /// that resolves to nothing maps to an empty list.
    /// </summary>
    private List<LootBalancingData> GetVariableChestData(StageBalancingData stageData, out Dictionary<string, List<LootBalancingData>> chestAssignment)
    {
        chestAssignment = new Dictionary<string, List<LootBalancingData>>();
        var variableData = new List<LootBalancingData>();
        if (stageData.VariableChest != null)
        {	
			var keyArray = stageData.VariableChest.Keys.ToArray<string>();
			
			for (int i = 0; i < keyArray.Length; i++)
            {
				string chestKey = keyArray[i];
                var lootBalancings = GetBalancingDataListForChestIDs(new List<string> { chestKey }, stageData);
                chestAssignment.Add(chestKey, lootBalancings);
                variableData.AddRange(lootBalancings);
            }
        }
        return variableData;
    }

    /// <summary>
    /// Keeps chest order and duplicates, so a chest id listed twice contributes its loot twice.
    /// Missing chest or loot balancing is logged and skipped.
    /// </summary>
    private List<LootBalancingData> GetBalancingDataListForChestIDs(List<string> chestIDs, StageBalancingData stageData)
    {
        var listOfLootBalancing = new List<LootBalancingData>();
        foreach (var chestID in chestIDs)
        {
            var chestBalancingData = DIContainer.BalancingProvider.GetBalancingData<ChestBalancingData>(chestID);
            if (chestBalancingData == null)
            {
                DIContainer.Logger.Error(GetType(), "Couldn't find chest balancing for chest id: " + chestID);
                continue;
            }
            var lootBalancings = new List<LootBalancingData>();
            foreach (var lootNameKVP in chestBalancingData.ChestContent)
            {
                var balancingData = DIContainer.BalancingProvider.GetBalancingData<LootBalancingData>(lootNameKVP.Key);
                if (balancingData == null)
                {
                    DIContainer.Logger.Error(GetType(), "Couldn't find loot balancing for loot name: " + lootNameKVP.Key);
                    continue;
                }
                lootBalancings.Add(balancingData);
            }
            if (lootBalancings.Count > 0)
            {
                listOfLootBalancing.AddRange(lootBalancings);
            }
        }
        return listOfLootBalancing;
    }

    public List<InventoryData> RollLootForStage(string stageId, List<InventoryData> inventoryList)
    {
        var stageLootDatas = GetAllLootByStageID(stageId);
        // The fixed list is copied into a fresh record so this roll's AllLoot is built anew and
        // the cached record is left unchanged. That record has no StageBalancingData, so the
        // cached one is passed to the requirement check.
        var rolledLootDatas = new StageLootDatas { FixedLootData = new List<LootBalancingData>(stageLootDatas.FixedLootData), VariableLootData = RollVariableChests(stageLootDatas) };
        var rolledLoot = new List<InventoryData>();
        foreach (var lootBalancingData in rolledLootDatas.AllLoot)
        {
            if (!DIContainer.RequirementService.IsRequirementFulfilled(lootBalancingData.Requirement, Root.Instance.Character.GetFullCharacterData(), stageLootDatas.StageBalancingData, inventoryList))
            {
                continue;
            }
            var inventoryData = DIContainer.Inventory.CreateInventoryData(lootBalancingData.InventorySubType, lootBalancingData.ContentName, lootBalancingData.Value);
            // The amount is drawn around inventoryData.Value and truncated to int: value 10 with
            // span 3 draws in 7..13. Value 2 with span 5 clamps the low end to 0 and draws in
            // 0..7.
            if (lootBalancingData.Span > 0f)
            {
                var value = inventoryData.Value;
                var minValue = value - lootBalancingData.Span;
                minValue = minValue < 0f ? 0f : minValue;
                inventoryData.Value = (int)UnityEngine.Random.Range(minValue, value + lootBalancingData.Span);
            }
            rolledLoot.Add(inventoryData);
        }
        return rolledLoot;
    }

    /// <summary>
    /// Chests are drawn with replacement, so the same variable chest can be added more than once.
    /// </summary>
    private List<LootBalancingData> RollVariableChests(StageLootDatas stageLootDatas)
    {
        var chestLoot = new List<LootBalancingData>();
        if (stageLootDatas.StageBalancingData.VariableChest == null)
        {
            return chestLoot;
        }
        // Unity's integer Range excludes its upper bound, hence the + 1, which makes the chest
        // count run from MinNumberOfChest to MaxNumberOfChest inclusive.
        int chestCount = UnityEngine.Random.Range(stageLootDatas.StageBalancingData.MinNumberOfChest, stageLootDatas.StageBalancingData.MaxNumberOfChest + 1);
        var totalWeight = 0;
        foreach (var weight in stageLootDatas.StageBalancingData.VariableChest.Values)
        {
            totalWeight += weight;
        }
        for (var i = 0; i < chestCount; i++)
        {
            // Weighted pick: with weights A=2 and B=3, the total is 5 and the draw is 0..4; draws
            // 0 and 1 pick A, and 2 to 4 pick B. If every weight is 0, the draw is 0, no
            // cumulative weight exceeds it, and the pick adds nothing.
            var randomValue = UnityEngine.Random.Range(0, totalWeight);
            var cumulativeWeight = 0;
            foreach (var keyValuePair in stageLootDatas.StageBalancingData.VariableChest)
            {
                cumulativeWeight += keyValuePair.Value;
                if (cumulativeWeight <= randomValue)
                {
                    continue;
                }
                // The key is present because the assignment map was built from these same
                // VariableChest keys.
                chestLoot.AddRange(stageLootDatas.m_VariableSlotAssignment[keyValuePair.Key]);
                break;
            }
        }
        return chestLoot;
    }

    /// <summary>
    /// Holds a stage's balancing record plus its fixed and variable loot lists.
    /// </summary>
    private class StageLootDatas
    {
        public Dictionary<string, List<LootBalancingData>> m_VariableSlotAssignment;
        private List<LootBalancingData> m_allLoot;

        public StageBalancingData StageBalancingData { get; set; }

        public List<LootBalancingData> FixedLootData { get; set; }

        public List<LootBalancingData> VariableLootData { get; set; }

        /// <summary>
        /// Built on first access as fixed loot followed by variable loot, then reused, so changes
        /// made to either list afterwards are not reflected.
        /// </summary>
        public List<LootBalancingData> AllLoot
        {
            get
            {
                if (m_allLoot == null)
                {
                    m_allLoot = new List<LootBalancingData>(FixedLootData);
                    m_allLoot.AddRange(VariableLootData);
                }
                return m_allLoot;
            }
        }
    }

    /// <summary>
    /// Pairs a loot entry with its created inventory item and balancing so the preview can sort by
    /// rarity and return the inventory items.
    /// </summary>
    private class ItemData
    {
        private LootBalancingData m_lootBalancingData;
        private InventoryData m_inventoryData;
        private IItemBalancingData m_itemBalancingData;

        public ItemData(LootBalancingData lootBalancingData, InventoryData inventoryData, IItemBalancingData itemBalancingData)
        {
            m_lootBalancingData = lootBalancingData;
            m_inventoryData = inventoryData;
            m_itemBalancingData = itemBalancingData;
        }

        public LootBalancingData LootBalancingData
        {
            get
            {
                return m_lootBalancingData;
            }
            set
            {
                m_lootBalancingData = value;
            }
        }

        public InventoryData InventoryData
        {
            get
            {
                return m_inventoryData;
            }
            set
            {
                m_inventoryData = value;
            }
        }

        public IItemBalancingData ItemBalancingData
        {
            get
            {
                return m_itemBalancingData;
            }
            set
            {
                m_itemBalancingData = value;
            }
        }
    }

    /// <summary>
    /// Minimal IItemBalancingData for currencies, which have no item balancing of their own; the
    /// constructor fills all four properties.
    /// </summary>
    private class CurrencyBalancing : IItemBalancingData
    {
        public CurrencyBalancing(string iconName, string locaIdent, int rarity, int sellValue)
        {
            IconName = iconName;
            LocaIdent = locaIdent;
            Rarity = rarity;
            SellValue = sellValue;
        }

        public string IconName { get; set; }

        public string LocaIdent { get; set; }

        public int Rarity { get; set; }

        public int SellValue { get; set; }
    }
}
