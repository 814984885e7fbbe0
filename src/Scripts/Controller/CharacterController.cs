/*
 * Holds the player's character record and answers game-wide questions about it: level and
 * experience, equipped items, skills and spirits, shop purchase history, campaign and story
 * progress, and whether the app-rating popup may show. Both constructors first build a level-keyed
 * progress table and the maximum level from the balancing provider. Character data then arrives
 * through Init, UpdateCharacterData or a generated dummy, and most queries go through the
 * InventoryController, which must be set by the second constructor or by SetInventoryController
 * before inventory or update methods run. The equip methods change the equipped dictionaries in
 * place and clear a verified flag. SendCharacterEquipmentToServer pushes those dictionaries
 * through the web client and sets the flag again.
 */
using Assets.Scripts.Infrastructure;
using Chimera.Library.Components.Interfaces;
using SAC.Shared;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using SAC.Shared.Services.UnitAttributeSystem;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterController
{
    /// <summary>
    /// Key of the global balancing entry whose StringValue is the base stage name;
    /// CompletedCampaign appends "_" and a difficulty name to it to get the stage to check.
    /// </summary>
    private const string GLOBAL_BALANCING_CAMPAIGN_CHAPTER_1_STAGE_NAME_ID = "CampaignCompletionBaseStageNameId";

    /// <summary>
    /// Keys of global balancing entries read by IsRatingPopupDisplayValid: a minimum level for the
    /// first prompt, one for the second, and a delay.
    /// </summary>
    private const string RATING_POP_UP_FIRST_TIME = "RatingMinLevelFirstTry";

    private const string RATING_POP_UP_SECOND_TIME = "RatingMinLevelSecondTry";

    /// <summary>
    /// Its NumberValue is multiplied by 60 before it is added to the last reminder timestamp.
    /// </summary>
    private const string RATING_TIME_DELAY = "RatingTimeDelay";

    private CharacterData m_characterData;

    /// <summary>
    /// -1 means not loaded yet, and MaxLevel reloads balancing while it stays negative. If there is
    /// no CharacterMaxLevel entry it remains -1, and every MaxLevel read reloads the whole progress
    /// table.
    /// </summary>
    private int m_maxLevel = -1;

    private int m_availablePassiveSkillPoints;

    /// <summary>
    /// Keyed by the level parsed from each entry's NameId. GetExperienceToNextLevel reads the entry
    /// for the level above the current one.
    /// </summary>
    private Dictionary<int, UserProgressBalancingData> m_userProgressBalangingData;

    /// <summary>
    /// True when there are no local equipment edits that still need sending. Equip and unequip
    /// calls clear it, and SendCharacterEquipmentToServer sets it back before sending.
    /// </summary>
    private bool m_areChangesVeryfied = true;

    private InventoryController m_inventoryController;

    private string m_accountId;

    private SacWebClient m_webClient;

    private Action<bool, List<InventoryData>> m_onInitFinishCallback;

    /// <summary>
    /// Account-backed setup: no inventory controller and no character data are set here, so Init
    /// and then SetInventoryController must run before anything reads the inventory or the
    /// character.
    /// </summary>
    public CharacterController(string accountId, Action<bool, List<InventoryData>> onInitFinishCallback)
    {
        m_accountId = accountId;
        m_webClient = DIContainer.SACWebClient;
        m_onInitFinishCallback = onInitFinishCallback;

        LoadBalancingData();
    }

    /// <summary>
    /// Setup for a generated character that is not tied to an account. m_accountId stays null, so
    /// SendCharacterEquipmentToServer only marks changes as verified and runs its callback.
    /// </summary>
    public CharacterController(string characterId, InventoryController inventoryController)
    {
        m_inventoryController = inventoryController;
        LoadBalancingData();
        m_characterData = GetDummyCharacterData(characterId);
    }

    public int MaxLevel
    {
        get
        {
            // Lazy reload for the case where balancing was not available when the constructor ran.
            if (m_maxLevel < 0)
            {
                LoadBalancingData();
            }

            return m_maxLevel;
        }
    }

    public bool AreChangesVerified
    {
        get { return m_areChangesVeryfied; }
    }

    private Root m_root
    {
        get { return Root.Instance; }
    }


    /// <summary>
    /// The callback fires only when the data is non-null and a callback was given, which only the
    /// account constructor provides; it always reports success. Returns this so construction and
    /// Init can be chained.
    /// </summary>
    public CharacterController Init(CharacterData characterData)
    {
        m_characterData = characterData;
        if (m_characterData != null && m_onInitFinishCallback != null)
            m_onInitFinishCallback(true, m_characterData.Inventory);

        return this;
    }

    public void SetInventoryController(InventoryController inventoryController)
    {
        m_inventoryController = inventoryController;
        // Replaces whatever inventory list the character data carried with the controller's
        // unsorted list, so Init must have supplied data first.
        m_characterData.Inventory = m_inventoryController.GetAllDataUnsorted();
    }

    public CharacterData GetFullCharacterData()
    {
        return m_characterData;
    }

    /// <summary>
    /// Falls back to the stored character when no data is passed. Null collections become empty
    /// ones so the setup element always receives instances; a new attribute system is built on
    /// every call.
    /// </summary>
    public UnitAttributeSystem GetCharacterAttributeSystem(CharacterData characterData = null)
    {
        if(characterData == null)
            characterData = GetFullCharacterData();

        var setupElement = new CharacterSetupElement(
                characterData.CharacterId,
                characterData.Level,
                characterData.EquippedItems ?? new Dictionary<InventorySubType, String>(),
                characterData.EquippedSkills ?? new Dictionary<SkillSlot, String>(),
                characterData.EquippedSpirits ?? new Dictionary<SpiritSlot, String>(),
                characterData.Inventory ?? new List<InventoryData>(),
                false);

        return new UnitAttributeSystem(setupElement, DIContainer.BalancingProvider, DIContainer.Logger);
    }

    public int GetCombatPower(CharacterData characterData = null)
    {
        int combatPower = 0;
        // Builds a fresh attribute system each time, so repeated calls recompute everything.
        var attributeSystem = GetCharacterAttributeSystem(characterData ?? m_characterData);
        if(attributeSystem != null)
            combatPower = attributeSystem.GetCombatPower();
        return combatPower;
    }

    /// <summary>
    /// All four outputs start at zero. Armor and magic resist use the uncapped value, while attack
    /// power and health use GetAttributeValue.
    /// </summary>
    public void GetCharacterMainAttributes(CharacterData characterData, out float attackPower, out float health, out float armor, out float magicResistence)
    {
        characterData = characterData ?? m_characterData;
        var attributeSystem = GetCharacterAttributeSystem(characterData);

        attackPower = 0;
        health = 0;
        armor = 0;
        magicResistence = 0;

        if (attributeSystem != null)
        {
            attackPower = attributeSystem.AttackPower.GetAttributeValue();
            health = attributeSystem.Health.GetAttributeValue();
            armor = attributeSystem.Armor.GetAttributeValueWithoutCap();
            magicResistence = attributeSystem.MagicResist.GetAttributeValueWithoutCap();
        }
    }

    public void UpdateCharacterData(CharacterData updatedCharacter, bool updateRanks = false)
    {
        // Must run before m_characterData is replaced, because it compares the incoming level
        // against the old one.
        CheckCharacterLevelUp(updatedCharacter);

        // A new record is built, but the collections of updatedCharacter are assigned by
        // reference, so they are shared with the caller. The three ranks and CreationTime are
        // carried over from the previous record, which must therefore be non-null.
        m_characterData = new CharacterData
        {
            ActiveMissions = updatedCharacter.ActiveMissions,
            ChampionLevel = updatedCharacter.ChampionLevel,
            CharacterId = updatedCharacter.CharacterId,
            CharacterStatsData = updatedCharacter.CharacterStatsData,
            EquippedItems = updatedCharacter.EquippedItems,
            EquippedSkills = updatedCharacter.EquippedSkills,
            EquippedSpirits = updatedCharacter.EquippedSpirits,
            Inventory = updatedCharacter.Inventory,
            LastInventoryId = updatedCharacter.LastInventoryId,
            Level = updatedCharacter.Level,
            ProgressIdentsConfirmed = updatedCharacter.ProgressIdentsConfirmed,
            ProgressIdentsUnconfirmed = updatedCharacter.ProgressIdentsUnconfirmed,
            Timers = updatedCharacter.Timers,
            UnlockedFeatures = updatedCharacter.UnlockedFeatures,
            PvpRank = m_characterData.PvpRank,
            MasteryRank = m_characterData.MasteryRank,
            PowerRank = m_characterData.PowerRank,
            CreationTime = m_characterData.CreationTime
        };

        // Ranks are only taken from the update when asked for, and only then does the PvP rank
        // event fire, with the rank cast to int.
        if (updateRanks)
        {
            m_characterData.MasteryRank = updatedCharacter.MasteryRank;
            m_characterData.PowerRank = updatedCharacter.PowerRank;
            m_characterData.PvpRank = updatedCharacter.PvpRank;
            if (ControllerContainer.EventRegistry.OnUpdatePvPRank != null)
                ControllerContainer.EventRegistry.OnUpdatePvPRank((int)m_characterData.PvpRank);
        }

        // Null collections are replaced so later Add, TryGetValue and ContainsKey calls on them do
        // not fail.
        if (m_characterData.EquippedItems == null)
            m_characterData.EquippedItems = new Dictionary<InventorySubType, string>();
        if (m_characterData.EquippedSkills == null)
            m_characterData.EquippedSkills = new Dictionary<SkillSlot, string>();
        if (m_characterData.EquippedSpirits == null)
            m_characterData.EquippedSpirits = new Dictionary<SpiritSlot, string>();
        if (m_characterData.ProgressIdentsConfirmed == null)
            m_characterData.ProgressIdentsConfirmed = new List<string>();
        if (m_characterData.ProgressIdentsUnconfirmed == null)
            m_characterData.ProgressIdentsUnconfirmed = new List<string>();

        // The inventory always comes from the controller rather than from updatedCharacter, which
        // overwrites the list assigned above; the controller must be set.
        m_characterData.Inventory = m_inventoryController.GetAllDataUnsorted();
    }

    /// <summary>
    /// Events fire once per update, not once per level gained. For example, going from level 5 to 8
    /// raises OnLevelUp once and OnLevelReached(8) once. An equal or lower level raises nothing.
    /// </summary>
    private void CheckCharacterLevelUp(CharacterData updatedCharacter)
    {
        int levelDifference = updatedCharacter.Level - m_characterData.Level;
        if (levelDifference > 0)
        {
            if (ControllerContainer.EventRegistry.OnLevelUp != null)
                ControllerContainer.EventRegistry.OnLevelUp();
            
            if (ControllerContainer.EventRegistry.OnLevelReached != null)
                ControllerContainer.EventRegistry.OnLevelReached(updatedCharacter.Level);
        }
    }

    public void UpdateExpedition(ExpeditionData expeditionData)
    {
        // Writes into the CharacterStatsData object shared with the stored record, which must not
        // be null.
        m_characterData.CharacterStatsData.CurrentExpedition = expeditionData;
    }

    public string GetCharacterName()
    {
        // The CharacterId doubles as the display name; the result is empty when no data has been
        // loaded yet.
        return m_characterData != null ? m_characterData.CharacterId : String.Empty;
    }

    public float GetExperience()
    {
        // Takes the first inventory entry of subtype Experience, whose Value holds the amount. A
        // missing entry logs an error and yields 0.
        InventoryData inventoryData = m_inventoryController
            .GetAllDataUnsorted()
            .Find(invData => invData.Subtype == (int)InventorySubType.Experience);

        if (inventoryData != null)
        {
            return inventoryData.Value;
        }
        else
        {
            DebugLog.Error(GetType(), "No Experience found in the Inventory!");
            return 0;
        }
    }

    public PlayerUnitBalancingData GetPlayerUnitBalancingData()
    {
        PlayerUnitBalancingData result = DIContainer.BalancingProvider.GetBalancingData<PlayerUnitBalancingData>(m_characterData.CharacterId);
        
        return result;
    }

    public float GetChampionExperience()
    {
        // Same lookup as GetExperience, but for the ChampionExperience subtype.
        InventoryData inventoryData = m_inventoryController
            .GetAllDataUnsorted()
            .Find(invData => invData.Subtype == (int)InventorySubType.ChampionExperience);

        if (inventoryData != null)
        {
            return inventoryData.Value;
        }
        else
        {
            DebugLog.Error(GetType(), "No Experience found in the Inventory!");
            return 0;
        }
    }

    public int GetCurrentLevel()
    {
        // 0 before any character data exists, which keeps the rating level checks from failing
        // early.
        return m_characterData != null ? m_characterData.Level : 0;
    }

    public int GetCurrentChampionLevel()
    {
        return m_characterData.ChampionLevel;
    }

    /// <summary>
    /// At max level, progression switches to champion levels. For example, with ChampionLevel 2 it
    /// reads entry 3's ChampionXP; below max at level 4 it reads entry 5's CharacterXP. A missing
    /// entry logs an error and returns -1.
    /// </summary>
    public int GetExperienceToNextLevel()
    {
        UserProgressBalancingData balancingData;
        if (IsMaxLevel())
        {
            if (m_userProgressBalangingData.TryGetValue(m_characterData.ChampionLevel + 1, out balancingData))
            {
                return (int)balancingData.ChampionXP;
            }
        }
        else
        {
            if (m_userProgressBalangingData.TryGetValue(m_characterData.Level + 1, out balancingData))
            {
                return (int)balancingData.CharacterXP;
            }
        }
        DebugLog.Error(GetType(), "No user progress balancing found for user level " + m_characterData.Level);
        return -1;
    }

    public bool IsMaxLevel()
    {
        // Exact comparison, so it stays false while MaxLevel is -1 or if Level ever exceeds it.
        return m_characterData.Level == MaxLevel;
    }

    public List<FeatureType> GetUnlockedFeatures()
    {
        return m_characterData.UnlockedFeatures;
    }

    /// <summary>
    /// Returns null when nothing is equipped in that subtype. It also returns null, after logging,
    /// when the equipped ident is not found in the full unsorted inventory.
    /// </summary>
    public InventoryData GetEquippedInventory(InventorySubType inventorySubtype)
    {
        string equippedInventoryIdent;
        if (m_characterData.EquippedItems.TryGetValue(inventorySubtype, out equippedInventoryIdent))
        {
            InventoryData inventoryData = m_inventoryController.GetAllDataUnsorted().Find(
                invData => invData.Id == equippedInventoryIdent);

            if (inventoryData == null)
            {
                DebugLog.Error(GetType(), "There is an item equipped that doesn't exist in the inventory!");
            }

            return inventoryData;
        }
        return null;
    }

    /// <summary>
    /// Null or empty skill maps return null at once. Otherwise the ident is searched only among
    /// ActiveSkill inventory entries.
    /// </summary>
    public InventoryData GetEquippedSkill(SkillSlot skillSlot)
    {
        string equippedSkillIdent;

        if(m_characterData.EquippedSkills == null)
        {
            return null;
        }
        if (m_characterData.EquippedSkills.Count < 1)
        {
            return null;
        }

        if (m_characterData.EquippedSkills.TryGetValue(skillSlot, out equippedSkillIdent))
        {
            InventoryData inventoryData = m_inventoryController.GetInventoryByType(InventoryType.ActiveSkill).Find(
                invData => invData.Id == equippedSkillIdent);

            if (inventoryData == null)
            {
                DebugLog.Error(GetType(), "There is a skill equipped that doesn't exist in the inventory!");
            }

            return inventoryData;
        }
        return null;
    }

    /// <summary>
    /// Same pattern as GetEquippedSkill, but the ident is searched only among Spirit inventory
    /// entries.
    /// </summary>
    public InventoryData GetEquippedSpirit(SpiritSlot spiritSlot)
    {
        string equippedSpiritIdent;

        if (m_characterData.EquippedSpirits == null)
        {
            return null;
        }
        if (m_characterData.EquippedSpirits.Count < 1)
        {
            return null;
        }

        if (m_characterData.EquippedSpirits.TryGetValue(spiritSlot, out equippedSpiritIdent))
        {
            InventoryData inventoryData = m_inventoryController.GetInventoryByType(InventoryType.Spirit).Find(
                invData => invData.Id == equippedSpiritIdent);

            if (inventoryData == null)
            {
                DebugLog.Error(GetType(), "There is a spirit equipped that doesn't exist in the inventory!");
            }

            return inventoryData;
        }
        return null;
    }

    public string GetEquippedWeaponSkill()
    {
        string WeaponSkill = string.Empty;

        InventoryData weapon = GetEquippedInventory(InventorySubType.Weapon);
        // WeaponSkill holds a database id; values of 0 or less give an empty string, and positive
        // ids are mapped to a name id.
        if (weapon != null && weapon.WeaponSkill > 0)
        {
            WeaponSkill = DIContainer.BalancingProvider.DatabaseIdToNameId(weapon.WeaponSkill);
        }

        return WeaponSkill;
    }

    public void SetProgressIdentConfirmed(String ident)
    {
    }

    public List<String> GetNewProgressIdents()
    {
        // Returns a copy, so callers can change the list without touching the stored one.
        return new List<String>(m_characterData.ProgressIdentsUnconfirmed);
    }

    public long GetLastTimeItemBought(string itemId)
    {
        KeyValuePair<int, long> keyValuePair;
        // BoughtShopOffer maps an item id to a pair whose Value is read here as the time and whose
        // Key is read as the count by GetCountItemBought. Every level is null-checked, so missing
        // data also returns 0.
        if (m_characterData != null && m_characterData.CharacterStatsData != null && m_characterData.CharacterStatsData.BoughtShopOffer != null && m_characterData.CharacterStatsData.BoughtShopOffer.TryGetValue(itemId, out keyValuePair))
        {
            return keyValuePair.Value;
        }
        // never bought
        return 0;
    }

    public int GetCountItemBought(string itemId)
    {
        KeyValuePair<int, long> keyValuePair;
        // Unlike GetLastTimeItemBought, this path expects the character data, its stats and
        // BoughtShopOffer to be non-null.
        if (m_characterData.CharacterStatsData.BoughtShopOffer.TryGetValue(itemId, out keyValuePair))
        {
            return keyValuePair.Key;
        }
        return 0;
    }

    public void UpdateTimers(Dictionary<TimerType, long> updatedTimers)
    {
        // Null or empty input changes nothing. Timers absent from the update keep their current
        // values.
        if (updatedTimers == null || updatedTimers.Count < 1)
        {
            return;
        }
        // there can be new timers from the server, which will be removed. 
        // therefore we must loop through the updated ones and overwrite the old
        foreach (var timerEntry in updatedTimers)
        {
            if (m_characterData.Timers.ContainsKey(timerEntry.Key))
            {
                m_characterData.Timers[timerEntry.Key] = timerEntry.Value;
            }
        }
    }

    /// <summary>
    /// Returns the max. capacity of the inventory displayed in the UI
    /// </summary>
    public int GetInventoryCapacity()
    {
        // Capacity is the Value of the InventorySlot stack plus the VIP tier's InventoryUnlocks.
        // For example, 30 slots with 5 VIP unlocks gives 35. Without a VIP tier, 0 is added.
        InventoryData inventoryData = m_inventoryController.GetStackableInventoryDataBySubType(InventorySubType.InventorySlot);

        if (inventoryData == null)
        {
            DebugLog.Error("No InventoryData with InventorySubType.InventorySlot found in the Inventory!");
            return 0;
        }

        int inventoryCapacity = inventoryData.Value;
        VIPBalancingData vipBalancingData = ControllerContainer.Account.GetCurrentVipBalancingData();
        int vipInventorySlots = vipBalancingData == null ? 0 : vipBalancingData.InventoryUnlocks;

        return inventoryCapacity + vipInventorySlots;
    }


    /// <summary>
    /// Returns the available space left in the inventory displayed in the UI
    /// </summary>
    public int GetFreeInventoryCapacity()
    {
        int inventoryCapacity = GetInventoryCapacity();
        int count = m_inventoryController.GetDisplayedInventoryCount();

        // Clamped so an over-full inventory reports 0. For example, capacity 35 with 40 displayed
        // items gives 0, not -5.
        int freeSpace = Mathf.Max(inventoryCapacity - count, 0);
        return freeSpace;
    }

    /// <summary>
    /// counts the equipped items of the character that have a specific rarity
    /// </summary>
    public int GetNumberOfEquippedItemsWithRarity(ItemRarity rarity)
    {
        int itemsOfRarityEquipped = 0;
        // Walks every subtype value numerically from Weapon through AmuletLevel5 inclusive, so it
        // depends on the enum's order. Each slot adds at most 1.
        for (int type = (int)InventorySubType.Weapon; type <= (int)InventorySubType.AmuletLevel5; type++)
        {
            itemsOfRarityEquipped += IsItemOfRarityEuipped(rarity, (InventorySubType)type) ? 1 : 0;
        }

        return itemsOfRarityEquipped;
    }

    private bool IsItemOfRarityEuipped(ItemRarity rarity, InventorySubType itemType)
    {
        InventoryData item = GetEquippedInventory(itemType);
        if (item == null)
        {
            return false;
        }
        // An item's Name holds a database id. It is mapped to a name id to find the
        // EquipmentBalancingData, and any missing step counts as not matching.
        string nameID = DIContainer.BalancingProvider.DatabaseIdToNameId(item.Name);
        if (string.IsNullOrEmpty(nameID))
        {
            return false;
        }
        EquipmentBalancingData eqData;
        if (DIContainer.BalancingProvider.TryGetBalancingData(nameID, out eqData))
        {
            return eqData.Rarity == (int)rarity;
        }
        return false;
    }

    /// <summary>
    /// Returns 0 when there is no map progress. Otherwise it scans every stage for at least one
    /// difficulty with a star.
    /// </summary>
    public int GetLastCompletedChapter()
    {
        Dictionary<string, StageStatsData> progressDictionary = m_characterData.CharacterStatsData.MapProgress;

        if (progressDictionary == null)
            return 0;

        int chapterScore = 0;

        foreach (KeyValuePair<string, StageStatsData> stageSatsKeyValuePair in progressDictionary)
        {
            bool doRightValuesExist = false;
            StageStatsData stageStatsData = stageSatsKeyValuePair.Value;
            if (stageStatsData == null || stageStatsData.StarsByChapterDifficulty == null)
            {
                continue;
            }

            // A stage counts as soon as any difficulty has at least one star.
            foreach (int value in stageStatsData.StarsByChapterDifficulty.Values)
            {
                if (value >= 1)
                {
                    doRightValuesExist = true;
                }
            }

            StageBalancingData currBalancingData;
            if (doRightValuesExist && DIContainer.BalancingProvider.TryGetBalancingData(
                stageSatsKeyValuePair.Key,
                out currBalancingData))
            {

                // Keeps the highest Chapter minus one among counted stages. For example, starred
                // stages in chapters 1 and 3 give max(0, 2) = 2.
                chapterScore = Mathf.Max(chapterScore, currBalancingData.Chapter - 1);
            }
        }

        return chapterScore;
    }

    public bool CompletedCampaign(ChapterDifficulty chapterDifficulty)
    {
        bool completedCampaign = false;
        GlobalBalancingData globalBalancingDataBaseStage = DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>(GLOBAL_BALANCING_CAMPAIGN_CHAPTER_1_STAGE_NAME_ID);
        string lastStageId = string.Empty;
        if (globalBalancingDataBaseStage != null)
        {
            // For example, a base name S and difficulty Hard give the stage id S_Hard.
            lastStageId = globalBalancingDataBaseStage.StringValue + "_" + chapterDifficulty.ToString();
        }

        StageStatsData stageData = null;
        if (m_characterData.CharacterStatsData.MapProgress.TryGetValue(lastStageId, out stageData))
        {
            int score = 0;
            if (stageData != null && stageData.StarsByChapterDifficulty.TryGetValue(chapterDifficulty, out score))
            {
                // Completed means at least one star on that difficulty; a missing stage or
                // difficulty entry leaves the result false.
                completedCampaign = score > 0;
            }
        }

        return completedCampaign;
    }

    public bool WasStoryDialogAlreadyPlayed(StoryBalancingData storyBalancingData)
    {
        // False when there is no story provider, or when no story step matches the last finished
        // dialog name.
        IBalancingDataProvider<StoryBalancingData> storyDataProvider = DIContainer.BalancingProvider.GetBalancingDataProvider<StoryBalancingData>();
        if (storyDataProvider == null)
        {
            return false;
        }
        StoryBalancingData lastStoryProcessed = storyDataProvider.GetBalancingDataList().Find(storyBalancing => storyBalancing.DialogNameId == m_characterData.CharacterStatsData.LastStoryStepFinished);
        // Dialogs are compared by order number, so any dialog at or before the last finished one
        // counts as played.
        return lastStoryProcessed != null && lastStoryProcessed.DialogOrderNumber >= storyBalancingData.DialogOrderNumber;
    }

    public bool IsRatingPopupDisplayValid()
    {
        // The popup never shows during the tutorial.
        if (Root.Instance.Registry.GetMonoBehaviour<TutorialController>().IsTutorialActive)
        {
            return false;
        }

        // If the player already has rated/reminded 2 times, then the popup should no more be shown.
        int ratingDisplayTimes = DIContainer.StorageService.GetInt("SACAppRated", 0);
        
        // The stored counter reaching 2 stops the popup for good.
        if (ratingDisplayTimes > 1)
            return false;

        GlobalBalancingData globalBalancingData = null;

        // Each threshold stays 0 when its balancing entry is missing, so that level check always
        // passes and the delay adds nothing.
        int LIMITED_LEVEL_RATING_SECOND_TIME = 0;
        int LIMITED_LEVEL_RATING_FIRST_TIME = 0;
        int MINUTES_RATING_TIME = 0;

        if (DIContainer.BalancingProvider.TryGetBalancingData(RATING_POP_UP_FIRST_TIME, out globalBalancingData))
        {
            LIMITED_LEVEL_RATING_FIRST_TIME = (int)globalBalancingData.NumberValue;
        }

        if (DIContainer.BalancingProvider.TryGetBalancingData(RATING_POP_UP_SECOND_TIME, out globalBalancingData))
        {
            LIMITED_LEVEL_RATING_SECOND_TIME = (int)globalBalancingData.NumberValue;
        }

        if (DIContainer.BalancingProvider.TryGetBalancingData(RATING_TIME_DELAY, out globalBalancingData))
        {
            // For example, a delay value of 30 adds 1800 to the last reminder timestamp.
            MINUTES_RATING_TIME = (int)globalBalancingData.NumberValue * 60;
        }

        // If the player already has played some games [characterLevel > 1, and in case of the app was never rated].
        bool limitedLevelRatingFirstTimeValidation = ratingDisplayTimes == 0 && !(Root.Instance.Character.GetCurrentLevel() < LIMITED_LEVEL_RATING_FIRST_TIME);

        // If the player already has played more game but did not rate yet.
        bool limitedLevelRatingSecondTimes = ratingDisplayTimes == 1 && !(Root.Instance.Character.GetCurrentLevel() < LIMITED_LEVEL_RATING_SECOND_TIME);

        // The time check compares against the stored reminder timestamp. All of the counter,
        // level, time and reachability conditions must hold together.
        bool timePassedValidation = DIContainer.TimingService.GetCurrentTimestamp() > GetLastRemindMeLaterTimestamp() + MINUTES_RATING_TIME;

        //Conditions for the app rating pop up.
        return (limitedLevelRatingFirstTimeValidation ||
                limitedLevelRatingSecondTimes) && 
                timePassedValidation && 
                Application.internetReachability != NetworkReachability.NotReachable;
    }

    /// <summary>
    /// Reads the stored timestamp string; if it cannot be parsed, long.TryParse leaves the result
    /// at 0.
    /// </summary>
    private long GetLastRemindMeLaterTimestamp()
    {
        long result = 0;
        
        string lastRemindTimestampString = DIContainer.StorageService.GetString("RatingAppLastDisplayTimestamp", "0");
        
        long.TryParse(lastRemindTimestampString, out result);
        
        return result;
    }

    /// <summary>
    /// Replaces null collections on the given object in place and then stores that same object as
    /// the current character.
    /// </summary>
    private void CharacterResponseCallback(CharacterData characterResponseData)
    {
        CharacterData characterData = characterResponseData;
        characterData.EquippedItems = characterData.EquippedItems ?? new Dictionary<InventorySubType, string>();
        characterData.EquippedSkills = characterData.EquippedSkills ?? new Dictionary<SkillSlot, string>();
        characterData.EquippedSpirits = characterData.EquippedSpirits ?? new Dictionary<SpiritSlot, string>();
        characterData.ProgressIdentsConfirmed = characterData.ProgressIdentsConfirmed ?? new List<string>();
        characterData.ProgressIdentsUnconfirmed = characterData.ProgressIdentsUnconfirmed ?? new List<string>();

        m_characterData = characterData;
    }

    /// <summary>
    /// Rebuilds the table from scratch on each call. Each NameId must parse as an integer, or
    /// Int32.Parse throws. A duplicate level keeps the first entry and logs an error.
    /// </summary>
    private void LoadBalancingData()
    {
        List<UserProgressBalancingData> userProgressBalancingList = DIContainer.BalancingProvider.GetBalancingDataProvider<UserProgressBalancingData>().GetBalancingDataList();

        m_userProgressBalangingData = new Dictionary<int, UserProgressBalancingData>();

        foreach (UserProgressBalancingData userProgressData in userProgressBalancingList)
        {
            if (m_userProgressBalangingData.ContainsKey(Int32.Parse(userProgressData.NameId)))
            {
                DebugLog.Error(GetType(), "Found double level entry when loading user progress balancing!");
            }
            else
            {
                m_userProgressBalangingData.Add(Int32.Parse(userProgressData.NameId), userProgressData);
            }
        }

        GlobalBalancingData g_MaxLevelBalancingData = null;
        if (DIContainer.BalancingProvider.TryGetBalancingData(GlobalNames.CharacterMaxLevel, out g_MaxLevelBalancingData))
        {
            // Balancing numbers are floats, so the maximum level is rounded to the nearest int.
            m_maxLevel = Mathf.RoundToInt(g_MaxLevelBalancingData.NumberValue);
        }
    }

    /// <summary>
    /// Fills only empty skill slots, taking the first candidate the inventory controller lists for
    /// each slot. Slots that already hold a skill are left alone. Each fill goes through
    /// EquipSkill, which marks changes as unverified.
    /// </summary>
    public void LoadActiveCharacterSkills()
    {
        Dictionary<SkillSlot, List<InventoryData>> PlayerSkills = m_inventoryController.GetActivePlayerSkills();

        foreach (KeyValuePair<SkillSlot, List<InventoryData>> EquippedSkill in PlayerSkills)
        {
            if (m_characterData.EquippedSkills.ContainsKey(EquippedSkill.Key))
            {
                continue;
            }
            if (EquippedSkill.Value != null && EquippedSkill.Value.Count > 0)
            {
                EquipSkill(EquippedSkill.Value[0], EquippedSkill.Key);
            }
        }
    }

    /// <summary>
    /// Applies the same null-to-empty replacement as CharacterResponseCallback, but returns the
    /// same instance instead of storing it.
    /// </summary>
    public CharacterData ValidateCharacterDataAgainstNull(CharacterData characterData)
    {
        characterData.EquippedItems = characterData.EquippedItems ?? new Dictionary<InventorySubType, string>();
        characterData.EquippedSkills = characterData.EquippedSkills ?? new Dictionary<SkillSlot, string>();
        characterData.EquippedSpirits = characterData.EquippedSpirits ?? new Dictionary<SpiritSlot, string>();
        characterData.ProgressIdentsConfirmed = characterData.ProgressIdentsConfirmed ?? new List<string>();
        characterData.ProgressIdentsUnconfirmed = characterData.ProgressIdentsUnconfirmed ?? new List<string>();

        return characterData;
    }

    /// <summary>
    /// Same filling rule as LoadActiveCharacterSkills, applied to spirit slots through EquipSpirit.
    /// </summary>
    public void LoadSpirits()
    {
        Dictionary<SpiritSlot, List<InventoryData>> playerSpirits = m_inventoryController.GetPlayerSpirits();

        foreach (KeyValuePair<SpiritSlot, List<InventoryData>> equippedSpirit in playerSpirits)
        {
            if (m_characterData.EquippedSpirits.ContainsKey(equippedSpirit.Key))
            {
                continue;
            }
            if (equippedSpirit.Value != null && equippedSpirit.Value.Count > 0)
            {
                EquipSpirit(equippedSpirit.Value[0], equippedSpirit.Key);
            }
        }
    }

    /// <summary>
    /// Builds a character with a single weapon whose inventory Id matches its equipped ident
    /// "dummyweapon". Its Name is the database id of the names entry built from the character id,
    /// so equipment lookups resolve.
    /// </summary>
    public CharacterData GetDummyCharacterData(string characterID, int level = 1)
    {
        CharacterData dummy = new CharacterData
        {
            CharacterId = characterID,
            Inventory = new List<InventoryData>(),
            EquippedItems = new Dictionary<InventorySubType, string>
            {
                { InventorySubType.Weapon, "dummyweapon"}
            },
            EquippedSkills = new Dictionary<SkillSlot, string>
            {
            },
            EquippedSpirits = new Dictionary<SpiritSlot, string>(),
            Level = level,
            ChampionLevel = 0,
            ProgressIdentsConfirmed = new List<string>(),
            ProgressIdentsUnconfirmed = new List<string>()
        };

        var weaponData = new InventoryData
        {
            Id = "dummyweapon",
            Name = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("MainHand_" + characterID + "_1_1").DatabaseId,
            Subtype = (int)InventorySubType.Weapon,
            Type = (int)InventoryType.Equipment,
            Value = 0
        };

        dummy.Inventory.Add(weaponData);
        // A fresh skill map is assigned before skills are added, so only the four randomly chosen
        // skills end up equipped.
        dummy.EquippedSkills = new Dictionary<SkillSlot, string>();
        var playerBalancing = DIContainer.BalancingProvider.GetBalancingData<PlayerUnitBalancingData>(dummy.CharacterId);
        EquipeFrindAndPvPSkill(dummy, SkillSlot.SkillActive1, playerBalancing.CharacterSkill1);
        EquipeFrindAndPvPSkill(dummy, SkillSlot.SkillActive2, playerBalancing.CharacterSkill2);
        EquipeFrindAndPvPSkill(dummy, SkillSlot.SkillActive3, playerBalancing.CharacterSkill3);
        EquipeFrindAndPvPSkill(dummy, SkillSlot.SkillActive0, playerBalancing.UltimateSkill);

        return dummy;
    }

    /// <summary>
    /// Adds a dummy inventory data object and the equippedSkills for a pvpEnemy 
    /// </summary>
    /// <param name="skillSlot"> Represents the position of the skill in GUI</param>
    /// <param name="skillList">Set of skills </param>
    private void EquipeFrindAndPvPSkill(CharacterData pvpEnemy, SkillSlot skillSlot, List<string> skillList)
    {

        if (skillList != null && skillList.Count > 0)
        {

            // Random.Range with int bounds excludes the upper bound, so any list index can be
            // picked with equal chance.
            int random = UnityEngine.Random.Range(0, skillList.Count);

            pvpEnemy.EquippedSkills.Add(skillSlot, skillList[random]);
            var sillData = new InventoryData
            {

                Id = skillList[random],

                Name = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>(skillList[random]).DatabaseId,
                Subtype = (int)InventorySubType.SkillActive,
                Type = (int)InventoryType.ActiveSkill,
                Value = 1

            };

            pvpEnemy.Inventory.Add(sillData);
        }
    }
    #region Server connection

    public void EquipItem(InventoryData inventoryData, bool ignoreChangeVerification = false)
    {
        if (!ignoreChangeVerification)
        {
            m_areChangesVeryfied = false;
        }

        // Removing the subtype first keeps Dictionary.Add below from throwing on an occupied slot.
        UnequipItem((InventorySubType)inventoryData.Subtype);

        m_characterData.EquippedItems.Add((InventorySubType)inventoryData.Subtype, inventoryData.Id);
    }

    public void UnequipItem(InventorySubType inventorySubtype)
    {
        // Marks changes as unverified even when nothing was equipped in that subtype; Remove on a
        // missing key simply returns false.
        m_areChangesVeryfied = false;

        m_characterData.EquippedItems.Remove(inventorySubtype);
    }

    /// <summary>
    /// Only an actually different skill marks changes. The indexer either adds the slot or replaces
    /// what is in it.
    /// </summary>
    public void EquipSkill(InventoryData skillInventoryData, SkillSlot skillSlot)
    {
        string localSkil = string.Empty;
        m_characterData.EquippedSkills.TryGetValue(skillSlot, out localSkil);
        if (localSkil != skillInventoryData.Id)
        {
            m_areChangesVeryfied = false;
            m_characterData.EquippedSkills[skillSlot] = skillInventoryData.Id;
        }
    }
    /// <summary>
    /// An empty slot is always filled and marked as a change. An occupied slot is replaced only
    /// when the spirit ident differs.
    /// </summary>
    public void EquipSpirit(InventoryData spiritInventoryData, SpiritSlot spiritSlot)
    {
        if (!m_characterData.EquippedSpirits.ContainsKey(spiritSlot))
        {
            m_areChangesVeryfied = false;
            m_characterData.EquippedSpirits.Add(spiritSlot, spiritInventoryData.Id);
        }
        else
        {
            string localSpirit;
            if (m_characterData.EquippedSpirits.TryGetValue(spiritSlot, out localSpirit))
            {
                if (localSpirit != spiritInventoryData.Id)
                {
                    m_areChangesVeryfied = false;
                    m_characterData.EquippedSpirits[spiritSlot] = spiritInventoryData.Id;
                }
            }
        }
    }

    public bool IsItemEquipped(InventoryData inventoryData)
    {
        // True only when the equipped item of the same subtype has the same Id, not just any item
        // in that slot.
        InventoryData equippedItem = GetEquippedInventory((InventorySubType)inventoryData.Subtype);

        bool itemIsEquipped = equippedItem != null;
        bool itemIsSame = itemIsEquipped && (equippedItem.Id == inventoryData.Id);

        return itemIsSame;
    }

    /// <summary>
    /// With nothing pending, it only runs the callback. The flag is set before the request, and the
    /// response result is only logged, so a later call sends again only after a new edit. Without
    /// an account id, nothing is sent.
    /// </summary>
    public void SendCharacterEquipmentToServer(Action savingFinishedCallback, bool saveEquippedSkills = false)
    {
        if (m_areChangesVeryfied)
        {
            if (savingFinishedCallback != null)
            {
                savingFinishedCallback();
            }

            return;
        }

        m_areChangesVeryfied = true;

        if (string.IsNullOrEmpty(m_accountId))
        {

            if (savingFinishedCallback != null)
            {
                savingFinishedCallback();
            }

            return;

        }

        // The character id is read through Root.Instance.Character rather than from this
        // instance's own data.
        string characterId = m_root.Character.GetFullCharacterData().CharacterId;

        DebugLog.Log(GetType(), "EquipCharacter...");
        DIContainer.SACWebClient.EquipCharacter((response) =>
        {
            DebugLog.Log(GetType(), "EquipCharacter Result:" + Enum.GetName (typeof(RESTResultEnum),response.Result));

            if (savingFinishedCallback != null)
            {
                savingFinishedCallback();
            }
        }, characterId, m_characterData.EquippedItems, m_characterData.EquippedSkills, m_characterData.EquippedSpirits);

    }

    /// <summary>
    /// Sends only while edits are pending, but without a callback and without setting the flag.
    /// Repeated calls therefore keep sending until SendCharacterEquipmentToServer runs. The account
    /// id is not checked here.
    /// </summary>
    public void SendSimpleUpdateToServer()
    {
        if (m_areChangesVeryfied)
        {

            return;
        }


        string characterId = m_root.Character.GetFullCharacterData().CharacterId;

        DIContainer.SACWebClient.EquipCharacter((response) =>
        {

        }, characterId, m_characterData.EquippedItems, m_characterData.EquippedSkills, m_characterData.EquippedSpirits);

    }
    #endregion

    /// <summary>
    /// Only Rare, Epic and Legendary raise an event; any other rarity does nothing. The count
    /// passed is the number of equipped items of that rarity on Root.Instance.Character.
    /// </summary>
    public void UpdateEquipmentEvents(int rarity)
    {
        switch (rarity)
        {
            case (int)ItemRarity.Rare:
                if (ControllerContainer.EventRegistry.OnEquipRare != null)
                    ControllerContainer.EventRegistry.OnEquipRare(m_root.Character.GetNumberOfEquippedItemsWithRarity(ItemRarity.Rare));
                break;

            case (int)ItemRarity.Epic:
                if (ControllerContainer.EventRegistry.OnEquipEpic != null)
                    ControllerContainer.EventRegistry.OnEquipEpic(m_root.Character.GetNumberOfEquippedItemsWithRarity(ItemRarity.Epic));
                break;

            case (int)ItemRarity.Legendary:
                if (ControllerContainer.EventRegistry.OnEquipLegendary != null)
                    ControllerContainer.EventRegistry.OnEquipLegendary(m_root.Character.GetNumberOfEquippedItemsWithRarity(ItemRarity.Legendary));
                break;
        }
    }

    public int GetStageScore(string stageId, ChapterDifficulty difficulty)
    {
        // Missing stats, map progress, stage or star data all give 0.
        if(m_characterData.CharacterStatsData == null || m_characterData.CharacterStatsData.MapProgress == null)
            return 0;

        StageStatsData stageStatsData;

        if (m_characterData.CharacterStatsData.MapProgress.TryGetValue(stageId, out stageStatsData) && stageStatsData != null && 
            stageStatsData.StarsByChapterDifficulty != null)
        {
            int starsCount = 0;
            // When the difficulty is absent, TryGetValue sets starsCount to 0, which is then
            // returned.
            stageStatsData.StarsByChapterDifficulty.TryGetValue(difficulty, out starsCount);
            return starsCount;
        }
        else
        {
            return 0;
        }
    }
}
