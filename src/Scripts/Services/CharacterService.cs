/*
 * Builds playable character objects and tracks their levels. CreateCharacter resolves a hero
 * prefab name from the character id and any equipped body armor, then instantiates it. It next
 * attaches the equipped main-hand weapon, or a default one, to the model's weapon slot, adding a
 * rarity effect for non-archers. CalculateExperienceGain advances level and experience using
 * per-level thresholds from balancing data, capped by a maximum level read once in the
 * constructor. Every lookup goes through DIContainer.BalancingProvider and the registry's
 * SACAssetProvider, which must be ready before this class is constructed or used.
 */
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using Object = UnityEngine.Object;

public class CharacterService
{
    /// <summary>
    /// Highest reachable level, fixed at construction; experience handling switches to a separate
    /// branch when Level equals this value.
    /// </summary>
    private int m_maxLevel;

    public CharacterService()
    {
        // The fallback of 55 applies only when no "CharacterMaxLevel" balancing entry exists. The
        // casting line below truncates a fractional value, so 55.9 becomes 55.
        m_maxLevel = 55;
        GlobalBalancingData maxCharLevelData = DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>("CharacterMaxLevel");
        if (maxCharLevelData != null)
        {
            m_maxLevel = (int)maxCharLevelData.NumberValue;
        }
    }

    public int MaxLevel { get { return m_maxLevel; } }

    /// <summary>
    /// Returns null instead of throwing for null data or a missing prefab, so callers must check
    /// the result. prefabName is used only when there is no body-armor entry or the armor id is not
    /// in the inventory; a resolved armor always overrides it.
    /// </summary>
    public GameObject CreateCharacter(CharacterData characterData, string prefabName = null)
    {
        if (characterData == null)
        {
            return null;
        }

        string characterId = characterData.CharacterId;

        // Removes every "_NPC" occurrence so NPC variants share the hero prefabs. For example,
        // "Archer_NPC" with no armor resolves to "Hero_Archer_01".
        if (characterId.Contains("_NPC"))
        {
            characterId = characterId.Replace("_NPC", string.Empty);
        }

        string armor;
        if (characterData.EquippedItems.TryGetValue(InventorySubType.BodyArmor, out armor))
        {
            // EquippedItems stores inventory item ids, not balancing names, so the item is first
            // found in Inventory and its Name is translated to a balancing id.
            InventoryData equippedArmorDataWithRarity = characterData.Inventory.Find(item => item.Id == armor);
            if (equippedArmorDataWithRarity != null)
            {
                string armorId = DIContainer.BalancingProvider.DatabaseIdToNameId(equippedArmorDataWithRarity.Name);
                EquipmentBalancingData armorBalancingData = DIContainer.BalancingProvider.GetBalancingData<EquipmentBalancingData>(armorId);
                if (!string.IsNullOrEmpty(armorId) && armorBalancingData != null)
                {
                    // The prefab variant comes from the armor's PrefabName appended after "_0".
                    // For example, PrefabName "3" on "Archer" gives "Hero_Archer_03".
                    characterId = "Hero_" + characterId + "_0" + armorBalancingData.PrefabName;
                }
                else
                {
                    Debug.LogError(GetType() + ": Couldn't find equipment balancing data for armor named: " + equippedArmorDataWithRarity.Id);
                    characterId = "Hero_" + characterId + "_01";
                }
            }
            else
            {
                characterId = prefabName ?? ("Hero_" + characterId + "_01");
            }
        }
        else
        {
            characterId = prefabName ?? ("Hero_" + characterId + "_01");
        }


        GameObject prefab;
        // Two failure paths both log and return null: the provider not knowing the name, or
        // knowing it but yielding a null prefab.
        if (!Root.Instance.Registry.GetMonoBehaviour<SACAssetProvider>().TryCharacterPrefab(characterId, out prefab))
        {
            Debug.LogError(GetType() + ": Couldn't find unit mesh to instantiate. name: " + characterId);
            return null;
        }

        GameObject instance = null;

        if (prefab != null)
        {
            instance = Object.Instantiate(prefab);
        }
        else
        {
            Debug.LogError(GetType() + ": Couldn't find unit mesh. name: " + characterId);
        }

        if (instance == null)
        {
            return null;
        }

        // The weapon is parented before the MaterialChanger and ShadowMapCollector refresh, so any
        // renderers they gather from the instance include the weapon's.
        InitializeUnitWeapon(instance, characterData);

        MaterialChanger matChanger = instance.GetComponent<MaterialChanger>();
        if (matChanger != null)
        {
            matChanger.UpdateRenderers();
        }

        ShadowMapCollector shadowMapCollector = instance.GetComponent<ShadowMapCollector>();
        if (shadowMapCollector != null)
        {
            shadowMapCollector.UpdateShadowCollectorRenderers();
            shadowMapCollector.SetIndoor(true);
        }

        return instance;
    }

