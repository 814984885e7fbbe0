/*
 * Drives one equip-slot widget on the character view. Initialize stores the slot subtype,
 * selection callback and display options, then RefreshState reads the item the character has
 * equipped for that subtype. From that item it rebuilds the auto-equip button, the icon and rarity
 * frame, the fusion badge, the evolution stars, the stack counter and the level-requirement box.
 * Awake must run before the first refresh, because it captures the placeholder sprite and colors
 * that an empty slot falls back to. AutoEquip asks the inventory for the best item of the slot's
 * subtype, equips it on the character, and asks CharacterUIScene to refresh its blinds and, for
 * weapons and armor, the character mesh.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;

/// <summary>
/// Represents a single equip-slot on the character view, that can
/// be filled with a specific item.
/// </summary>
public class InventoryCharacterEquipBlind : MonoBehaviour
{
    /// <summary>
    /// The sprite and color assigned here in the editor become the empty-slot placeholder, captured
    /// in Awake.
    /// </summary>
    [SerializeField] private Image m_itemIcon = null;
    [SerializeField] private GameObject m_autoEquipButton = null;

    [SerializeField] private TMPro.TextMeshProUGUI m_txtFusionLevel = null;
    [SerializeField] private GameObject m_fusionLevelBackground = null;

    [SerializeField] private GameObject m_evolutionLevelParent = null;
    /// <summary>
    /// Only the first MaxRarity stars are shown, and they are filled up to Rarity.
    /// </summary>
    [SerializeField] private List<Image> m_evolutionLevelStars = null;
    [SerializeField] private Sprite m_evolutionLevelStarEmpty = null;
    [SerializeField] private Sprite m_evolutionLevelStarFull = null;

    [SerializeField] private Image m_rarityIcon = null;
    /// <summary>
    /// Indexed by Rarity - 1, so rarity 1 uses element 0, which is also the background of an empty
    /// slot.
    /// </summary>
    [SerializeField] private List<Sprite> m_rarityBackgrounds = null;

    [SerializeField] private TMPro.TextMeshProUGUI m_txtStackCounter = null;

    [Header("Level Requirement")]
    [SerializeField] private GameObject m_lvlRequirementBoxRoot = null;
    [SerializeField] private TMPro.TextMeshProUGUI m_lvlRequirementBoxText = null;
    /// <summary>
    /// These backups are filled in Awake and restored whenever the slot is empty.
    /// </summary>
    private Color m_rarityIconColorBackup;
    private Sprite m_placeholderSprite = null;
    private Color m_placeholderColor;

    //Colors for equiped Items 
    private Color m_rarityIconColor = Color.white;
    private Color m_iconColor = Color.white;

    /// <summary>
    /// InventorySubType stored as an int; it is passed to the selection callback and cast back for
    /// every inventory and character lookup.
    /// </summary>
    private int m_subtype = 0;
    /// <summary>
    /// Initialize removes the delegate before adding it, so re-initializing with the same delegate
    /// does not invoke it twice per selection.
    /// </summary>
    private Action<int> OnBlindSelected = null;
    private InventoryDataPackage m_inventoryDataPackage = null;
    private bool m_isSlotEquipped = false;
    private SACAssetProvider m_assetProvider = null;
    private UIElementAttributes m_uiElementAttributes = null;
    private bool m_ignoreEquipping = false;
    private bool m_enableRequirementLabel = false;

    /// <summary>
    /// Reads Root.Instance on every access, so each method sees the current singleton.
    /// </summary>
    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    private void Awake()
    {
        m_placeholderSprite = m_itemIcon.sprite;
        m_placeholderColor = m_itemIcon.color;
        m_rarityIconColorBackup = m_rarityIcon.color;
    }

    /// <summary>
    /// Initializes this view.
    /// </summary>
    /// <param name="inventorySubtype">Subtype of the blind.</param>
    /// <param name="inventoryData">The inventory data of the item/equipment or skill equipped on this blind. May be null, if there is nothing equipped on this blind.</param>
    /// <param name="blindSelectionCallback">Action to be invoked.</param>
    /// <param name="ignoreAutoEquipping">Will hide auto equipping.</param>
    public void Initialize(int inventorySubtype, InventoryData inventoryData, Action<int> blindSelectionCallback, bool ignoreAutoEquipping = false, bool enableRequirementLabel = false)
    {
        // Without a Root instance nothing is set up and the previous state of the slot is kept.
        if (m_root == null)
        {
            return;
        }
        m_enableRequirementLabel = enableRequirementLabel;
        m_ignoreEquipping = ignoreAutoEquipping;
        m_assetProvider = m_root.Registry.GetMonoBehaviour<SACAssetProvider>();

        // UIElementAttributes is looked up once and reused across re-initializations, while the
        // asset provider is fetched again on every call.
        if (m_uiElementAttributes == null)
        {
            m_uiElementAttributes = m_root.Registry.GetMonoBehaviour<UIElementAttributes>();
        }

        m_inventoryDataPackage = new InventoryDataPackage(inventoryData);
        // Equipped data overrides the parameter, so data whose Subtype is Armor makes this an
        // Armor slot whatever inventorySubtype says.
        m_subtype = inventoryData != null ? inventoryData.Subtype : inventorySubtype;

        if (blindSelectionCallback != null)
        {
            OnBlindSelected -= blindSelectionCallback;
            OnBlindSelected += blindSelectionCallback;
        }

        RefreshState();
    }

    /// <summary>
    /// Invokes the corresponding callback, telling someone has selected this
    /// equip-slot.
    /// </summary>
    public void SelectBlind()
    {
        if (OnBlindSelected != null)
        {
            OnBlindSelected(m_subtype);
        }
    }

    /// <summary>
    /// Automatically equips the best item for this slot.
    /// </summary>
    public void AutoEquip()
    {
        AutoEquip(true);
    }

    /// <summary>
    /// Automatically equips the best item for this slot.
    /// </summary>
    public bool AutoEquip(bool refreshVisuals)
    {
        // Returns true only when an item was actually equipped and the slot is Weapon or Armor. It
        // returns false when there is no best item, when the best item is already equipped, or for
        // any other subtype.
        InventoryData inventory = m_root.Inventory.GetBestEquipableItem((InventorySubType)m_subtype);

        if (inventory != null && !m_root.Character.IsItemEquipped(inventory))
        {
            // Check if this equipment blind already equips the item to be automatically equipped.
            // If this is so, we can abort auto equipping.
            InventoryData equippedItem = m_root.Character.GetEquippedInventory((InventorySubType)m_subtype);
            if (equippedItem != null && inventory.Equals(equippedItem))
            {
                return false;
            }

            m_root.Character.EquipItem(inventory, false);

            // Only weapon and armor change the character model, so the mesh rebuild is limited to
            // those subtypes.
            bool isChangeVisual = (m_subtype == (int)InventorySubType.Weapon || m_subtype == (int)InventorySubType.Armor);

            CharacterUIScene characterUICamera = m_root.Registry.GetMonoBehaviour<CharacterUIScene>();
            if (characterUICamera != null)
            {
                // The scene refreshes the blinds for this subtype after the equip call.
                characterUICamera.RefreshInventoryBlinds((InventorySubType)m_subtype, true);
                if (refreshVisuals && isChangeVisual)
                {
                    characterUICamera.RefreshCharacterMesh();
                }
            }            

            // The attributes view is re-initialized only when visuals are refreshed, matching the
            // mesh rule above.
            if (m_uiElementAttributes != null && refreshVisuals)
            {
                m_uiElementAttributes.Initialize();
            }

            EquipmentBalancingData balanceData = null;
            if (DIContainer.BalancingProvider.TryGetBalancingData(m_inventoryDataPackage.m_InventoryName, out balanceData))
            {
                m_root.Character.UpdateEquipmentEvents(balanceData.Rarity);
            }

            // The caller can use this to know whether a mesh refresh was due, for example when it
            // passed refreshVisuals as false.
            return isChangeVisual;
        }

        return false;
    }

    /// <summary>
    /// Refreshes this slot.
    /// </summary>
    public void RefreshState()
    {
        // Cleared first so an empty slot ends with a null package; every helper below keys off
        // that.
        m_inventoryDataPackage = null;
        InventoryData inventory = m_root.Character.GetEquippedInventory((InventorySubType)m_subtype);
        if (inventory != null)
        {
            m_inventoryDataPackage = new InventoryDataPackage(inventory);
        }

        InitializeAutoEquipButton();

        // Must be set before the helpers below, which all read it.
        m_isSlotEquipped = !(m_inventoryDataPackage == null);

        InitializeItemIcon();
        InitializeFusionAndEvolutionState();
        InitializeStackAmount();
        InitializeRequirementLevelDisplay();
    }

    private void InitializeAutoEquipButton()
    {
        InventorySubType type = (InventorySubType)m_subtype;

        InventoryData bestEquipableData = m_root.Inventory.GetBestEquipableItem(type);
        // Profile-title and match-intro slots never show the auto-equip button.
        bool skipEquipment = type == InventorySubType.ProfileTitle || type == InventorySubType.MatchIntro;

        // The button shows only if auto equipping is not ignored, a best item exists, that item is
        // not yet equipped, and the subtype is not skipped.
        bool isActive = !m_ignoreEquipping  && bestEquipableData != null && m_root.Character.IsItemEquipped(bestEquipableData) == false && !skipEquipment;
        m_autoEquipButton.SetActive(isActive);
    }

    private void InitializeItemIcon()
    {
        if (m_isSlotEquipped && m_inventoryDataPackage.m_ItemBalancingData != null)
        {
            // With five backgrounds, rarity 3 picks element 2. A rarity beyond the list leaves the
            // sprite from the previous refresh.
            if (m_inventoryDataPackage.m_ItemBalancingData != null && m_rarityBackgrounds.Count > m_inventoryDataPackage.m_ItemBalancingData.Rarity - 1)
            {
                m_rarityIcon.sprite = m_rarityBackgrounds[m_inventoryDataPackage.m_ItemBalancingData.Rarity - 1];
            }
        }
        else if(m_rarityBackgrounds.Count > 0) //RarityBackgrounds[0] for standard rarity;
        {
            m_rarityIcon.sprite = m_rarityBackgrounds[0];
        }

        // Switch color of rarity icon
        m_rarityIcon.color = m_isSlotEquipped ? m_rarityIconColor : m_rarityIconColorBackup;

        // If item equipped, load corresponding icon. Otherwise use placeholder icon.        
        Sprite icon = null;

        // Switch color of item icon
        m_itemIcon.color = m_isSlotEquipped ? m_iconColor : m_placeholderColor;

        // The placeholder sprite is used when the slot is empty, has no balancing data or icon
        // name, or the sprite lookup fails.
        if (m_isSlotEquipped)
        {
            string iconName = string.Empty;
            if (this.m_inventoryDataPackage.m_ItemBalancingData != null)
            {
                iconName = this.m_inventoryDataPackage.m_ItemBalancingData.IconName;
            }

            if (!string.IsNullOrEmpty(iconName))
            {
                m_assetProvider.TryGetInterfaceSprite(iconName, out icon);
            }
        }

        if (icon == null)
        {
            icon = m_placeholderSprite;
        }

        m_itemIcon.sprite = icon;
        // Resizes the image to the chosen sprite's pixel size, so the placeholder and item icons
        // can differ in size.
        m_itemIcon.SetNativeSize();
    }

    /// <summary>
    /// Fills the fusion level and evolution meters.
    /// </summary>
    private void InitializeFusionAndEvolutionState()
    {
        if (m_txtFusionLevel == null)
        {
            DebugLog.Error(GetType(), "Fusion level text has not been assigned!", null);
            return;
        }

        // For non-consumables, Value is shown as the fusion level. Value 3 shows "3", while 0
        // hides the badge.
        bool isVisible = m_isSlotEquipped &&
                         m_inventoryDataPackage.m_InventoryData != null &&
                         m_inventoryDataPackage.m_InventoryData.Value > 0 &&
                         m_inventoryDataPackage.m_InventoryData.Type != (int)BenefitType.Consumable;
        m_fusionLevelBackground.SetActive(isVisible);
        if (isVisible)
        {
            m_txtFusionLevel.text = m_inventoryDataPackage.m_InventoryData.Value > 0 ? m_inventoryDataPackage.m_InventoryData.Value.ToString() : string.Empty;
        }

        // Empty and consumable slots hide every star but leave the parent's active state
        // unchanged.
        isVisible = m_isSlotEquipped && m_inventoryDataPackage.m_InventoryData != null && m_inventoryDataPackage.m_InventoryData.Type != (int)BenefitType.Consumable;
        if (!isVisible)
        {
            foreach (Image image in m_evolutionLevelStars)
            {
                image.gameObject.SetActive(false);
            }
            return; // Do not display evolution, if we dont need it
        }

        int rarity = 0;
        int maxRarity = 0;
        // Non-equipment balancing data leaves rarity and maxRarity at 0, so the parent is hidden
        // and every star deactivated.
        EquipmentBalancingData balanceData = m_inventoryDataPackage.m_ItemBalancingData as EquipmentBalancingData;
        if (balanceData != null)
        {
            rarity = balanceData.Rarity;
            maxRarity = balanceData.MaxRarity;
        }

        m_evolutionLevelParent.SetActive(rarity > 0);
        // With Rarity 2, MaxRarity 4 and five stars, stars 0 and 1 are full, stars 2 and 3 are
        // empty, and star 4 is hidden.
        for (int index = 0; index < m_evolutionLevelStars.Count; index++)
        {
            if (index >= maxRarity)
            {
                if (m_evolutionLevelStars.Count > index)
                {
                    m_evolutionLevelStars[index].gameObject.SetActive(false);
                }
            }
            else
            {
                if (m_evolutionLevelStars.Count > index)
                {
                    m_evolutionLevelStars[index].gameObject.SetActive(true);
                }

                if (m_evolutionLevelStars.Count > index)
                {
                    m_evolutionLevelStars[index].sprite = rarity > index ? m_evolutionLevelStarFull : m_evolutionLevelStarEmpty;
                }
            }
        }
    }

    /// <summary>
    /// Handles the displaying of a usable potion count
    /// </summary>
    private void InitializeStackAmount()
    {
        if (m_txtStackCounter == null)
        {
            DebugLog.Error(GetType(), "Stack counter text has not been assigned!", null);
            return;
        }

        // check if it's worth to initiate and display the stack count
        bool isVisible = m_isSlotEquipped && m_inventoryDataPackage.m_InventoryData.Type == (int)BenefitType.Consumable;
        m_txtStackCounter.gameObject.SetActive(isVisible);
        if (!isVisible)
        {
            return;
        }

        // Concatenating with an empty string turns the number into its text.
        m_txtStackCounter.text = string.Empty + m_inventoryDataPackage.m_InventoryData.Value;
    }

    /// <summary>
    /// Enables the requirement level view of the slot.
    /// 
    /// Note: Only shows equipment required levels!
    /// </summary>
    private void InitializeRequirementLevelDisplay()
    {
        // When disabled, the requirement box is not touched and keeps whatever active state it
        // already had.
        if (!m_enableRequirementLabel)
        {
            return;   
        }

        EquipmentBalancingData balanceData = null;
        
        // An empty slot has no package, so the box is hidden.
        if (m_inventoryDataPackage != null && m_inventoryDataPackage.m_ItemBalancingData != null)
        {
            // The cast yields null for non-equipment items, which also hides the box.
            balanceData = m_inventoryDataPackage.m_ItemBalancingData as EquipmentBalancingData;
        }

        if (balanceData != null)
        {
            m_lvlRequirementBoxRoot.SetActive(true);
            m_lvlRequirementBoxText.text = balanceData.RequiredLevel.ToString();
        }
        else
        {
            m_lvlRequirementBoxRoot.SetActive(false);
        }
    }
}
