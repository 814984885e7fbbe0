/*
 * Builds and refreshes the character screen's equipment blinds, one per equipable subtype, and
 * reports a tapped blind to a callback supplied by the caller. Awake caches Root, so Initialize
 * must run after it. Initialize reads the character, subscribes the callback and fills every blind
 * from the character's equipped items. Auto-equip runs over all blinds, then refreshes the
 * character mesh and the attribute panel once if any blind changed something.
 */
using System;
using System.Collections.Generic;
using SAC.Shared.Enums;
using UnityEngine;

/// <summary>
///     Handles UI presentation specifics for the equipment section in the character UI.
/// </summary>
public class CharacterUIEquipment : MonoBehaviour
{
    /// <summary>
    /// Serialized order matters: the entry at index n serves subtype n + 1, and both
    /// InitializeEquipmentSlots and RefreshBlindState rely on that.
    /// </summary>
    [SerializeField]
    private List<InventoryCharacterEquipBlind> m_sortedEquipBlinds;

    private CharacterController m_characterController;

    private Action<InventorySide, SAC.Shared.Models.InventoryData, InventoryBlind.InventoryBlindSettings> OnItemSelected;

    private UIElementAttributes m_uiElementAttributes;

    private Root m_root;


    private void Awake()
    {
        m_root = Root.Instance;
    }


    public void Initialize(Action<InventorySide, SAC.Shared.Models.InventoryData, InventoryBlind.InventoryBlindSettings> itemSelectedAction)
    {
        // With no Root cached by Awake, the character controller stays unset and
        // InitializeEquipmentSlots has nothing to read from.
        if (m_root != null)
        {
            m_characterController = m_root.Character;

            if (m_uiElementAttributes == null)
            {
                m_uiElementAttributes = m_root.Registry.GetMonoBehaviour<UIElementAttributes>();
            }
        }

        // Removing before adding keeps the callback subscribed once when Initialize runs again
        // with the same delegate.
        OnItemSelected  -= itemSelectedAction;
        OnItemSelected  += itemSelectedAction;

        InitializeEquipmentSlots();
    }


    public void RefreshBlindState(InventorySubType subType)
    {
        if (!m_root.Inventory.IsInventorySubTypeEquipable(subType))
        {
            return;
        }

        // SubType - 1 is equal to the sorted list index because subtype starts at 1
        int subtypeListPosition = (int)subType - 1;
        m_sortedEquipBlinds[subtypeListPosition].RefreshState();
    }


    private void InitializeEquipmentSlots()
    {
        // The loop counter is the subtype value; for example, i = 1 fills the blind at index 0
        // with the item equipped in subtype 1.
        for (int i = 1; i <= m_sortedEquipBlinds.Count; i++)
        {
            int equipSlotIndex = i - 1;

            var equippedItem = m_characterController.GetEquippedInventory((InventorySubType)i);
            m_sortedEquipBlinds[equipSlotIndex].Initialize(i, equippedItem, OnEquipBlindSelected, false, true);
        }
    }

    private void OnEquipBlindSelected(int subtype)
    {
        if (OnItemSelected != null)
        {
            // Equipped items are always reported on the left side, with all five settings flags
            // on.
            OnItemSelected.Invoke(
                InventorySide.Left, 
                m_characterController.GetEquippedInventory((InventorySubType)subtype), 
                new InventoryBlind.InventoryBlindSettings(true, true, true, true, true)
                );
        }
    }


    public void OnAutoEquipAllPressed()
    {
        var inventoryChanged = false;

        // Every blind gets its AutoEquip call; the flag only records whether at least one of them
        // changed the inventory.
        foreach (var blind in m_sortedEquipBlinds)
        {
            if (blind.AutoEquip(false))
            {
                inventoryChanged = true;
            }
        }
        

        if (inventoryChanged)
        {
            var characterUIScene = m_root.Registry.GetMonoBehaviour<CharacterUIScene>();


            if (characterUIScene != null)
            {
                characterUIScene.RefreshCharacterMesh();
            }


            if (m_uiElementAttributes != null)
            {
                m_uiElementAttributes.Initialize();
            }
        }
    }
}
