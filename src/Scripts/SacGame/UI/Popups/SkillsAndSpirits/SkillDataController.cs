/*
 * Works out which skills and spirits the player could upgrade now and caches the answer per
 * SkillUIState as a map from skill name id to a bool. FetchSkillUpgradeDataForAllUiStates rebuilds
 * that map when UpdateCacheValidity sees a changed soulstone stack or a changed character level.
 * Each rebuild also refreshes the public FromInventory lists. IsUpgradingPossible answers from the
 * map once it holds anything; otherwise it compares the level caps, GetUpgradeCost and inventory
 * amounts directly. Separately, the class builds a lazily filled, sorted map from each spirit
 * soulstone type to the stages whose loot can contain it, and it offers helpers that pad skill
 * lists with locked or missing entries and set spirit star sprites.
 */
using System.Collections.Generic;
using SAC.Shared;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

/// <summary>
/// No game state is held by reference; every lookup goes through Root.Instance and the DIContainer
/// services at the moment of the call.
/// </summary>
public class SkillDataController
{
    // ############################################################################
    // PUBLIC MEMBERS
    // ############################################################################

    public List<InventoryData> PassiveSkillsFromInventory;
    /// <summary>
    /// FetchSkillUpgradableData reassigns each of these lists when it fetches its state, and each
    /// stays null until that state has been fetched once.
    /// </summary>
    public Dictionary<SkillSlot, List<InventoryData>> ActiveSkillsFromInventory;
    public Dictionary<SpiritSlot, List<InventoryData>> SpiritsFromInventory;

    // ############################################################################
    // PRIVATE MEMBERS
    // ############################################################################

    private Dictionary<SkillUIState, Dictionary<string, bool>> m_areSkillsUpgradableCache = new Dictionary<SkillUIState, Dictionary<string, bool>>();
    /// <summary>
    /// m_areSkillsUpgradableCache maps each SkillUIState to name id and upgradable flag.
    /// m_isCacheValid is recomputed on every UpdateCacheValidity call rather than carried over
    /// between calls.
    /// </summary>
    private bool m_isCacheValid = false;
    /// <summary>
    /// Starts at 0, so the first validity check compares it against the real level; a difference in
    /// either direction invalidates the map.
    /// </summary>
    private int m_characterLevelAtLastUpdate = 0;

    /// <summary>
    /// Values are the last seen stack amounts of each listed soulstone subtype, all starting at 0,
    /// and UpdateCacheValidity compares live amounts against them. SkeletonSoulStone is tracked
    /// here even though IsInventorySubTypeSpiritSoulstone leaves it out.
    /// </summary>
    private readonly Dictionary<InventorySubType, int> m_lastCheckedUpgradeCosts = new Dictionary<InventorySubType, int>
    {
        {InventorySubType.SkeletonSoulStone , 0},
        {InventorySubType.SpiritResilienceSoulstone , 0},
        {InventorySubType.SpiritUltimateSoulstone , 0},
        {InventorySubType.SpiritMagicResistSoulstone , 0},
        {InventorySubType.SpiritSkillDamageSoulstone , 0},
        {InventorySubType.SpiritCritChanceSoulstone , 0},
        {InventorySubType.SpiritReducedCooldownSoulstone , 0},
        {InventorySubType.SpiritArmorRatingSoulstone , 0},
        {InventorySubType.SpiritDrFromPlayersSoulstone , 0},
        {InventorySubType.SpiritEvadeSoulstone , 0},
        {InventorySubType.SpiritLifePerKillSoulstone , 0},
        {InventorySubType.SpiritPenetrationSoulstone , 0},
        {InventorySubType.SpiritThornsSoulstone , 0}
    };

    #region Soulstone members
    /// <summary>
    /// Built lazily by IntializeSpiritSoulstoneLootCache as spirit soulstone subtype to the stages
    /// whose chests can yield it, and sorted by SortSpiritSoultstoneCache.
    /// </summary>
    private Dictionary<InventorySubType, List<StageBalancingData>> m_spiritSoulstoneLootFromStages;
    #endregion