    /// <summary>
    /// Exits quietly when the model has no GEUnitModelLinker or weapon slot. In that case the
    /// character is shown without a weapon and nothing is logged.
    /// </summary>
    private void InitializeUnitWeapon(GameObject unitInstance, CharacterData characterData)
    {
        GEUnitModelLinker linker = unitInstance.GetComponent<GEUnitModelLinker>();
        if (linker == null || linker.WeaponSlot == null)
        {
            return;
        }

        string weaponID;
        string weaponBalancingID = string.Empty;
        // A missing main-hand entry and an id absent from the inventory both fall back to the
        // per-class default, "MainHand_" + CharacterId + "_Default". This uses the unmodified
        // CharacterId, so "_NPC" is not stripped here.
        if (characterData.EquippedItems.TryGetValue(InventorySubType.MainHand, out weaponID))
        {
            InventoryData equippedWeaponData = characterData.Inventory.Find(item => item.Id == weaponID);
            if (equippedWeaponData != null)
            {
                weaponBalancingID = DIContainer.BalancingProvider.DatabaseIdToNameId(equippedWeaponData.Name);
                if (string.IsNullOrEmpty(weaponBalancingID))
                {
                    Debug.LogError(GetType() + ": Couldn't find name balancing for weapon id: " + equippedWeaponData.Name);
                    return;
                }
            }
            else
            {
                weaponBalancingID = "MainHand_" + characterData.CharacterId + "_Default";
            }
        }
        else
        {
            weaponBalancingID = "MainHand_" + characterData.CharacterId + "_Default";
        }

        EquipmentBalancingData equipmentBalancingData = DIContainer.BalancingProvider.GetBalancingData<EquipmentBalancingData>(weaponBalancingID);
        if (equipmentBalancingData == null)
        {
            Debug.LogError(GetType() + ": Couldn't find equipment balancing for weapon id: " + weaponBalancingID);
            return;
        }

        string weaponName = "Weapon_" + equipmentBalancingData.PrefabName;
        // Archers carry their rarity in the weapon prefab name itself, for example "<rarity
        // name>_Weapon_" + PrefabName. They skip the separate rarity-effect step at the end.
        bool isArcher = characterData.CharacterId == "Archer";
        if (isArcher)
        {
            weaponName = ((ItemRarity)equipmentBalancingData.Rarity) + "_" + weaponName;
        }

        GameObject weaponPrefab;
        if (!Root.Instance.Registry.GetMonoBehaviour<SACAssetProvider>().TryCharacterPrefab(weaponName, out weaponPrefab))
        {
            return;
        }

        GameObject weaponInstance = Object.Instantiate(weaponPrefab);
        if (weaponInstance == null)
        {
            return;
        }

        if (isArcher)
        {
            Animator weaponAnimator = weaponInstance.GetComponent<Animator>();
            AnimationEventControlAnimators animEventController = unitInstance.GetComponent<AnimationEventControlAnimators>();
            if (animEventController != null && weaponAnimator != null)
            {
                // Puts the bow's Animator in slot 0 of the unit's animator list, appending it if
                // the list is empty and replacing it otherwise, so animation events also drive the
                // bow.
                if (animEventController.m_Animators.Count == 0)
                {
                    animEventController.m_Animators.Add(weaponAnimator);
                }
                else
                {
                    animEventController.m_Animators[0] = weaponAnimator;
                }
            }
        }

        if (linker.WeaponSlot.childCount > 0)
        {
            // Only the first child is removed. Object.Destroy takes effect later in the frame, so
            // the old and new weapons coexist briefly in the slot.
            Object.Destroy(linker.WeaponSlot.GetChild(0).gameObject);
        }

        weaponInstance.transform.SetParent(linker.WeaponSlot);
        weaponInstance.transform.localPosition = Vector3.zero;
        weaponInstance.transform.localScale = Vector3.one;
        weaponInstance.transform.localRotation = Quaternion.identity;

        if (!isArcher)
        {
            InitializeWeaponRarityEffect(weaponName, equipmentBalancingData.Rarity, weaponInstance.transform);
        }
    }

