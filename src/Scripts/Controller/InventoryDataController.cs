/*
 * Answers inventory questions used to prompt the player: whether there is enough free capacity,
 * and whether any equipment can be enhanced, evolved or forged with what the character owns. Every
 * check reads the live inventory and character from the shared Root instance and looks up
 * balancing data through DIContainer on each call; nothing is cached.
 * HasCharacterEnoughInventoryCapacity is the only method with side effects. When space is short,
 * it records the calling state and shows a confirmation popup whose accept action also opens the
 * inventory screen through GoToInventoryScene.
 */
using System;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;

public class InventoryDataController
{
    /// <summary>
    /// Read by GoToInventoryScene and overwritten by every capacity check that fails.
    /// </summary>
    private string m_lastStateThatCalled = string.Empty;

    public bool HasCharacterEnoughInventoryCapacity(int neededInventorySlots, string stateThatCalled, Action acceptCallback = null)
    {
        // Equal counts fit. For example, 3 needed slots with 3 free returns true without a popup.
        if (neededInventorySlots <= m_root.Character.GetFreeInventoryCapacity())
        {
            return true;
        }

        m_lastStateThatCalled = stateThatCalled;
        // Combining with += works even when the caller passed null. Otherwise the caller's
        // callback runs first, then GoToInventoryScene.
        acceptCallback += GoToInventoryScene;
        DIContainer.PopupService.DisplayConfirmationPopup(DIContainer.LocaService.Tr("ui_confirmation_popup_inventory_full_header"),
            DIContainer.LocaService.Tr("ui_confirmation_popup_inventory_full_content"),
            acceptCallback);
        return false;
    }

    public bool HasCharacterEnhancableItems()
    {
        List<InventoryData> inventoryData = m_root.Inventory.GetInventoryByType(InventoryType.Armor);
        inventoryData.AddRange(m_root.Inventory.GetInventoryByType(InventoryType.Weapon));
        inventoryData.AddRange(m_root.Inventory.GetInventoryByType(InventoryType.Jewelry));

        // Items without equipment balancing are skipped.
        foreach (InventoryData inventory in inventoryData)
        {
            EquipmentBalancingData equipmentBalancingData = DIContainer.Inventory.GetItemBalancingData(inventory) as EquipmentBalancingData;

            if (equipmentBalancingData == null)
            {
                continue;
            }

            if (DIContainer.InventoryHelper.IsItemEnhancable(inventory.Type, equipmentBalancingData.Rarity, inventory.Value))
            {
                // Returns at the first enhanceable item. The answer then depends only on whether
                // any enhancement material exists, not on that particular item.
                return HasCharacterAnyEnhancementMaterials();
            }
        }
        return false;
    }

    private bool HasCharacterAnyEnhancementMaterials()
    {
        List<InventoryData> inventoryData = m_root.Inventory.GetInventoryByType(InventoryType.Armor);
        inventoryData.AddRange(m_root.Inventory.GetInventoryByType(InventoryType.Weapon));
        inventoryData.AddRange(m_root.Inventory.GetInventoryByType(InventoryType.Jewelry));
        inventoryData.AddRange(m_root.Inventory.GetInventoryByType(InventoryType.Resource));

        // Any unequipped armor, weapon or jewelry item counts as material, as does any resource
        // with subtype Material_Ingredient.
        return inventoryData.Find(IsItemEnhancementMaterial) != null;
    }

    /// <summary>
    /// Material can't be equipped and must not be a resource with item type unequal to 'Material' 
    /// </summary>
    /// <returns>
    /// true if item fits requirements
    /// </returns>
    private bool IsItemEnhancementMaterial(InventoryData itemInventoryData)
    {
        if (m_root.Character.IsItemEquipped(itemInventoryData))
        {
            return false;
        }

        if ((InventoryType)itemInventoryData.Type == InventoryType.Resource && (InventorySubType)itemInventoryData.Subtype != InventorySubType.Material_Ingredient)
        {
            return false;
        }

        return true;
    }

    public bool HasCharacterEvolvableItems()
    {
        List<InventoryData> inventoryData = m_root.Inventory.GetInventoryByType(InventoryType.Armor);
        inventoryData.AddRange(m_root.Inventory.GetInventoryByType(InventoryType.Weapon));
        inventoryData.AddRange(m_root.Inventory.GetInventoryByType(InventoryType.Jewelry));

        foreach (InventoryData inventory in inventoryData)
        {
            EquipmentBalancingData equipmentBalancing = DIContainer.Inventory.GetItemBalancingData(inventory) as EquipmentBalancingData;

            // Unlike the enhance check, a single item without equipment balancing ends the whole
            // search with false instead of being skipped.
            if (equipmentBalancing == null)
            {
                return false;
            }

            int rarity = equipmentBalancing.Rarity;
            int maxRarity = equipmentBalancing.MaxRarity;

            // The item must be able to evolve, and the materials for its next rarity at its tier
            // must all be in stock.
            if (DIContainer.InventoryHelper.IsItemEvolvable(rarity, maxRarity, inventory.Value)
                && HasCharacterEnoughEvolveMaterials(equipmentBalancing.Tier, rarity, (InventoryType)inventory.Type))
            {
                return true;
            }
        }
        return false;
    }