    // ############################################################################
    // GETTERS
    // ############################################################################

    #region generic Functions
    private Root m_root
    {
        // Resolved on each access, so nothing from Root is kept between calls.
        get { return Root.Instance; }
    }

    private InventoryController m_inventoryController
    {
        get { return m_root.Inventory; }
    }
    #endregion

    #region Upgrade Cache Checking Functions
    /// <summary>
    /// Sets m_isCacheValid for the current call. It becomes false if a tracked soulstone amount or
    /// the character level changed since the last check, and true otherwise. The new value is
    /// stored, so the next call sees no change.
    /// </summary>
    private void UpdateCacheValidity()
    {
        //check for change in inventory
        foreach (var element in m_lastCheckedUpgradeCosts)
        {
            var unlockResource = m_root.Inventory.GetStackableInventoryDataBySubType(element.Key);
            // A subtype with no stack in the inventory is skipped, so losing a stack entirely does
            // not invalidate. Only the first changed amount is stored before returning. For
            // example, if two stacks change, this call records the first and the next call records
            // the second and invalidates again. Returning right after the write also stops the
            // foreach from moving on over the dictionary it just changed, and it leaves the level
            // check to the next call.
            if (unlockResource != null && m_lastCheckedUpgradeCosts[element.Key] != unlockResource.Value)
            {
                m_lastCheckedUpgradeCosts[element.Key] = unlockResource.Value;
                m_isCacheValid = false;
                return;
            }
        }

        //check for character level-up
        if (m_characterLevelAtLastUpdate != m_root.Character.GetCurrentLevel())
        {
            // A level change moves the cap that IsUpgradingPossible checks, so it invalidates the
            // map even when no resource changed.
            m_characterLevelAtLastUpdate = m_root.Character.GetCurrentLevel();
            m_isCacheValid = false;
        }
        else
        {
            //assume cache is valid
            m_isCacheValid = true;
        }
    }

    /// <summary>
    /// Rebuilds the whole upgradable map unless the validity check passes and the map already has
    /// entries. A rebuild starts from a fresh map, so entries for skills that have left the
    /// inventory disappear.
    /// </summary>
    public void FetchSkillUpgradeDataForAllUiStates()
    {
        UpdateCacheValidity();

        if (m_isCacheValid && m_areSkillsUpgradableCache != null && m_areSkillsUpgradableCache.Count > 0)
        {
            //showing cached data should be allowed
            return;
        }

        m_areSkillsUpgradableCache = new Dictionary<SkillUIState, Dictionary<string, bool>>();

        FetchSkillUpgradableData(SkillUIState.Active);
        FetchSkillUpgradableData(SkillUIState.Passive);
        FetchSkillUpgradableData(SkillUIState.Spirits);
    }

