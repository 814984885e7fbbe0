/*
 * Keeps a character's inventory in nine typed containers and answers queries about equipment,
 * skills, spirits and currencies. Server data enters through ReceiveUpdate, which splits a flat
 * list by its Type field and hands each slice to the matching container. The first update loads
 * the last saved change timestamp. Later updates refresh stamina and record a new timestamp when
 * displayed containers hold unwitnessed content. Selling changes gold and removes the item locally
 * at once, and records the sale in a cache. SendSoldItemsToServer or SendSimpleUpdateToServer
 * later sends that cache to the server, and a server response can replace the whole inventory.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Chimera.Library.Components.Interfaces;
using UnityEngine;
using SAC.Shared.Models;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO.Shop;
using SAC.Shared.DTO;
using SAC.Shared.Enums;
using Assets.Scripts.Infrastructure;
using ILogger = Chimera.Library.Components.Interfaces.ILogger;

public class InventoryController
{
    /// <summary>
    /// Maps a sold item's Id to the quantity sold, from SellInventory until the server has been
    /// told. An Id already present keeps its first quantity.
    /// </summary>
    private readonly Dictionary<string, int> m_soldItemsCache = new Dictionary<string, int>();
    private InventoryContainer m_hands;
    private InventoryContainer m_armors;
    private InventoryContainer m_jewelries;
    private InventoryContainer m_consumables;
    private InventoryContainer m_skills;
    private InventoryContainer m_spirits;
    private InventoryContainer m_currencies;
    private InventoryContainer m_resources;
    private InventoryContainer m_customTypes;
    /// <summary>
    /// Holds one entry per InventoryType container built in the constructor. ReceiveUpdate,
    /// GetAllDataSorted and the lookups route by this map, so a type with no key here is treated as
    /// invalid or empty.
    /// </summary>
    private Dictionary<InventoryType, InventoryContainer> m_allContainer;
    private ILogger m_logger;
    private string m_characterId;
    /// <summary>
    /// Is false until the first ReceiveUpdate finishes. ReceiveUpdate passes it to each container
    /// and uses it to choose between loading and writing the change timestamp.
    /// </summary>
    private bool m_isInitialized;
    /// <summary>
    /// Is fetched from DIContainer on first use in SetCurrentInventoryTimestamp and cached
    /// afterwards.
    /// </summary>
    private ClientServerTimeServiceImpl m_timingService;

    public InventoryController(string characterId, List<InventoryData> initialInventory, ILogger logger)
    {
        m_characterId = characterId;
        m_logger = logger;

        // The containers must exist and be registered in m_allContainer before
        // ReceiveInitialUpdate runs, because the update writes into them through that map.
        m_hands = new InventoryContainer(m_logger);
        m_armors = new InventoryContainer(m_logger);
        m_jewelries = new InventoryContainer(m_logger);
        m_consumables = new InventoryContainer(m_logger);
        m_skills = new InventoryContainer(m_logger);
        m_spirits = new InventoryContainer(m_logger);
        m_currencies = new InventoryContainer(m_logger);
        m_resources = new InventoryContainer(m_logger);
        m_customTypes = new InventoryContainer(m_logger);
        m_allContainer = new Dictionary<InventoryType, InventoryContainer>()
        {
            { InventoryType.Hands, m_hands },
            { InventoryType.Armor, m_armors },
            { InventoryType.Jewelry, m_jewelries },
            { InventoryType.Consumable, m_consumables },
            { InventoryType.Skill, m_skills },
            { InventoryType.Spirit, m_spirits },
            { InventoryType.Currency, m_currencies },
            { InventoryType.Resources, m_resources },
            { InventoryType.CustomTypes, m_customTypes }
        };

        // This runs with m_isInitialized still false, so it loads the saved timestamp rather than
        // touching stamina. It also removes every matched entry from initialInventory, leaving
        // only entries of unknown types in the caller's list.
        ReceiveInitialUpdate(initialInventory);
    }

    #region Public methods

    /// <summary>
    /// Return if the current inventory was initialized.
    /// The initial data is the data that comes from the server to start a game
    /// </summary>
    /// <returns><c>true</c>, if initialized, <c>false</c> otherwise.</returns>
    public bool IsInitialized
    {
        get { return m_isInitialized; }
    }

    /// <summary>
    /// Last time stamp at which the inventory has changed. (ex: loot arrived)
    /// </summary>
    public long InventoryChangeTimestamp
    {
        get;
        private set;
    }

    public int InventorySlotStartAmount
    {
        get;
        private set;
    }

    public int InventorySlotsPerLevel
    {
        get;
        private set;
    }

    /// <summary>
    /// For dummy data - Clears all current inventory data and adds a select number so you can get them locally.
    /// </summary>
    public void InitializeDummyData()
    {
        // Replaces the current inventory with a fixed local set through ReceiveInitialUpdate,
        // which clears the containers. Because the constructor has already initialized the
        // controller, this counts as a later update and triggers the stamina refresh and timestamp
        // logic.
        List<InventoryData> inventoryData = new List<InventoryData>();

        string playerUnitName = string.Empty;
        // Only the three listed character ids get a main-hand item. Any other id leaves the name
        // empty and skips that entry.
        switch (m_characterId)
        {
            case "Archer":
                playerUnitName = "MainHand_Archer_1_1";
                break;
            case "Warrior":
                playerUnitName = "MainHand_Warrior_1_1";
                break;
            case "Seraphim":
                playerUnitName = "MainHand_Seraphim_1_1";
                break;
        }

        if (!String.IsNullOrEmpty(playerUnitName))
        {
            InventoryData equipment1 = new InventoryData()
            {
                Id = "someunreadableidentity01",
                Name = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>(playerUnitName).DatabaseId,
                Type = (int)InventoryType.Hands,
                Subtype = (int)InventorySubType.MainHand,
                Value = 1,
            };
            inventoryData.Add(equipment1);
        }

        InventoryData equipment2 = new InventoryData()
        {
            Id = "someunreadableidentity02",
            Name = 202,
            Type = (int)InventoryType.Armor,
            Subtype = (int)InventorySubType.Helmet,
            Value = 1,
        };
        inventoryData.Add(equipment2);

        InventoryData currencyGold = new InventoryData()
        {
            Id = "someunreadableidentity04",
            Name = 1,
            Type = (int)InventoryType.Currency,
            Subtype = (int)InventorySubType.Coins,
            Value = 50,
        };
        inventoryData.Add(currencyGold);

        InventoryData currencyRuby = new InventoryData()
        {
            Id = "someunreadableidentity05",
            Name = 2,
            Type = (int)InventoryType.Currency,
            Subtype = (int)InventorySubType.Ruby,
            Value = 0,
        };
        inventoryData.Add(currencyRuby);

        InventoryData currencyStamina = new InventoryData()
        {
            Id = "someunreadableidentity06",
            Name = 3,
            Type = (int)InventoryType.Currency,
            Subtype = (int)InventorySubType.Stamina,
            Value = 30,
        };
        inventoryData.Add(currencyStamina);

        InventoryData skillPoint = new InventoryData()
        {
            Id = "someunreadableidentity03",
            Name = 4,
            Type = (int)InventoryType.Currency,
            Subtype = (int)InventorySubType.Gold,
            Value = 50,
        };
        inventoryData.Add(skillPoint);

        ReceiveInitialUpdate(inventoryData);
    }

    public bool IsBetterEquipmentAvailable()
    {
        // Covers the eight equipment slot subtypes checked here. Other subtypes never make this
        // return true.
        List<InventorySubType> inventorySubTypesToCheck = new List<InventorySubType>() { InventorySubType.MainHand, InventorySubType.OffHand, InventorySubType.Helmet, InventorySubType.Chest, InventorySubType.Shoes, InventorySubType.Ring, InventorySubType.Necklace, InventorySubType.Cape };

        foreach (InventorySubType subType in inventorySubTypesToCheck)
        {
            InventoryData bestFittingInventoryData = GetBestEquipableItem(subType);
            // Returns true at the first slot whose best candidate exists and is not currently
            // equipped. It returns false only after all eight slots find nothing.
            if (bestFittingInventoryData != null && !m_root.Character.IsItemEquipped(bestFittingInventoryData))
            {
                return true;
            }
        }

        return false;
    }

    public InventoryData GetBestEquipableItem(InventorySubType inventorySubType)
    {
        // Uses the equipped item's combat power as the bar to beat, or -1 when the slot is empty,
        // so any candidate with non-negative power can win an empty slot.
        InventoryData equippedData = m_root.Character.GetEquippedInventory(inventorySubType);

        float topCombatPower = equippedData != null ? DIContainer.Inventory.GetCombatPower(equippedData) : -1;
        InventoryData recommendedData = null;

        // Reads candidates from the container whose type matches the subtype, then filters by
        // subtype and level requirement.
        List<InventoryData> inventoryList = GetInventoryByType(DIContainer.InventoryHelper.GetInventoryTypeFromInventorySubType(inventorySubType));
        foreach (InventoryData currentInventory in inventoryList)
        {
            if (currentInventory.Subtype != (int)inventorySubType)
            {
                continue;
            }

            if (!IsInventoryEquipable(currentInventory))
            {
                continue;
            }

            float currentCombatPower = DIContainer.Inventory.GetCombatPower(currentInventory);

            // Uses a strict comparison, so ties keep the earlier item and an item that only
            // matches the equipped power is never recommended. Example: equipped 120, candidates
            // 100, 150, 150 give the first 150. If nothing beats 120 the method returns null.
            if (currentCombatPower > topCombatPower)
            {
                recommendedData = currentInventory;
                topCombatPower = currentCombatPower;
            }
        }

        return recommendedData;
    }

    private bool IsInventoryEquipable(InventoryData inventoryData)
    {
        InventoryDataPackage inventoryPackage = new InventoryDataPackage(inventoryData);
        // Items whose balancing data is not EquipmentBalancingData have no level requirement and
        // count as equipable.
        EquipmentBalancingData equipmentBalancingData = inventoryPackage.m_ItemBalancingData as EquipmentBalancingData;

        if (equipmentBalancingData == null)
        {
            return true;
        }

        // Example: a level 9 character with RequiredLevel 10 gets false, and at level 10 gets
        // true.
        if (m_root.Character.GetCurrentLevel() < equipmentBalancingData.RequiredLevel)
        {
            return false;
        }

        return true;
    }

    public void ReceiveInitialUpdate(List<InventoryData> allData, bool updateResources = false)
    {
        // Passes clearContainer true, so each container is told to replace its content rather than
        // merge into it.
        ReceiveUpdate(allData, true, updateResources);
    }

    public void ReceiveUpdate(List<InventoryData> updateData, bool clearContainer = false, bool updateResources = false)
    {
        InventoryType containerKey;
        // For each registered type, takes the entries with that Type, sends them to its container,
        // then removes them from updateData. Any entries still in the list afterwards have a Type
        // with no container. A null list throws on the first FindAll.
        foreach (InventoryType key in m_allContainer.Keys)
        {
            containerKey = key;
            List<InventoryData> tempData = updateData.FindAll((InventoryData item) => item.Type == (int)containerKey);

            // Receives false on the very first update and true afterwards, since m_isInitialized
            // is only set after the loop.
            m_allContainer[containerKey].UpdateContent(tempData, m_isInitialized, clearContainer);

            updateData.RemoveAll((InventoryData item) => item.Type == (int)containerKey);
        }

        // after 1st. update from server, every occured change must be recognized as new stamina respawn
        if (m_isInitialized)
        {
            m_root.Stamina.FetchUpdateFromCharacter();
            SetCurrentInventoryTimestamp();
        }
        else
        {
            GetLastSavedInventoryTimestamp();
        }

        // The resources bar is refreshed only when the caller asks for it and the UI element is
        // registered. m_resourcesUiElement looks it up on each access and can be null.
        if (updateResources && m_resourcesUiElement != null)
        {
            m_resourcesUiElement.RefreshResourceBar();
        }

        m_isInitialized = true;

        // Reports how many entries were left unrouted, but names only the type of the first one.
        if (updateData.Count > 0)
        {
            LogError("Received " + updateData.Count + " inventory entry/entries with an invalid inventory type -> " + (InventoryType)(updateData[0].Type));
        }
    }

    public void UpdateStaminaPoints(int staminaAmount)
    {
        // Changes the Value of the existing stamina entry in place. It does nothing when no
        // stamina entry exists, and it does not go through ReceiveUpdate, so no timestamp is
        // written.
        InventoryData currentStamina = m_currencies.GetFullInventoryData().Find((InventoryData staminaData) => staminaData.Subtype == (int)InventorySubType.Stamina);
        if (currentStamina != null)
        {
            currentStamina.Value = staminaAmount;
        }
    }

    public void UpdateSkillPoints(int skillPointAmount)
    {
        // Works the same way as UpdateStaminaPoints, but for the skill point currency entry.
        InventoryData currentSkillPoints = m_currencies.GetFullInventoryData().Find((InventoryData skillPointData) => skillPointData.Subtype == (int)InventorySubType.SkillPoint);
        if (currentSkillPoints != null)
        {
            currentSkillPoints.Value = skillPointAmount;
        }
    }

    public bool SellInventory(InventoryData inventoryData)
    {
        // Only items whose balancing data is IItemBalancingData carry a SellValue. Anything else
        // is logged and rejected, and neither gold nor the inventory changes.
        IItemBalancingData itemBalancingData = DIContainer.Inventory.GetInventoryBalancingData(inventoryData) as IItemBalancingData;
        if (itemBalancingData == null)
        {
            string nameID = DIContainer.BalancingProvider.DatabaseIdToNameId(inventoryData.Name);
            DebugLog.Error(this.GetType(), "Couldn't find inventory balancing for: '" + nameID + "'!");
            return false;
        }

        InventoryData goldCurrency = m_currencies.GetFullInventoryData().Find((InventoryData currency) => currency.Subtype == (int)InventorySubType.Gold);
        // The temporary gold entry is added to the currencies container so that the sale value
        // below has an entry to accumulate into.
        if (goldCurrency == null) // create a "fake" inventory item currency when none exists
        {
            goldCurrency = new InventoryData()
            {
                Id = "tempGold",
                Name = 0,
                Type = (int)InventoryType.Currency,
                Subtype = (int)InventorySubType.Gold,
                Value = 0
            };
            m_currencies.ApplyTempUpdate(ContentUpdateType.Add, "tempGold", goldCurrency);
        }

        // A stackable item sells its whole stack, using Value as the count, and any other item
        // counts as one. Example: SellValue 25 and a stack Value of 4 add 100 gold.
        int sellValue = inventoryData.IsStackable() ? inventoryData.Value : 1;
        goldCurrency.Value += itemBalancingData.SellValue * sellValue;

        m_resourcesUiElement.RefreshResourceBarByType(InventorySubType.Gold, goldCurrency);

        // The sale is only recorded locally here. It reaches the server when SendSoldItemsToServer
        // or SendSimpleUpdateToServer runs.
        AddToSoldList(inventoryData.Id, sellValue);
        RemoveInventory(inventoryData);

        return true;
    }

    private void RemoveInventory(InventoryData inventoryData)
    {
        InventoryContainer containedInventory;

        // Routes by the item's Type, so an item whose type has no container is logged and left in
        // place.
        if (!m_allContainer.TryGetValue((InventoryType)inventoryData.Type, out containedInventory))
        {
            LogError("Trying to remove an inventory from the non existing container: '" + (InventoryType)inventoryData.Type + "'");
            return;
        }

        containedInventory.ApplyTempUpdate(ContentUpdateType.Remove, inventoryData.Id);
    }

    /// <summary>
    /// Gets the inventory container by type.
    /// </summary>
    /// <returns>The inventory container by type.</returns>
    /// <param name="inventoryType">Inventory type.</param>
    public InventoryContainer GetInventoryContainerByType(InventoryType inventoryType)
    {
        InventoryContainer returnContainer = null;
        // Returns null for a type with no container, because TryGetValue leaves the out value at
        // its default.
        m_allContainer.TryGetValue(inventoryType, out returnContainer);
        return returnContainer;
    }

    /// <summary>
    /// Returns all items (equipment, skills, currency etc) of the character as reference
    /// </summary>
    /// <returns>The all data unsorted.</returns>
    public List<InventoryData> GetAllDataUnsorted()
    {
        // InventoryType.None has no container, so the priority block is skipped and all containers
        // are appended in map order.
        return GetAllDataSorted(InventoryType.None, InventorySubType.None);
    }

    public List<InventoryData> GetAllDataSorted(InventoryType prioritizedType, InventorySubType prioritizedSubtype)
    {
        List<InventoryData> inventoryDataList = new List<InventoryData>();

        // prioritizedType must be None or a registered type, otherwise the indexer throws. Within
        // the prioritized container, entries of prioritizedSubtype come first and the rest of that
        // container follows.
        if (prioritizedType != InventoryType.None)
        {
            List<InventoryData> dataList = m_allContainer[prioritizedType].GetFullInventoryData();
            inventoryDataList.AddRange(dataList.FindAll((InventoryData inventoryData) => inventoryData.Subtype == (int)prioritizedSubtype));
            inventoryDataList.AddRange(dataList.FindAll((InventoryData inventoryData) => inventoryData.Subtype != (int)prioritizedSubtype));
        }

        foreach (InventoryType type in m_allContainer.Keys)
        {
            // Skips the prioritized container so that its entries are not added twice.
            if (type != prioritizedType)
            {
                inventoryDataList.AddRange(m_allContainer[type].GetFullInventoryData());
            }
        }

        return inventoryDataList;
    }

    /// <summary>
    /// Gets specific inventory item by type and ID.
    /// </summary>
    /// <returns>The inventory.</returns>
    /// <param name="inventoryType">Inventory type.</param>
    /// <param name="inventoryID">Inventory ID.</param>
    public InventoryData GetInventory(InventoryType inventoryType, string inventoryID)
    {
        InventoryContainer containedInventory = null;
        if (m_allContainer.TryGetValue(inventoryType, out containedInventory))
        {
            // Returns whatever the container yields for the id. A type without a container gives
            // null.
            return containedInventory.GetInventory(inventoryID);
        }
        return null;
    }

    /// <summary>
    /// Gets whether this inventory item is equipable.
    /// </summary>
    /// <returns><c>true</c> if this instance is inventory equipable; otherwise, <c>false</c>.</returns>
    /// <param name="inventorySubType">Inventory sub type.</param>
    public bool IsInventorySubTypeEquipable(InventorySubType inventorySubType)
    {
        InventoryType inventoryType = DIContainer.InventoryHelper.GetInventoryTypeFromInventorySubType(inventorySubType);

        // Only the type of the subtype is checked, not the item's level or balancing data.
        // IsInventoryEquipable applies the level check separately.
        return (inventoryType == InventoryType.Armor || inventoryType == InventoryType.Reforge
                || inventoryType == InventoryType.Hands || inventoryType == InventoryType.Jewelry
                || inventoryType == InventoryType.Consumable);
    }

    /// <summary>
    /// Gets the inventory data for type.
    /// </summary>
    /// <returns>The inventory by type.</returns>
    /// <param name="inventoryType">Inventory type.</param>
    public List<InventoryData> GetInventoryByType(InventoryType inventoryType)
    {
        InventoryContainer containedInventory;
        if (m_allContainer.TryGetValue(inventoryType, out containedInventory))
        {
            return containedInventory.GetFullInventoryData();
        }
        // An unknown type yields a new empty list, so callers can filter or iterate without
        // checking for null.
        return new List<InventoryData>();
    }

    public InventoryData GetStackableInventoryDataBySubType(InventorySubType inventorySubType)
    {
        InventoryData inventoryData = null;

        List<InventoryData> inventoryTypeList = GetInventoryByType(DIContainer.InventoryHelper.GetInventoryTypeFromInventorySubType(inventorySubType));
        if (inventoryTypeList != null && inventoryTypeList.Count > 0)
        {
            // Returns the first entry with the subtype, which suits subtypes held as a single
            // stacked entry such as currencies. It returns null when none exists.
            inventoryData = inventoryTypeList.Find((InventoryData data) => data.Subtype == (int)inventorySubType);
        }
        return inventoryData;
    }

    public int GetStackableInventoryValueBySubType(InventorySubType inventorySubType)
    {
        InventoryData currentData = GetStackableInventoryDataBySubType(inventorySubType);
        // A missing entry reads as 0, so callers cannot tell an absent currency from an empty one.
        return currentData != null ? currentData.Value : 0;
    }

    public Dictionary<InventorySortType, List<InventoryData>> GetInventoryUIRelevantData()
    {
        Dictionary<InventorySortType, List<InventoryData>> inventoryRelevantData = new Dictionary<InventorySortType, List<InventoryData>>();

        // Groups the data shown in the inventory screen as consumables, equipment and resources.
        // Skills, spirits, currencies and custom types are left out.
        inventoryRelevantData.Add(InventorySortType.Consumables, m_consumables.GetFullInventoryData());

        GetSortableEquipment(ref inventoryRelevantData);
        inventoryRelevantData.Add(InventorySortType.Resources, m_resources.GetFullInventoryData());

        return inventoryRelevantData;
    }

    public void GetSortableEquipment(ref Dictionary<InventorySortType, List<InventoryData>> inventoryRelevantData)
    {
        // Equipment is the hands list with the armor and jewelry data appended to it. The hands
        // entry must be added before the two AddRange calls index into it.
        inventoryRelevantData.Add(InventorySortType.Equipment, m_hands.GetFullInventoryData());
        inventoryRelevantData[InventorySortType.Equipment].AddRange(m_armors.GetFullInventoryData());
        inventoryRelevantData[InventorySortType.Equipment].AddRange(m_jewelries.GetFullInventoryData());
    }

    public int GetFullInventoryCount()
    {
        int inventoryCount = 0;

        // Sums over all nine containers. GetDisplayedInventoryCount counts only the five shown in
        // the inventory screen.
        foreach (InventoryContainer container in m_allContainer.Values)
        {
            if (container != null)
            {
                inventoryCount += container.GetInventoryCount();
            }
        }

        return inventoryCount;
    }

    public int GetDisplayedInventoryCount()
    {
        int inventoryCount = 0;

        // Counts the same five containers that SetCurrentInventoryTimestamp watches for
        // unwitnessed content.
        inventoryCount += m_hands.GetInventoryCount();
        inventoryCount += m_armors.GetInventoryCount();
        inventoryCount += m_jewelries.GetInventoryCount();
        inventoryCount += m_consumables.GetInventoryCount();
        inventoryCount += m_resources.GetInventoryCount();

        return inventoryCount;
    }

    public Dictionary<SkillSlot, List<InventoryData>> GetActivePlayerSkills()
    {
        // get equipped skills
        PlayerUnitBalancingData playerBalancingData = DIContainer.BalancingProvider.GetBalancingData<PlayerUnitBalancingData>(m_root.Character.GetCharacterName());
        // Returns null, not an empty map, when the character has no unit balancing, so callers
        // must check for null.
        if (playerBalancingData == null)
        {
            DebugLog.Error(GetType(), "Couldn't find PlayerUnitBalancingData for character: " + m_root.Character.GetCharacterName());
            return null;
        }

        List<InventoryData> characterSkillData = GetInventoryByType(InventoryType.Skill).FindAll((InventoryData skillData) => skillData.Subtype == (int)InventorySubType.ActiveSkill);

        // Each slot maps to the list of skill name ids that balancing allows in it. A skill
        // inventory entry belongs to a slot when its database id converts to a name in that list.
        Dictionary<SkillSlot, List<string>> equippedSkillsPerSlot = new Dictionary<SkillSlot, List<string>>()
        {
            { SkillSlot.Skill1, playerBalancingData.CharacterSkill1 },
            { SkillSlot.Skill2, playerBalancingData.CharacterSkill2 },
            { SkillSlot.Skill3, playerBalancingData.CharacterSkill3 },
            { SkillSlot.Ultimate, playerBalancingData.UltimateSkill }
        };

        Dictionary<SkillSlot, List<InventoryData>> playerSkillInventoryBySlot = new Dictionary<SkillSlot, List<InventoryData>>();

        string skillName = string.Empty;
        foreach (KeyValuePair<SkillSlot, List<string>> skillSlotStrings in equippedSkillsPerSlot)
        {
            // A slot with no name list still gets an empty entry, so on success the result always
            // has all four slots.
            if (skillSlotStrings.Value == null)
            {
                playerSkillInventoryBySlot.Add(skillSlotStrings.Key, new List<InventoryData>());
                continue;
            }

            // Converts each active skill's database id to its name id and keeps it when that name
            // is listed for the slot. Entries whose id converts to an empty name are skipped.
            List<InventoryData> skillSlotDataList = characterSkillData.FindAll(
                (InventoryData skillData) => !string.IsNullOrEmpty(skillName = DIContainer.BalancingProvider.DatabaseIdToNameId(skillData.Name))
                && skillSlotStrings.Value.Contains(skillName));
            
            playerSkillInventoryBySlot.Add(skillSlotStrings.Key, skillSlotDataList == null ? new List<InventoryData>() : skillSlotDataList);
        }

        return playerSkillInventoryBySlot;
    }

    public List<InventoryData> GetPassivePlayerSkills()
    {
        // Returns only skill-container entries with the PassiveSkill subtype, in container order.
        return GetInventoryByType(InventoryType.Skill).FindAll((InventoryData skillData) => skillData.Subtype == (int)InventorySubType.PassiveSkill);
    }

    public Dictionary<SpiritSlot, List<InventoryData>> GetPlayerSpirits()
    {
        Dictionary<SpiritSlot, List<InventoryData>> playerSpiritsPerSlot = new Dictionary<SpiritSlot, List<InventoryData>>();
        // Groups passive spirits by the SkillSlot in their PassiveSkillBalancingData. Slots with
        // no spirit get no key, so callers must use TryGetValue or ContainsKey.
        List<InventoryData> spiritInventory = GetInventoryByType(InventoryType.Spirit).FindAll((InventoryData skillData) => skillData.Subtype == (int)InventorySubType.PassiveSpirit);

        foreach (InventoryData spirit in spiritInventory)
        {
            // Assumes every spirit has passive skill balancing. A spirit whose name resolves to no
            // entry leaves passiveSkillBalancingData null.
            PassiveSkillBalancingData passiveSkillBalancingData = DIContainer.BalancingProvider.GetBalancingData<PassiveSkillBalancingData>(GetInventoryDataName(spirit.Name));

            List<InventoryData> spiritListBySlot;
            if (!playerSpiritsPerSlot.TryGetValue(passiveSkillBalancingData.SkillSlot, out spiritListBySlot))
            {
                spiritListBySlot = new List<InventoryData>();
                playerSpiritsPerSlot.Add(passiveSkillBalancingData.SkillSlot, spiritListBySlot);
            }

            spiritListBySlot.Add(spirit);
        }

        return playerSpiritsPerSlot;
    }

    public int GetMaxSpiritLevel()
    {
        // Returns the largest Value among all grouped spirits, or 0 when there are none or all are
        // 0.
        Dictionary<SpiritSlot, List<InventoryData>> playerPassiveSpirits = GetPlayerSpirits();
        int maxPassiveSpiritLevel = 0;
        foreach (var pair in playerPassiveSpirits)
        {
            for (int i = 0; i < pair.Value.Count; i++)
            {
                if (pair.Value[i].Value > maxPassiveSpiritLevel)
                {
                    maxPassiveSpiritLevel = pair.Value[i].Value;
                }
            }
        }
        return maxPassiveSpiritLevel;
    }

    public int GetMaxSkillLevel()
    {
        int maxSkillLevel = 0;
        // Takes the largest Value among ActiveSkill entries, and 0 when the character has none.
        List<InventoryData> playerSkills = GetInventoryByType(InventoryType.Skill).FindAll((InventoryData skillData) => skillData.Subtype == (int)InventorySubType.ActiveSkill);
        for (int i = 0; i < playerSkills.Count; i++)
        {
            if (playerSkills[i].Value > maxSkillLevel)
            {
                maxSkillLevel = playerSkills[i].Value;
            }
        }

        return maxSkillLevel;
    }

    public List<InventoryData> GetSkillsWithSlotIndex(SkillSlot skillSlot)
    {
        // GetActivePlayerSkills returns either null or all four slots. The result is the slot's
        // list when it is non-empty and empty otherwise.
        Dictionary<SkillSlot, List<InventoryData>> playerSkills = GetActivePlayerSkills();
        List<InventoryData> returnData = new List<InventoryData>();

        if (playerSkills != null && (int)skillSlot <= playerSkills.Count - 1)
        {
            if (playerSkills[skillSlot] != null && playerSkills[skillSlot].Count > 0)
            {
                returnData = playerSkills[skillSlot];
            }
        }

        return returnData;
    }

    public List<InventoryData> GetSpiritsWithIndex(SpiritSlot spiritSlot)
    {
        // Returns the slot's list only when the slot is present, non-empty and its numeric value
        // is below the number of populated slots. Otherwise it returns a new empty list.
        Dictionary<SpiritSlot, List<InventoryData>> playerSpirits = GetPlayerSpirits();
        List<InventoryData> returnData = new List<InventoryData>();

        if (playerSpirits != null && (int)spiritSlot <= playerSpirits.Count - 1 && playerSpirits.ContainsKey(spiritSlot))
        {
            if (playerSpirits[spiritSlot] != null && playerSpirits[spiritSlot].Count > 0)
            {
                returnData = playerSpirits[spiritSlot];
            }
        }

        return returnData;
    }

    /// <summary>
    /// Gets the name of the inventory data.
    /// </summary>
    /// <returns>The inventory data name.</returns>
    /// <param name="databaseID">Database ID.</param>
    public string GetInventoryDataName(int databaseID)
    {
        // Turns a lookup failure, null or empty, into an empty string after logging, so callers
        // always get a non-null name.
        string nameID = DIContainer.BalancingProvider.DatabaseIdToNameId(databaseID);
        if (string.IsNullOrEmpty(nameID))
        {
            DebugLog.Error(this.GetType(), "Couldn't load skill name from balancing with databaseID: " + databaseID);
            nameID = string.Empty;
        }
        return nameID;
    }

    #endregion

    private void LogError(string message)
    {
        // With no logger, errors are dropped silently.
        if (m_logger == null)
        {
            return;
        }
        m_logger.Error(this.GetType() + ": " + message);
    }

    #region Root Accessibility

    private Root m_root
    {
        // Reads Root.Instance on every access, so the character, stamina and registry always come
        // from the current root.
        get { return Root.Instance; }
    }

    private ResourcesUIElement m_resourcesUiElement
    {
        // Looks up the registered UI element on each access and is not cached. It yields whatever
        // the registry returns when none is registered.
        get { return m_root.Registry.GetMonoBehaviour<ResourcesUIElement>(); }
    }
    #endregion

    #region Witness

    private void SetCurrentInventoryTimestamp()
    {
        // Only changes in the five displayed containers move the timestamp. Skill, spirit,
        // currency and custom-type changes do not.
        if (m_hands.HasUnwitnessedContent || m_armors.HasUnwitnessedContent || m_jewelries.HasUnwitnessedContent || m_consumables.HasUnwitnessedContent || m_resources.HasUnwitnessedContent)
        {
            if (m_timingService == null)
            {
                m_timingService = DIContainer.TimingService;
            }
            InventoryChangeTimestamp = m_timingService.GetCurrentTimestamp();

            // Persists the timestamp as a string so that GetLastSavedInventoryTimestamp can
            // restore it on the next initial update.
            ControllerContainer.AttentionData.SetWitnessedIdent(AttentionDataType.LastInventoryChange, InventoryChangeTimestamp.ToString());
        }
    }

    private void GetLastSavedInventoryTimestamp()
    {
        List<string> lastInventoryChange = ControllerContainer.AttentionData.GetWitnessedIdentsForScreenType(AttentionDataType.LastInventoryChange);
        
        // With no saved entry the property keeps its current value, which is 0 before anything
        // sets it.
        if(lastInventoryChange != null && lastInventoryChange.Count > 0)
        {
            long lastTimestamp = 0;
            // An unparsable saved string makes TryParse write 0, so the timestamp resets to 0
            // rather than failing.
            long.TryParse(lastInventoryChange[0], out lastTimestamp);
            InventoryChangeTimestamp = lastTimestamp;
        }
    }
    #endregion

    #region Skill Stuff

    private void AddCharacterSkillsToInventory(List<InventoryData> currentInventory)
    {
        List<InventoryData> newData = new List<InventoryData>();
        // Collects every skill name listed in the four slot lists of this character's balancing,
        // then adds an ActiveSkill entry for each one that has no inventory entry with its
        // database id.
        List<string> characterSkillNames = new List<string>();

        PlayerUnitBalancingData playerBalancingData = DIContainer.BalancingProvider.GetBalancingData<PlayerUnitBalancingData>(m_characterId);
        if (playerBalancingData == null)
        {
            return;
        }

        // check for skills that don't come with server inventory
        // skillslot 1
        if (playerBalancingData.CharacterSkill1 != null && playerBalancingData.CharacterSkill1.Count > 0)
        {
            foreach (string skillName in playerBalancingData.CharacterSkill1)
            {
                characterSkillNames.Add(skillName);
            }
        }
        // skillslot 2
        if (playerBalancingData.CharacterSkill2 != null && playerBalancingData.CharacterSkill2.Count > 0)
        {
            foreach (string skillName in playerBalancingData.CharacterSkill2)
            {
                characterSkillNames.Add(skillName);
            }
        }
        // skillslot 3
        if (playerBalancingData.CharacterSkill3 != null && playerBalancingData.CharacterSkill3.Count > 0)
        {
            foreach (string skillName in playerBalancingData.CharacterSkill3)
            {
                characterSkillNames.Add(skillName);
            }
        }
        // skillslot ultimate
        if (playerBalancingData.UltimateSkill != null && playerBalancingData.UltimateSkill.Count > 0)
        {
            foreach (string skillName in playerBalancingData.UltimateSkill)
            {
                characterSkillNames.Add(skillName);
            }
        }

        foreach (string skillName in characterSkillNames)
        {
            NamesBalancingData namesBalancingData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>(skillName);
            if (namesBalancingData == null)
            {
                DebugLog.Error("Couldn't find NamesBalancingData for characterSkill: " + skillName, null);
                continue;
            }

            // Matches by database id across the whole given list, regardless of Type, so any
            // existing entry with that id blocks the addition.
            if (currentInventory.Exists(invData => invData.Name == namesBalancingData.DatabaseId))
            {
                continue;
            }
            // add skill
            InventoryData newSkillData = new InventoryData
            {
                Id = skillName,
                Name = namesBalancingData != null ? namesBalancingData.DatabaseId : 0,
                Type = (int)InventoryType.Skill,
                Subtype = (int)InventorySubType.ActiveSkill,
                Value = 1
            };
            newData.Add(newSkillData);
        }

        // When skills are missing, they are sent to the server, and the inventory blob in the
        // response replaces the local inventory. A null response or blob leaves the inventory
        // unchanged. With nothing missing, the given list is loaded directly.
        if (newData.Count > 0)
        {
            SacWebClient webClient = DIContainer.SACWebClient;

            webClient.AddLootToInventory((AddInventoryResponseDTO response) =>
            {
                if (response != null)
                {
                    // update inventory
                    List<InventoryData> newInventory = response.InventoryBlob != null ? DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob) : null;

                    if (response.InventoryBlob != null)
                    {
                        ReceiveInitialUpdate(newInventory);
                    }
                }

            }, m_characterId, newData);
        }
        else
        {
            ReceiveInitialUpdate(currentInventory);
        }
    }

    private List<InventoryData> AddSpiritsToInventory(List<InventoryData> currentInventory)
    {
        // Builds new PassiveSpirit entries, each with Value 1 and its name as Id, for every
        // passive skill balancing entry that has no inventory entry yet. It only returns them and
        // does not send or apply them.
        List<InventoryData> newData = new List<InventoryData>();
        List<string> spiritNames = new List<string>();
        List<PassiveSkillBalancingData> passiveSkillsBalancingData = DIContainer.BalancingProvider.GetBalancingDataProvider<PassiveSkillBalancingData>().GetBalancingDataList();
        if (passiveSkillsBalancingData == null)
        {
            return newData;
        }

        foreach (PassiveSkillBalancingData passiveSkillBalancingData in passiveSkillsBalancingData)
        {
            // Entries whose SkillSlot is SpiritSlot.Count are excluded from the spirits added
            // here.
            if (passiveSkillBalancingData.SkillSlot == SpiritSlot.Count)
            {
                continue;
            }

            spiritNames.Add(passiveSkillBalancingData.NameId);
        }

        foreach (string spiritName in spiritNames)
        {
            NamesBalancingData namesBalancingData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>(spiritName);
            if (namesBalancingData == null)
            {
                DebugLog.Error("Couldn't find NamesBalancingData for characterSkill: " + spiritName, null);
                continue;
            }

            if (currentInventory.Exists(invData => invData.Name == namesBalancingData.DatabaseId))
            {
                continue;
            }
            // add skill
            InventoryData newSkillData = new InventoryData
            {
                Id = spiritName,
                Name = namesBalancingData != null ? namesBalancingData.DatabaseId : 0,
                Type = (int)InventoryType.Spirit,
                Subtype = (int)InventorySubType.PassiveSpirit,
                Value = 1
            };
            newData.Add(newSkillData);
        }

        return newData;
    }

    #endregion

    #region Webclient

    private void AddToSoldList(string inventoryId, int amount)
    {
        // Keeps the first recorded amount when the same Id is sold again before a sync.
        if (!m_soldItemsCache.ContainsKey(inventoryId))
        {
            m_soldItemsCache.Add(inventoryId, amount);
        }
    }

    public void SendSoldItemsToServer(Action savingFinishedCallback)
    {
        if (m_soldItemsCache.Count > 0)
        {
            // Sends a snapshot so that items sold while the request is pending stay in the cache.
            // Only the snapshot's ids are removed when the response arrives.
            Dictionary<string, int> sentItems = new Dictionary<string, int>(m_soldItemsCache);
            DIContainer.SACWebClient.SellInventoryItems((SellInventoryItemResponseDTO result) =>
            {
                if (result != null)
                {
                    // On a non-null result, the server's inventory and character data replace the
                    // local state through Root.Instance, which may undo local temporary changes
                    // not reflected there.
                    if (result.InventoryBlob != null)
                    {
                        List<InventoryData> newInventory = DIContainer.InventoryBlobHelper.ToInventoryList(result.InventoryBlob);
                        if (newInventory != null)
                        {
                            m_root.Inventory.ReceiveInitialUpdate(newInventory);
                        }
                    }

                    if (result.Character != null)
                    {
                        m_root.Character.UpdateCharacterData(result.Character, false);
                    }
                }

                // A null result keeps the cached sales, so a later call sends them again.
                if (result != null)
                {
                    foreach (string soldId in sentItems.Keys)
                    {
                        m_soldItemsCache.Remove(soldId);
                    }
                }

                // The callback runs after every response, successful or not, and immediately when
                // there is nothing to send.
                if (savingFinishedCallback != null)
                {
                    savingFinishedCallback();
                }

            }, m_characterId, sentItems);
        }
        else // No items to save
        {
            if (savingFinishedCallback != null)
            {
                savingFinishedCallback();
            }
        }
    }

    public void SendSimpleUpdateToServer()
    {
        if (m_soldItemsCache.Count <= 0)
        {
            return;
        }

        // Sends a copy of the cache and ignores the response.
        DIContainer.SACWebClient.SellInventoryItems((SellInventoryItemResponseDTO response) =>
        {

        }, m_characterId, new Dictionary<string, int>(m_soldItemsCache));

        // Clears the cache right after sending, without waiting for the response, so these sales
        // are not sent again even if the request fails.
        m_soldItemsCache.Clear();
    }
    #endregion
}