    private bool HasCharacterEnoughEvolveMaterials(int tier, int rarity, InventoryType type)
    {
        // Builds the key for the next rarity. For example, tier 4 with rarity 2 gives "Tier4_"
        // followed by the lowercased name of ItemRarity value 3.
        string rarityBalancingAddition = ((ItemRarity)(rarity + 1)).ToString().ToLower();
        string evolutionNameTag = "Tier" + tier + "_" + rarityBalancingAddition;

        EvolutionBalancingData evolutionBalancingData;
        if (!DIContainer.BalancingProvider.TryGetBalancingData(evolutionNameTag, out evolutionBalancingData))
        {
            DebugLog.Error(GetType(), "No Evolution Balancing found for " + evolutionNameTag);
            return false;
        }

        Dictionary<string, int> evolveResourcesDictionary = new Dictionary<string, int>();

        // For types other than these three, the dictionary stays empty, which leads to the error
        // return below.
        switch (type)
        {
            case InventoryType.Armor:
                evolveResourcesDictionary = evolutionBalancingData.EvolveResourcesArmor;
                break;
            case InventoryType.Weapon:
                evolveResourcesDictionary = evolutionBalancingData.EvolveResourcesWeapon;
                break;
            case InventoryType.Jewelry:
                evolveResourcesDictionary = evolutionBalancingData.EvolveResourcesJewelry;
                break;
        }

        if (evolveResourcesDictionary == null || evolveResourcesDictionary.Count == 0)
        {
            DebugLog.Error(GetType(), "No needed materials found for evolution balancing name: " + evolutionNameTag);
            return false;
        }

        foreach (KeyValuePair<string, int> evolveMaterial in evolveResourcesDictionary)
        {
            NamesBalancingData materialNameBalancing = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>(evolveMaterial.Key);
            // A material whose name balancing is not found is skipped, so it does not block
            // evolution.
            if (materialNameBalancing != null)
            {
                // Resources are matched by comparing the inventory item Name with the material's
                // DatabaseId, and the first match is used.
                InventoryData evolveMaterialInventoryData =
                    m_root.Inventory.GetInventoryByType(InventoryType.Resource).Find(
                        inventoryData => { return inventoryData.Name == materialNameBalancing.DatabaseId; });

                if (evolveMaterialInventoryData == null)
                {
                    return false;
                }

                // Owning exactly the required amount is enough.
                if (evolveMaterialInventoryData.Value < evolveMaterial.Value)
                {
                    return false;
                }
            }
        }
        return true;
    }

    public bool HasCharacterForgeableItems()
    {
        // Loads every item of the inventory type that holds blueprints. The subtype filter below
        // drops other subtypes of that type.
        List<InventoryData> blueprintInventoryData = m_root.Inventory.GetInventoryByType(DIContainer.InventoryHelper.GetInventoryTypeFromInventorySubType(InventorySubType.Resource_Blueprint));
        //Search for blueprints
        foreach (InventoryData blueprint in blueprintInventoryData)
        {
            if ((InventorySubType)blueprint.Subtype != InventorySubType.Resource_Blueprint)
            {
                continue;
            }

            //found one!
            string blueprintNameKey = DIContainer.BalancingProvider.DatabaseIdToNameId(blueprint.Name);

            BlueprintBalancingData blueprintBalancingData;
            if (!DIContainer.BalancingProvider.TryGetBalancingData(blueprintNameKey, out blueprintBalancingData))
            {
                DebugLog.Error(GetType(), "Couldn't find blueprint balancing data for blueprint name: " + blueprintNameKey);
                continue;
            }

            //search for one blueprint where all resources are complete
            bool foundBlueprintWithoutResources = true;

            // The flag starts true, so a blueprint with no needed resources, or with only
            // unresolvable ones, counts as forgeable.
            foreach (KeyValuePair<string, int> neededResource in blueprintBalancingData.NeededResources)
            {
                NamesBalancingData materialNameBalancing;
                if (!DIContainer.BalancingProvider.TryGetBalancingData(neededResource.Key, out materialNameBalancing))
                {
                    DebugLog.Error(GetType(), "Couldn't find names balancing data for blueprint Material: " + neededResource.Key);
                    // A material without names balancing is skipped rather than treated as
                    // missing.
                    continue;
                }
              
                InventoryData requiredItemInventoryData =
                    m_root.Inventory.GetInventoryByType(InventoryType.Resource).Find(
                        resource => { return resource.Name == materialNameBalancing.DatabaseId; });

                // One missing or short resource rules out this blueprint, and the loop moves on to
                // the next one.
                if (requiredItemInventoryData == null || requiredItemInventoryData.Value < neededResource.Value)
                {
                    foundBlueprintWithoutResources = false;
                    break;
                }
            }

            if (foundBlueprintWithoutResources)
            {
                return true;
            }
        }

        return false;
    }

    private void GoToInventoryScene()
    {
        // Does nothing if no failed capacity check recorded a state or if the character scene is
        // not registered.
        if (string.IsNullOrEmpty(m_lastStateThatCalled) || m_characterUiScene == null)
        {
            return;
        }

        m_characterUiScene.Initialize(m_lastStateThatCalled);
        m_uiRoot.SwitchUiState("Menu_Inventory");
        // The inventory state is pushed onto the UI stack with CloseInventory as its close action.
        ControllerContainer.UiStack.AddUiStateToStack("Menu_Inventory", m_characterUiScene.CloseInventory);
    }

    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }
    private UIRoot m_uiRoot
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<UIRoot>();
        }
    }
    private CharacterUIScene m_characterUiScene
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<CharacterUIScene>();
        }
    }
}