    /// <summary>
    /// Adds or updates the flags for one state without clearing it first, so a standalone call
    /// keeps names no longer in the inventory. When called from the all-states rebuild it starts
    /// from an empty map. It also replaces the matching public inventory field.
    /// </summary>
    public void FetchSkillUpgradableData(SkillUIState skillUiState)
    {
        if (!m_areSkillsUpgradableCache.ContainsKey(skillUiState))
        {
            m_areSkillsUpgradableCache.Add(skillUiState, new Dictionary<string, bool>());
        }

        Dictionary<string, bool> tabUiStateUpgradeableCache = m_areSkillsUpgradableCache[skillUiState];

        switch (skillUiState)
        {
            case SkillUIState.Active:
                ActiveSkillsFromInventory = m_root.Inventory.GetActivePlayerSkills();
                foreach (var activeSlot in ActiveSkillsFromInventory)
                {
                    foreach (var data in activeSlot.Value)
                    {
                        // Keys use the name id rather than the database id, matching how
                        // IsSkillUpgradable looks items up. Items sharing a name id share one
                        // flag, and the last one written wins.
                        string skillNameId = DIContainer.BalancingProvider.DatabaseIdToNameId(data.Name);
                        if (!tabUiStateUpgradeableCache.ContainsKey(skillNameId))
                        {
                            tabUiStateUpgradeableCache.Add(skillNameId, false);
                        }
                        // useCachedData must be false here. The state's sub-map was just added, so
                        // the outer map is non-empty, and a cached check would read this sub-map
                        // before it is filled and return false for every skill.
                        tabUiStateUpgradeableCache[skillNameId] = IsUpgradingPossible(data, false);
                    }
                }
                break;


            case SkillUIState.Passive:
                PassiveSkillsFromInventory = m_root.Inventory.GetPassivePlayerSkills();
                foreach (var data in PassiveSkillsFromInventory)
                {
                    string skillNameId = DIContainer.BalancingProvider.DatabaseIdToNameId(data.Name);
                    if (!tabUiStateUpgradeableCache.ContainsKey(skillNameId))
                    {
                        tabUiStateUpgradeableCache.Add(skillNameId, false);
                    }
                    tabUiStateUpgradeableCache[skillNameId] = IsUpgradingPossible(data, false);
                }
                break;


            case SkillUIState.Spirits:
                SpiritsFromInventory = m_root.Inventory.GetPlayerSpirits();
                foreach (var spiritSlot in SpiritsFromInventory)
                {
                    foreach (var data in spiritSlot.Value)
                    {
                        string skillNameId = DIContainer.BalancingProvider.DatabaseIdToNameId(data.Name);
                        if (!tabUiStateUpgradeableCache.ContainsKey(skillNameId))
                        {
                            tabUiStateUpgradeableCache.Add(skillNameId, false);
                        }
                        tabUiStateUpgradeableCache[skillNameId] = IsUpgradingPossible(data, false);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Runs the validity check and any rebuild first, so the flags follow the soulstone amounts and
    /// level that UpdateCacheValidity tracks. It returns true at the first upgradable entry.
    /// </summary>
    public bool AreUpgradesAvailableInUiState(SkillUIState skillUiState)
    {
        FetchSkillUpgradeDataForAllUiStates();

        foreach (var data in m_areSkillsUpgradableCache[skillUiState])
        {
            if (data.Value)
                return true;
        }

        return false;
    }

    public bool AreUpgradesInSkillUiPossible()
    {
        // Short-circuits at the first state with an upgrade. The first state call does the
        // validity check and any rebuild, and later calls repeat the check against the amounts
        // just stored.
        return AreUpgradesAvailableInUiState(SkillUIState.Active) || AreUpgradesAvailableInUiState(SkillUIState.Passive) || AreUpgradesAvailableInUiState(SkillUIState.Spirits);
    }
    #endregion

    /// <summary>
    /// Fills stars from left to right: index i gets the filled sprite while i is below spiritRank.
    /// For example, rank 3 with five images gives filled stars at 0–2 and empty ones at 3–4. A rank
    /// of 0 or less empties every star, and a rank above the array length fills them all. Null
    /// slots are skipped, and if either sprite can't be found no image is changed or activated.
    /// </summary>
    public void InitializeSpiritStars(int spiritRank, Image[] starImageComponents)
    {
        Sprite yellowStarSprite;
        if (!m_root.SpriteAssignment.TryGetSprite("Icon_Star_Small", out yellowStarSprite))
        {
            return;
        }
        Sprite emptyStarSprite;
        if (!m_root.SpriteAssignment.TryGetSprite("Icon_Star_Empty_Small", out emptyStarSprite))
        {
            return;
        }

        for (int i = 0; i < starImageComponents.Length; i++)
        {
            if (starImageComponents[i] == null)
            {
                continue;
            }

            starImageComponents[i].gameObject.SetActive(true);

            if (i <= spiritRank - 1)
            {
                starImageComponents[i].sprite = yellowStarSprite;
            }
            else
            {
                starImageComponents[i].sprite = emptyStarSprite;
            }
        }
    }

    private bool IsSkillUpgradable(InventoryData inventoryDataToCheck)
    {
        SkillUIState skillUiStateFromInventoryData;

        // Maps the item to the state whose sub-map holds it. Any non-passive skill, including the
        // SkillLockedSkill placeholders from AddLockedSkillsForSlot, is looked up under Active.
        switch ((InventoryType)inventoryDataToCheck.Type)
        {
            case InventoryType.Spirits:
                skillUiStateFromInventoryData = SkillUIState.Spirits;
                break;
            case InventoryType.Skills:
                skillUiStateFromInventoryData = inventoryDataToCheck.Subtype == (int)InventorySubType.PassiveSkill ? SkillUIState.Passive : SkillUIState.Active;
                break;
            default:
                DebugLog.Error(GetType(), "InventoryData can not be upgraded, because it's not a skill or spirit.");
                return false;
        }

        // Only the missing state is fetched, with no full rebuild and no validity check.
        if (!m_areSkillsUpgradableCache.ContainsKey(skillUiStateFromInventoryData))
        {
            FetchSkillUpgradableData(skillUiStateFromInventoryData);
        }

        bool isSkillUpgradable;
        // TryGetValue leaves isSkillUpgradable false for a name missing from the sub-map, so
        // unknown items read as not upgradable.
        m_areSkillsUpgradableCache[skillUiStateFromInventoryData].TryGetValue(DIContainer.BalancingProvider.DatabaseIdToNameId(inventoryDataToCheck.Name), out isSkillUpgradable);
        return isSkillUpgradable;
    }

    /// <summary>
    /// With useCachedData (the default) and a non-empty map it returns the cached flag. Otherwise
    /// it checks, in order, the active-skill cap, the player-level cap, and then every cost entry
    /// against the inventory.
    /// </summary>
    public bool IsUpgradingPossible(InventoryData inventoryDataToCheck, bool useCachedData = true)
    {
        // check for valid data
        if (inventoryDataToCheck == null)
        {
            return false;
        }

        // use cached (faster) check if all data is present, otherwise create the cache
        if (useCachedData && m_areSkillsUpgradableCache != null && m_areSkillsUpgradableCache.Count > 0)
        {
            return IsSkillUpgradable(inventoryDataToCheck);
        }

        //maximum level already reached
        if ((inventoryDataToCheck.Subtype == (int) InventorySubType.ActiveSkill) && (inventoryDataToCheck.Value >= 5))
        {
            return false;
        }

        //check level
        int playerLevel = m_root.Character.GetCurrentLevel();
        // Value must stay below both caps: an active skill at Value 5 or more stops here, and so
        // does any item whose Value reaches the player level. For example, Value 3 at player level
        // 3 returns false, while at level 4 it moves on to the cost check.
        if (inventoryDataToCheck.Value >= playerLevel)
            return false;

        Dictionary<InventorySubType, int> currentUpgradeCost = GetUpgradeCost(inventoryDataToCheck);

        //consumables missing, if this is null
        if (currentUpgradeCost == null || currentUpgradeCost.Count < 1)
        {
            // With no cost entries for the next level the item counts as upgradable, since no
            // resource can fall short.
            return true;
        }

        //check resources
        foreach (KeyValuePair<InventorySubType, int> upgradeCost in currentUpgradeCost)
        {
            //Soulstone and gold can not be checked.
            if (upgradeCost.Key == InventorySubType.OrbDarkSoulstone || upgradeCost.Key == InventorySubType.OrbLightSoulstone)
            {
                // Costs in OrbDarkSoulstone and OrbLightSoulstone are not compared, so a shortfall
                // in either still lets this return true.
                continue;
            }

            // The cost item is found by first narrowing the inventory to the type derived from its
            // subtype and then picking the entry with that subtype. A missing list or a missing
            // entry gives false.
            var listFilterByInventorySubType = m_root.Inventory.GetInventoryByType(DIContainer.InventoryHelper.GetInventoryTypeFromInventorySubType(upgradeCost.Key));
            if (listFilterByInventorySubType == null || listFilterByInventorySubType.Count < 1)
            {
                return false;
            }

            var dataFilterById = listFilterByInventorySubType.Find(inventoryData => inventoryData.Subtype == (int)upgradeCost.Key);

            // Any single cost not covered ends the check. For example, a cost of 10 against a
            // stack Value of 8 returns false, while 10 or more continues.
            if (dataFilterById == null || dataFilterById.Value < upgradeCost.Value)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Costs come from the UpgradeCostBalancingData keyed by the next level as a string, so Value 2
    /// reads entry "3". Spirits pick a per-spirit table by name id, and an unlisted name gives
    /// null. Passive skills use PassiveSkills. Other skills use UltimateSkill when the character's
    /// ultimate list contains the name id, and ActiveSkills otherwise.
    /// </summary>
    public Dictionary<InventorySubType, int> GetUpgradeCost(InventoryData inventoryData)
    {
        var upgradeCostBalancingData = DIContainer.BalancingProvider.GetBalancingData<UpgradeCostBalancingData>((inventoryData.Value + 1).ToString());

        string inventoryDataSkillNameId = DIContainer.BalancingProvider.DatabaseIdToNameId(inventoryData.Name);

        Dictionary<InventorySubType, int> result = null;

        if (inventoryData.Type == (int)InventoryType.Spirits)
        {
            switch (inventoryDataSkillNameId)
            {
                case BalancingSkillConstants.Names.SpiritResilience:
                    result = upgradeCostBalancingData.SpiritResilience;
                    break;
                case BalancingSkillConstants.Names.SpiritUltimate:
                    result = upgradeCostBalancingData.SpiritUltimate;
                    break;
                case BalancingSkillConstants.Names.SpiritMagicResist:
                    result = upgradeCostBalancingData.SpiritMagicResist;
                    break;
                case BalancingSkillConstants.Names.SpiritSkillDamage:
                    result = upgradeCostBalancingData.SpiritSkillDamage;
                    break;
                case BalancingSkillConstants.Names.SpiritCritChance:
                    result = upgradeCostBalancingData.SpiritCritChance;
                    break;
                case BalancingSkillConstants.Names.SpiritReducedCooldown:
                    result = upgradeCostBalancingData.SpiritReducedCooldown;
                    break;
                case BalancingSkillConstants.Names.SpiritArmorRating:
                    result = upgradeCostBalancingData.SpiritArmorRating;
                    break;
                case BalancingSkillConstants.Names.SpiritDRfromPlayers:
                    result = upgradeCostBalancingData.SpiritDRfromPlayers;
                    break;
                case BalancingSkillConstants.Names.SpiritEvade:
                    result = upgradeCostBalancingData.SpiritEvade;
                    break;
                case BalancingSkillConstants.Names.SpiritLifePerKill:
                    result = upgradeCostBalancingData.SpiritLifePerKill;
                    break;
                case BalancingSkillConstants.Names.SpiritPenetration:
                    result = upgradeCostBalancingData.SpiritPenetration;
                    break;
                case BalancingSkillConstants.Names.SpiritThorns:
                    result = upgradeCostBalancingData.SpiritThorns;
                    break;
            }
        }
        else
        {
            if (inventoryData.Subtype == (int) InventorySubType.PassiveSkill)
            {
                result = upgradeCostBalancingData.PassiveSkills;
            }
            else
            {
                PlayerUnitBalancingData playerUnitBalancingData = m_root.Character.GetPlayerUnitBalancingData();
                result = playerUnitBalancingData.UltimateSkill.Contains(inventoryDataSkillNameId)
                    ? upgradeCostBalancingData.UltimateSkill : upgradeCostBalancingData.ActiveSkills;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the stack amount of the spirit soulstone named by an InventorySubType member name,
    /// or 0 when the player has no such stack.
    /// </summary>
    public int GetSpiritSoulstoneAmountFromInventory(string spiritSoulstoneName)
    {
        int resourceAmount = 0;
        // The string is converted with case-sensitive Enum.Parse, so it has to spell an
        // InventorySubType member exactly.
        InventorySubType spiritSoulstoneSubType = (InventorySubType)System.Enum.Parse(typeof(InventorySubType), spiritSoulstoneName);
        List<InventoryData> spirInventoryList = m_inventoryController.GetInventoryByType(InventoryType.SpiritSoulstone);

        if (spirInventoryList != null && spirInventoryList.Count > 0)
        {
            InventoryData spiritSoulstone = spirInventoryList.Find(inventoryData => inventoryData.Subtype == (int)spiritSoulstoneSubType);
            if (spiritSoulstone != null)
            {
                resourceAmount = spiritSoulstone.Value;
            }
        }

        return resourceAmount;
    }

    #region Soulstone Functions
    /// <summary>
    /// Builds the loot map on first use, and again on any call while it is empty. With a non-empty
    /// map, TryGetValue sets result to null for a subtype no stage yields. So callers get null in
    /// that case, but an empty list when the map itself is empty.
    /// </summary>
    public List<StageBalancingData> GetSpiritSoulstoneLootStageBalancingDatas(InventorySubType spiritSoulstoneSubType)
    {
        if (m_spiritSoulstoneLootFromStages == null || m_spiritSoulstoneLootFromStages.Count < 1)
        {
            m_spiritSoulstoneLootFromStages = new Dictionary<InventorySubType, List<StageBalancingData>>();
            IntializeSpiritSoulstoneLootCache();
        }

        var result = new List<StageBalancingData>();

        if (m_spiritSoulstoneLootFromStages != null && m_spiritSoulstoneLootFromStages.Count > 0)
        {
            m_spiritSoulstoneLootFromStages.TryGetValue(spiritSoulstoneSubType, out result);
        }

        return result;
    }

    /// <summary>
    /// For each stage, gathers the fixed chest ids and the variable chest keys and asks LootService
    /// what those chests can give for the current character and inventory. The stage is then
    /// recorded once under each spirit soulstone subtype among the results. The map reflects the
    /// character and inventory as they were at build time, because it isn't rebuilt while
    /// non-empty.
    /// </summary>
    private void IntializeSpiritSoulstoneLootCache()
    {
        List<StageBalancingData> stageBalancingDataList = DIContainer.BalancingProvider.GetBalancingDataProvider<StageBalancingData>().GetBalancingDataList();

        for (int i = 0; i < stageBalancingDataList.Count; i++)
        {
            List<string> lootChestIDs = new List<string>();

            if (stageBalancingDataList[i].FixedChest != null)
            {
                lootChestIDs.AddRange(stageBalancingDataList[i].FixedChest);
            }

            if (stageBalancingDataList[i].VariableChest != null)
            {
                lootChestIDs.AddRange(stageBalancingDataList[i].VariableChest.Keys);
            }

            List<LootBalancingData> stageLoot = DIContainer.LootService.GetLootFromChests(lootChestIDs, m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted());
            for (int j = 0; j < stageLoot.Count; j++)
            {
                InventorySubType invSubType = stageLoot[j].InventorySubType;

                if (IsInventorySubTypeSpiritSoulstone(invSubType))
                {
                    // The Contains check stops a stage from being listed twice when several loot
                    // entries of one stage give the same soulstone.
                    if (m_spiritSoulstoneLootFromStages.ContainsKey(invSubType) && !m_spiritSoulstoneLootFromStages[invSubType].Contains(stageBalancingDataList[i]))
                    {
                        m_spiritSoulstoneLootFromStages[invSubType].Add(stageBalancingDataList[i]);
                    }
                    else if (!m_spiritSoulstoneLootFromStages.ContainsKey(invSubType))
                    {
                        m_spiritSoulstoneLootFromStages.Add(invSubType, new List<StageBalancingData>() { stageBalancingDataList[i] });
                    }
                }
            }
        }

        // Sorting happens once per build, so the unlock order stays fixed until the map is
        // rebuilt.
        SortSpiritSoultstoneCache(ref m_spiritSoulstoneLootFromStages);
    }

    /// <summary>
    /// Sorts every list in the m_spiritSoulstoneLootFromStages field: unlocked stages come first,
    /// then the lists are ordered by difficulty, chapter and stage number, each ascending.
    /// </summary>
    private void SortSpiritSoultstoneCache(ref Dictionary<InventorySubType, List<StageBalancingData>> spiritSoulstoneCache)
    {
        foreach (List<StageBalancingData> stageDataList in m_spiritSoulstoneLootFromStages.Values)
        {
            stageDataList.Sort((stageBalancingData1, stageBalancingData2) =>
            {
                int sortResult = 0;

                // bool.CompareTo ranks true above false, so negating it puts unlocked stages ahead
                // of locked ones. For example, unlocked against locked gives -(1) = -1, so the
                // unlocked stage comes first whatever its difficulty.
                int isUnlocked = -ControllerContainer.StageData.IsStageUnlocked(stageBalancingData1).CompareTo(ControllerContainer.StageData.IsStageUnlocked(stageBalancingData2));
                if (isUnlocked != 0)
                {
                    sortResult = isUnlocked;
                }
                else
                {
                    int difficultyResult = stageBalancingData1.Difficulty.CompareTo(stageBalancingData2.Difficulty);
                    if (difficultyResult != 0)
                    {
                        sortResult = difficultyResult;
                    }
                    else
                    {
                        int chapterResult = stageBalancingData1.Chapter.CompareTo(stageBalancingData2.Chapter);
                        if (chapterResult != 0)
                        {
                            sortResult = chapterResult;
                        }
                        else
                        {
                            sortResult = ControllerContainer.StageData.GetStageNumber(stageBalancingData1).CompareTo(ControllerContainer.StageData.GetStageNumber(stageBalancingData2));
                        }
                    }
                }

                return sortResult;
            });
        }
    }

    private bool IsInventorySubTypeSpiritSoulstone(InventorySubType inventorySubType)
    {
        // Lists the twelve spirit soulstone subtypes; SkeletonSoulStone is not among them, so it
        // never enters the loot map.
        return inventorySubType == InventorySubType.SpiritArmorRatingSoulstone
               || inventorySubType == InventorySubType.SpiritCritChanceSoulstone
               || inventorySubType == InventorySubType.SpiritDrFromPlayersSoulstone
               || inventorySubType == InventorySubType.SpiritEvadeSoulstone
               || inventorySubType == InventorySubType.SpiritLifePerKillSoulstone
               || inventorySubType == InventorySubType.SpiritMagicResistSoulstone
               || inventorySubType == InventorySubType.SpiritPenetrationSoulstone
               || inventorySubType == InventorySubType.SpiritReducedCooldownSoulstone
               || inventorySubType == InventorySubType.SpiritResilienceSoulstone
               || inventorySubType == InventorySubType.SpiritSkillDamageSoulstone
               || inventorySubType == InventorySubType.SpiritThornsSoulstone
               || inventorySubType == InventorySubType.SpiritUltimateSoulstone;
    }
    #endregion

    #region skillsUi related functions
    /// <summary>
    /// Adds all passive skills from to unlocked skils from the inventory
    /// Additionaly the list gets sorted by unlock Level
    /// </summary>
    public List<InventoryData> AddMissingPassiveData(List<InventoryData> passiveSkillsFromInventory, List<InventoryData> passiveSkillBalancingToAdd)
    {
        // Appends each balancing entry whose Name is absent from passiveSkillsFromInventory,
        // changing the passed list in place and returning it.
        foreach (InventoryData passiveSkillData in passiveSkillBalancingToAdd)
        {
            if (!passiveSkillsFromInventory.Exists(passiveSkill => passiveSkill.Name == passiveSkillData.Name))
            {
                passiveSkillsFromInventory.Add(passiveSkillData);
            }
        }

        int maxLevel = m_root.Character.MaxLevel;

        // The sort acts on the PassiveSkillsFromInventory field, not on the parameter, and orders
        // entries by the unlock level of each name id.
        PassiveSkillsFromInventory
            .Sort((left, right) =>
                {
                    int leftUnlock = DIContainer.BalancingProvider.GetSkillUnlockLevel(
                        DIContainer.BalancingProvider.DatabaseIdToNameId(left.Name)
                        );

                    int rightUnlock = DIContainer.BalancingProvider.GetSkillUnlockLevel(
                        DIContainer.BalancingProvider.DatabaseIdToNameId(right.Name)
                        );

                    //Note: we compensate for negative unlock levels (balancing hack)
                    if (leftUnlock < 0)
                    {
                        // Negative unlock levels are moved past every regular one. With maxLevel
                        // 50, an unlock of -2 becomes 52 and sorts after a level-50 unlock.
                        leftUnlock = maxLevel - leftUnlock;
                    }

                    if (rightUnlock < 0)
                    {
                        rightUnlock = maxLevel - rightUnlock;
                    }

                    return leftUnlock.CompareTo(rightUnlock);
                }
            );

        return passiveSkillsFromInventory;
    }

    /// <summary>
    /// if not all skills are unlocked, the skills that where locked get addet to the skill list for the slot
    /// </summary>
    public List<InventoryData> AddLockedSkillsForSlot(SkillSlot skillSlot, ref List<InventoryData> unlockedSkillData)
    {
        // Adds a placeholder for every valid skill of the slot whose database id isn't in the list
        // yet. The passed list is changed in place and also returned.
        List<string> validSkillsForSlot = GetValidSkillNamesForSlot(skillSlot);

        if (validSkillsForSlot != null && validSkillsForSlot.Count > 0)
        {
            for (int i = 0; i < validSkillsForSlot.Count; i++)
            {
                int dataBaseId = DIContainer.BalancingProvider.NameIdToDatabaseId(validSkillsForSlot[i]);

                if (!unlockedSkillData.Exists(skillData => skillData.Name == dataBaseId))
                {
                    // Placeholders carry Id "locked", Subtype SkillLockedSkill and Value 0.
                    // Matching is by Name, so a second call adds no duplicates.
                    unlockedSkillData.Add(new InventoryData()
                        {
                            Value = 0,
                            FusionXp = 0,
                            Id = "locked",
                            Name = dataBaseId,
                            Subtype = (int) InventorySubType.SkillLockedSkill,
                            Type = (int) InventoryType.Skills
                        });
                }
            }
        }
        else
        {
            // Reached when the slot has no skill list, including slots GetValidSkillNamesForSlot
            // doesn't map; the list comes back unchanged.
            DebugLog.Error(GetType(), string.Format("Couldn't add locked skills to current skill-list in skillslot: '{0}'", skillSlot.ToString()));
        }

        return unlockedSkillData;
    }

    /// <summary>
    /// Only UltimateSlot and SkillSlot1 to SkillSlot3 are mapped to the character's balancing
    /// lists; any other slot yields null.
    /// </summary>
    private List<string> GetValidSkillNamesForSlot(SkillSlot skillSlot)
    {
        PlayerUnitBalancingData playerUnitBalancingData = m_root.Character.GetPlayerUnitBalancingData();

        List<string> validSkillIds = null;
        switch (skillSlot)
        {
            case SkillSlot.UltimateSlot:
                validSkillIds = playerUnitBalancingData.UltimateSkill;
                break;
            case SkillSlot.SkillSlot1:
                validSkillIds = playerUnitBalancingData.CharacterSkill1;
                break;
            case SkillSlot.SkillSlot2:
                validSkillIds = playerUnitBalancingData.CharacterSkill2;
                break;
            case SkillSlot.SkillSlot3:
                validSkillIds = playerUnitBalancingData.CharacterSkill3;
                break;
        }

        return validSkillIds;
    }

    #endregion
}