    /// <summary>
    /// Rarity values of 1 or below get no effect. Higher values load a prefab named after the
    /// rarity plus the weapon name, which is skipped quietly if it is absent.
    /// </summary>
    private void InitializeWeaponRarityEffect(string weaponName, int weaponRarity, Transform weaponTransform)
    {
        if (weaponRarity <= 1)
        {
            return;
        }

        string equipEffectName = ((ItemRarity)weaponRarity) + "_" + weaponName;
        GameObject equipmentEmissionPrefab;
        if (!Root.Instance.Registry.GetMonoBehaviour<SACAssetProvider>().TryCharacterPrefab(equipEffectName, out equipmentEmissionPrefab))
        {
            return;
        }

        GameObject effectInstance = Object.Instantiate(equipmentEmissionPrefab);
        if (effectInstance == null)
        {
            return;
        }

        // The effect attaches to the weapon's first child when one exists, otherwise to the weapon
        // root itself.
        Transform parentTransform = weaponTransform.childCount > 0 ? weaponTransform.GetChild(0) : weaponTransform;
        if (parentTransform == null)
        {
            return;
        }

        effectInstance.transform.SetParent(parentTransform);
        effectInstance.transform.localPosition = Vector3.zero;
        effectInstance.transform.localScale = Vector3.one;
        effectInstance.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Adds the gain and then repeatedly spends experience on level-ups until the next threshold is
    /// out of reach. Null data or a non-positive gain is logged and leaves the data unchanged.
    /// </summary>
    public void CalculateExperienceGain(int experienceGained, ref CharacterLevelData characterLevelData)
    {
        if (characterLevelData == null)
        {
            DebugLog.Error(GetType(), "The character level data is null!");
            return;
        }

        if (experienceGained <= 0)
        {
            DebugLog.Error(GetType(), "Experience gained is <= 0 -> " + experienceGained);
            return;
        }

        characterLevelData.Experience += experienceGained;

        while (true)
        {
            if (characterLevelData.Level == m_maxLevel)//max character level
            {
                if (characterLevelData.Experience == 0 && characterLevelData.ChampionExperience == 0)
                {
                    return;
                }
                characterLevelData.ChampionExperience += characterLevelData.Experience;
                characterLevelData.Experience = 0;
                characterLevelData.ChampionExperience = 0;
            }
            else
            {
                // Per-level thresholds are keyed by the level number as text, so level 3 reads the
                // entry named "3".
                string levelNameId = characterLevelData.Level.ToString();

                UserProgressBalancingData userProgressBalancingData = DIContainer.BalancingProvider.GetBalancingData<UserProgressBalancingData>(levelNameId);
                if (userProgressBalancingData == null)
                {
                    DebugLog.Error(GetType(), "Couldn't find user progress balancing data for level: " + characterLevelData.Level + " and nameId: " + levelNameId + ".");
                    return;
                }

                // A zero or negative threshold would never reduce Experience or stop the loop, so
                // it aborts instead.
                if (userProgressBalancingData.CharacterXP <= 0)
                {
                    DebugLog.Error(GetType(), "User progress balancing data for level: " + characterLevelData.Level + " contains invalid value for level up xp: " + userProgressBalancingData.CharacterXP + ".");
                    return;
                }

                // Example: Level 3, Experience 40, gain 80 gives 120. If entry "3" needs 100, the
                // result is Experience 20 and Level 4. If entry "4" needs 150, the loop stops
                // there.
                if (characterLevelData.Experience >= userProgressBalancingData.CharacterXP)
                {
                    characterLevelData.Experience -= userProgressBalancingData.CharacterXP;
                    characterLevelData.Level++;
                }
                else
                {
                    return;
                }
            }
        }
    }

    public string GetLocalizedCharacterame(string characterId)
    {
        // Localization key is "class_name_" plus the lowercased id, so "Archer" looks up
        // "class_name_archer".
        return DIContainer.LocaService.Tr("class_name_" + characterId.ToLower());
    }

    // ---- DUMMY CHAR DATA FOR CHAR SELECTION ---------------------------------

    public Dictionary<ClassSelection, CharacterData> GetDummyCharacterSelectionData()
    {
        // Builds one preview character per ClassSelection value, using its start loot as the
        // inventory.
        Dictionary<ClassSelection, SAC.Shared.Models.CharacterData> chars = new Dictionary<ClassSelection, SAC.Shared.Models.CharacterData>(3);
        {
            foreach (ClassSelection selection in System.Enum.GetValues(typeof(ClassSelection)))
            {
                PlayerUnitBalancingData classBalancingData = DIContainer.BalancingProvider.GetBalancingData<PlayerUnitBalancingData>(selection.ToString());
                List<InventoryData> startLoot = new List<InventoryData>(classBalancingData.StartLoot.Count);
                for (int i = 0; i < classBalancingData.StartLoot.Count; i++)
                {
                    LootBalancingData lootBalancingData = DIContainer.BalancingProvider.GetBalancingData<LootBalancingData>(classBalancingData.StartLoot[i]);
                    // Each start-loot entry becomes one inventory item of quantity 1, passing its
                    // InventorySubType name as the third argument.
                    startLoot.Add(DIContainer.LootService.GetInventoryDataFromLootBalancingData(lootBalancingData, 1, lootBalancingData.InventorySubType.ToString()));
                }

                // The equipped ids "MainHand" and "BodyArmor" are matched against inventory item
                // Ids by CreateCharacter and InitializeUnitWeapon. If no start-loot item carries
                // that Id, they fall back to the default prefab and the default weapon.
                chars.Add(
                    selection,
                    new SAC.Shared.Models.CharacterData()
                    {
                        EquippedItems = new Dictionary<InventorySubType, string>()
                    {
                        {InventorySubType.MainHand, "MainHand" },
                        {InventorySubType.BodyArmor, "BodyArmor" },
                    },
                        CharacterId = selection.ToString(),
                        Inventory = startLoot

                    });
            }
        }
        return chars;
    }
}
