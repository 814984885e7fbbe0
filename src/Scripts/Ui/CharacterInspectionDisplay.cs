/*
 * Shows a chosen character for inspection: its name, its localized class name, a 3D model, its
 * equipped items and its equipped spirits with star ratings. DisplayCharacter checks the data and
 * places a newly created model in the PvP enemy slot of the arena screen. It then fills each
 * configured equipment slot and spirit slot from the character's equipped mappings, looking up
 * every entry in the character's own inventory by item id.
 */
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using UnityEngine.UI;

public class CharacterInspectionDisplay : MonoBehaviour
{
    private Root m_root
    {
        get { return Root.Instance; }
    }

    private CharacterSlotHandler m_characterSlotHandler
    {
        // Looked up through the registry on every access rather than cached.
        get { return m_root.Registry.GetMonoBehaviour<CharacterSlotHandler>(); }
    }

    [SerializeField]
    private Text m_playerNameText;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_classNameText;

    [Header("Equipment Display")]
    [SerializeField]
    private List<EquipmentDisplay> m_equipmentDisplays;

    [SerializeField]
    [Header("Spirit Display")]
    private List<SpiritDisplay> m_spiritDisplays;


    public void DisplayCharacter(CharacterData characterData, string playerName)
    {
        if (characterData == null)
        {
            DebugLog.Error(GetType(),"Trying to open character display without character data!");
            return;
        }

        if (m_playerNameText != null)
        {
            // The name text is optional and falls back to the character id.
            m_playerNameText.text = playerName ?? characterData.CharacterId;
        }

        // The key is built from the lowercased character id, e.g. an id "Mage" reads
        // "class_name_mage".
        m_classNameText.text = DIContainer.LocaService.Tr("class_name_" + characterData.CharacterId.ToLower());

        GameObject newCharacter = DIContainer.Character.CreateCharacter(characterData);
        m_characterSlotHandler.SetTransform(CharacterType.PvPEnemy, newCharacter.transform, characterData.CharacterId);
        m_characterSlotHandler.ReparentCharacter(CharacterType.PvPEnemy, ScreenType.PvPArena);

        InitializeEquipmentDisplay(characterData);
        InitializeSpiritDisplay(characterData);
    }

    private void InitializeEquipmentDisplay(CharacterData characterData)
    {
        foreach (EquipmentDisplay display in m_equipmentDisplays)
        {
            string itemName = string.Empty;
            // A slot whose equipped id is missing from the inventory is left unchanged; a slot
            // with no equipped entry is set to its empty state.
            if (characterData.EquippedItems.TryGetValue(display.m_InventorySubType, out itemName))
            {
                InventoryData equippedItemData = characterData.Inventory.Find(inventoryData => inventoryData.Id == itemName);

                if (equippedItemData != null)
                {
                    display.m_InventoryCharacterEquipBlind.Initialize(equippedItemData, null,
                        new InventoryBlind.InventoryBlindSettings(false, false, false, false, true));
                }
            }
            else
            {
                display.m_InventoryCharacterEquipBlind.SetToEmptyState(display.m_InventorySubType);
            }
        }
    }

    private void InitializeSpiritDisplay(CharacterData characterData)
    {
        foreach (SpiritDisplay spiritDisplay in m_spiritDisplays)
        {
            string itemName = string.Empty;

            if (characterData.EquippedSpirits != null)
            {
                characterData.EquippedSpirits.TryGetValue(spiritDisplay.m_SpiritSlot, out itemName);
            }

            // When no inventory item matches the slot's id, the entry is null, so the slot shows
            // the empty sprite and hides its stars.
            InventoryData spiritInventoryData = characterData.Inventory.Find(inventoryData => inventoryData.Id == itemName);

            InitializeSpiritImage(spiritInventoryData, spiritDisplay);
            InitializeSpiritStars(spiritDisplay, spiritInventoryData);
        }
    }

    private void InitializeSpiritImage(InventoryData equipmentInventoryData, SpiritDisplay spiritDisplay)
    {
        PassiveSkillBalancingData spiritData = null;
        if (equipmentInventoryData != null)
        {
            // The item's database name is mapped to a balancing name id to find the spirit's icon.
            string nameId = DIContainer.BalancingProvider.DatabaseIdToNameId(equipmentInventoryData.Name);
            spiritData = DIContainer.BalancingProvider.GetBalancingData<PassiveSkillBalancingData>(nameId);
        }

        Sprite equipmentSprite = null;

        // Falls back to the Spirit_Empty sprite when there is no item, no balancing data or no
        // icon; if that sprite is also missing, the image is unchanged.
        if(spiritData != null && DIContainer.AssetService.TryGetInterfaceSprite(spiritData.IconName, out equipmentSprite))
        {
            spiritDisplay.m_SpiritImage.sprite = equipmentSprite;
        } else if (DIContainer.AssetService.TryGetInterfaceSprite("Spirit_Empty", out equipmentSprite))
        {
            spiritDisplay.m_SpiritImage.sprite = equipmentSprite;
        }
    }

    private void InitializeSpiritStars(SpiritDisplay spiritDisplay, InventoryData equipmentInventoryData)
    {
        if (equipmentInventoryData == null)
        {
            spiritDisplay.m_SpiritStarRoot.SetActive(false);
            return;
        }

        // The star root is activated before the sprite checks, so a missing star sprite leaves the
        // stars visible with their old sprites.
        spiritDisplay.m_SpiritStarRoot.SetActive(true);
        Sprite fullStarSprite;
        if (!m_root.SpriteAssignment.TryGetSprite("Star", out fullStarSprite))
        {
            return;
        }

        Sprite emptyStarSprite;
        if (!m_root.SpriteAssignment.TryGetSprite("Star_Empty", out emptyStarSprite))
        {
            return;
        }

        for (int i = 0; i < spiritDisplay.m_SpiritStars.Count; i++)
        {
            if (spiritDisplay.m_SpiritStars[i] != null)
            {
                spiritDisplay.m_SpiritStars[i].gameObject.SetActive(true);
                // The item's Value is the number of full stars: with Value 3 and five stars,
                // indexes 0 to 2 are full and 3 to 4 are empty.
                spiritDisplay.m_SpiritStars[i].sprite = i <= equipmentInventoryData.Value - 1 ? fullStarSprite : emptyStarSprite;
            }
        }
    }

    [System.Serializable]
    private class EquipmentDisplay
    {
        public InventoryBlind m_InventoryCharacterEquipBlind;
        public InventorySubType m_InventorySubType;
    }

    [System.Serializable]
    private class SpiritDisplay
    {
        public Image m_SpiritImage;
        /// <summary>
        /// Star images in display order; every non-null one is activated when a spirit is shown.
        /// </summary>
        public List<Image> m_SpiritStars;
        public SpiritSlot m_SpiritSlot;
        public GameObject m_SpiritStarRoot;
        public GameObject m_SpiritGameObject;
    }
}
