/*
 * Draws one inventory slot tile for equipment, talismans, spirits or currency. Depending on the
 * item type, Initialize chooses which parts to fill: icon, rarity frame, amount, equipped
 * checkmark, combat-power comparison arrow, fusion level, evolution stars and level requirement.
 * InventoryBlindSettings turns individual parts on or off. When an already initialized tile is
 * initialized again, ResetPreviousInitization first hides the parts the previous item showed.
 * SetToEmptyState resets the tile the same way and leaves only a default subtype icon. Pressing
 * and releasing shows and hides the shared item preview in certain UI states, ShowInfo invokes the
 * registered selection callbacks, and SetAdditionalState overlays selection icons or changes the
 * displayed amount.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Chimera.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using InventoryData = SAC.Shared.Models.InventoryData;
using SAC.Shared.Models;
public class InventoryBlind : MonoBehaviour
{

    #region Members

    /// <summary>
    /// Display switches read during initialization and handed on to the preview popup and the click
    /// callbacks; with no arguments, comparison arrows are off and every other part is on.
    /// </summary>
    public class InventoryBlindSettings
    {
        public bool m_EnableComparisonArrows;
        public bool m_EnableAmountDisplay;
        public bool m_EnableEquippedLabel;
        public bool m_EnableRequirementLabel;
        public bool m_EnableLevelDisplay;
        /// <summary>
        /// Is used to personalize the the display of an inventory blind. 
        /// Allows to to show or hidde labels as well as comparisson arrows or the underlying amount of and inventory.
        /// </summary>
        /// <param name="enableComparisonArrows"> If true, a green or red arrow is displayed in case a player already owns a better inventory in the same slot. </param>
        /// <param name="enableAmountDisplay"> If true, the amount of the underlying inventory is displayed, default is false.
        ///  Will be ignored in case the underlying inventory is an equipment </param>
        /// <param name="enableEquippedLabel"> If true, A checkmark displayed at the equipped inventory. </param>
        public InventoryBlindSettings(bool enableComparisonArrows = false,
            bool enableAmountDisplay = true,
            bool enableEquippedLabel = true,
            bool enableRequirementLabel = true,
            bool enableLevelDisplay = true)
        {
            m_EnableComparisonArrows = enableComparisonArrows;
            m_EnableAmountDisplay = enableAmountDisplay;
            m_EnableEquippedLabel = enableEquippedLabel;
            m_EnableRequirementLabel = enableRequirementLabel;
            m_EnableLevelDisplay = enableLevelDisplay;
        }

    }

    // Inventory Blind View References

    [SerializeField] private Image[] m_inventoryBlindIcons = null;
    /// <summary>
    /// Fallback icons indexed by subtype value minus one, used when no item sprite is found and the
    /// caller allows a default.
    /// </summary>
    [SerializeField] private List<Sprite> m_defaultSubTypeIcons = null;

    [SerializeField] private Image m_rarityBackgroundIcon = null;
    [SerializeField] private TextMeshProUGUI m_amountLabel = null;
    [SerializeField] private Animator m_inventoryBlindAnimator = null;
    [SerializeField] private GameObject m_equippedMarker = null;
    [SerializeField] private Image m_statComparisonArrow = null;
    [SerializeField] private TextMeshProUGUI m_fusionLevelText = null;
    /// <summary>
    /// One star per step of the equipment's maximum rarity; stars beyond that maximum are hidden.
    /// </summary>
    [SerializeField] private Image[] m_evolutionLevelStars = null;

    [SerializeField] private GameObject m_lvlRequirementLabel = null;
    [SerializeField] private TextMeshProUGUI m_lvlRequirementText = null;
    [SerializeField] private GameObject m_rewardSpawnFX = null;

    //Inventory Adittional State
    [SerializeField]
    private GameObject m_additionalStateIndicator = null;
    /// <summary>
    /// Overlay icon whose sprite SetAdditionalState picks for the Blocked, Selected and Locked
    /// states.
    /// </summary>
    [SerializeField]
    private Image m_additionalStateIcon = null;

    /// <summary>
    /// Shown only for spirit soul subtypes; see IsSpiritSoulSubType.
    /// </summary>
    [SerializeField]
    private GameObject m_SpiritSoulBorder = null;

    /// <summary>
    /// Optional box showing the required level; every access checks it for null, so it may be left
    /// unassigned.
    /// </summary>
    [SerializeField]
    private GameObject m_lvlRequirementBoxRoot = null;

    [SerializeField]
    private TextMeshProUGUI m_lvlRequirementBoxText = null;

    private InventoryDataPackage m_inventoryDataPackage;
    /// <summary>
    /// Multicast callback; Initialize removes a given delegate before adding it, so passing the
    /// same delegate repeatedly registers it once, while different delegates add up.
    /// </summary>
    private Action<InventoryData, InventoryBlindSettings> OnBlindClicked;

    private InventoryType m_inventoryType;
    private InventorySubType m_inventorySubType;
    /// <summary>
    /// True only after Initialize has run past the data check; it gates presses and releases and
    /// makes the next Initialize reset the tile first.
    /// </summary>
    private bool m_isInitialized;

    // Manages the appearance and intended behavior over the choosen subsclass
    private InventoryBlindSettings m_inventoryBlindSettings;
    // Indicates wether the inventoru blind is used in addition screen
    private AdditionalInventorySlotState m_additionalInventorySlotState;

    /// <summary>
    /// UI states in which pressing the tile opens the item preview; in any other state presses and
    /// releases are ignored.
    /// </summary>
    private readonly List<string> m_validInfoPopupUiStates = new List<string>
    {
        // Here we check if we are in the correct button to proceed with the infopopup
        "Menu_BattlePreparation", "Menu_BattleResult", "Menu_Shop", "Popup_Blitz", "Menu_PvP", "Menu_Leaderboards", "Popup_SpecialOffer"
    };

    /// <summary>
    /// Written by RefreshEquippedState: true only when the slot has an equipped item and this item
    /// is the one equipped.
    /// </summary>
    private bool m_isEquipment = false;
    #endregion

    /// <summary>
    /// These properties resolve on every access instead of caching; m_uiRoot and m_spriteAssignment
    /// use m_root without a null check.
    /// </summary>
    private Root m_root { get { return Root.Instance; } }
    private SpriteAssignment m_spriteAssignment { get { return m_root.SpriteAssignment; } }
    private UIRoot m_uiRoot { get { return m_root.Registry.GetMonoBehaviour<UIRoot>(); } }
    private ItemPreviewUIElement m_itemPreviewUIElement { get { return m_root != null ? m_root.Registry.GetMonoBehaviour<ItemPreviewUIElement>() : null; } }
    private CurrencyPreviewUIElement m_currencyPreviewUIElement { get { return m_root != null ? m_root.Registry.GetMonoBehaviour<CurrencyPreviewUIElement>() : null; } }

    public bool IsEquipment
    {
        get { return m_isEquipment; }
    }

    public AdditionalInventorySlotState AdditionalInventorySlotState
    {
        get { return m_additionalInventorySlotState; }
    }


    #region Initialization

    /// <summary>
    /// Initializes the inventory blind with a given inventory data.
    /// </summary>
    /// <param name="inventoryData"> Specifies the inventory data to looked for. </param>
    /// <param name="inventoryBlindSettings"> Specifies the appearance and behavior of an inventory. </param>
    /// <param name="blindSelectingAction"> Can be defined to execute a method on blind selection. </param>
    public void Initialize(InventoryData inventoryData, Action<InventoryData, InventoryBlindSettings> blindSelectingAction = null, InventoryBlindSettings inventoryBlindSettings = null)
    {
        // A null argument falls back to the default settings.
        m_inventoryBlindSettings = inventoryBlindSettings ?? new InventoryBlindSettings();

        m_inventoryType = (InventoryType)inventoryData.Type;
        m_inventorySubType = (InventorySubType)inventoryData.Subtype;

        // Removing first and then adding keeps one delegate from being registered twice when
        // Initialize runs again.
        if (blindSelectingAction != null)
        {
            OnBlindClicked -= blindSelectingAction;
            OnBlindClicked += blindSelectingAction;
        }

        // The type fields are already updated at this point, and the reset only hides shared
        // parts, so its order relative to them does not matter.
        if (m_isInitialized)
        {
            ResetPreviousInitization();
        }

        // Create the inventory package
        m_inventoryDataPackage = new InventoryDataPackage(inventoryData);
        

        // On this path no part is filled and m_isInitialized stays false, so presses on the tile
        // do nothing.
        if (m_inventoryDataPackage == null || m_inventoryDataPackage.m_InventoryData == null)
        {
            return;
        }

        // Initialize UI with inventory data
        name = m_inventoryDataPackage.m_InventoryName;

        // Only currency passes false, so it never falls back to a subtype default icon. Types not
        // listed here get nothing filled but are still marked initialized.
        switch (m_inventoryType)
        {
            case InventoryType.WEAPON:
            case InventoryType.HELMET:
            case InventoryType.ARMOR:
                InitializeIcon(true);
                InitializeRarityBackground();
                RefreshEquippedState();
                InitializeRequirementLevelDisplay();
                InitializeFusionAndEvolutionState();
                break;
            case InventoryType.TALISMAN:
                InitializeIcon(true);
                InitializeAmountLabel();
                InitializeRarityBackground();
                RefreshEquippedState();
                break;
            case InventoryType.SPIRIT:
                InitializeIcon(true);
                InitializeAmountLabel();
                InitializeRarityBackground();
                break;
            case InventoryType.CURRENCY:
                InitializeIcon(false);
                InitializeAmountLabel();
                break;
        }
        

        m_isInitialized = true;
    }

    #region Initialization

    /// <summary>
    /// Currency sprites come from SpriteAssignment by a name built from the subtype, while other
    /// items use the icon name from balancing data through the asset service. Image 0 shows item
    /// sprites and image 1 shows currency.
    /// </summary>
    private void InitializeIcon(bool setSubtypeDefaultIcon)
    {
        Sprite itemIcon = null;

        if (m_inventoryType == InventoryType.CURRENCY)
        {
            // The enum member name is inserted as it is, so renaming a currency subtype changes
            // which sprite is looked up.
            var iconName = string.Format("Icon_{0}_Large", m_inventorySubType.ToString());
            if (!string.IsNullOrEmpty(iconName))
            {
                m_spriteAssignment.TryGetSprite(iconName, out itemIcon);
            }
        }
        else if (m_inventoryDataPackage != null && m_inventoryDataPackage.m_ItemBalancingData != null)
        {
            string iconName = m_inventoryDataPackage.m_ItemBalancingData.IconName;

            if (!string.IsNullOrEmpty(iconName))
            {
                DIContainer.AssetService.TryGetInterfaceSprite(iconName, out itemIcon);
            }
        }

        Image blindIcon = null;
        // A sprite is assigned only when at least two images are configured; with a single image,
        // only the visibility toggle below applies to it.
        if (m_inventoryBlindIcons.Length > 1)
        {
            blindIcon = m_inventoryType != InventoryType.CURRENCY ? m_inventoryBlindIcons[0] : m_inventoryBlindIcons[1];
        }

        if (blindIcon != null)
        {
            if (itemIcon != null) blindIcon.sprite = itemIcon;
            else if (setSubtypeDefaultIcon)
            {
                // Subtype value 1 maps to index 0. Value 0, or an index past the list, leaves the
                // image with its previous sprite.
                var iconIndex = (int)m_inventorySubType - 1;
                if (iconIndex >= 0 && iconIndex < m_defaultSubTypeIcons.Count && m_defaultSubTypeIcons[iconIndex] != null)
                {
                    blindIcon.sprite = m_defaultSubTypeIcons[iconIndex];
                }
            }

            blindIcon.SetNativeSize();
        }

        // Currency shows image 1 and hides image 0; every other type does the reverse.
        bool isIconShownFromSprite = m_inventoryType != InventoryType.CURRENCY;

        if (m_inventoryBlindIcons.Length > 0)
        {
            m_inventoryBlindIcons[0].gameObject.SetActive(isIconShownFromSprite);
        }
        if (m_inventoryBlindIcons.Length > 1)
        {
            m_inventoryBlindIcons[1].gameObject.SetActive(!isIconShownFromSprite);
        }

        // Runs for every type, including currency and the empty state, so the border always
        // matches the current subtype.
        m_SpiritSoulBorder.SetActive(IsSpiritSoulSubType(m_inventorySubType));
    }


    /// <summary>
    /// Spirit souls return without touching the frame, so they keep the background from the scene
    /// or from the last reset.
    /// </summary>
    private void InitializeRarityBackground()
    {
        // Special for SpiritSouls
        if (IsSpiritSoulSubType(m_inventorySubType))
        {
            return;
        }

        int rarityIndex = 0;
        if (m_inventoryDataPackage != null && m_inventoryDataPackage.m_ItemBalancingData != null)
        {
            rarityIndex = m_inventoryDataPackage.m_ItemBalancingData.Rarity;
        }

        // Fallback if rarity is zero for some reason
        if (rarityIndex < (int)ItemRarity.Common || rarityIndex > (int)ItemRarity.Artifact)
        {
            // Any rarity outside the Common to Artifact range, such as 0, is drawn as Common and
            // logged.
            rarityIndex = (int)ItemRarity.Common;
            DebugLog.Error(GetType(), "The rarity for item: " + m_inventoryDataPackage.m_InventoryName + " is 0 or not set correctly. Please fix in balancing!");
        }

        // Get specific rarity sprite
        Sprite raritySprite;
        // The sprite name is "InventorySlot_" plus the rarity enum name, so Common gives
        // "InventorySlot_Common", the same sprite the reset uses.
        if (m_spriteAssignment.TryGetSprite("InventorySlot_" + GetRarityName(rarityIndex), out raritySprite))
        {
            m_rarityBackgroundIcon.sprite = raritySprite;
        }
    }

    private void InitializeAmountLabel()
    {
        // The text is always updated; the setting only decides whether the label is visible.
        m_amountLabel.text = DIContainer.FormattingHelper.FormatNumberToDK(m_inventoryDataPackage.m_InventoryData.Value);
        m_amountLabel.gameObject.SetActive(m_inventoryBlindSettings.m_EnableAmountDisplay);
    }

    /// <summary>
    /// Public so callers can update the checkmark and arrow after equipment changes; it compares
    /// against whatever is equipped in this item's subtype slot.
    /// </summary>
    public void RefreshEquippedState()
    {
        // refresh the state of this blind
        InventoryData inventoryData = m_root.Character.GetEquippedInventory((InventorySubType)m_inventoryDataPackage.m_InventoryData.Subtype);
        // An empty slot makes the arrow path below show an up arrow without comparing anything.
        bool hasAnyEquipmentInSlot = inventoryData != null;
        m_isEquipment = hasAnyEquipmentInSlot && m_root.Character.IsItemEquipped(m_inventoryDataPackage.m_InventoryData);

        m_equippedMarker.SetActive(m_isEquipment && m_inventoryBlindSettings.m_EnableEquippedLabel);

        if (m_inventoryDataPackage.m_InventoryData.Type == (int)InventoryType.TALISMAN)
        {
            return; // Talismans have no stat comparison arrows
        }

        // The arrow image is hidden for the equipped item itself and enabled for any other item;
        // it only becomes visible when its game object is activated below.
        m_statComparisonArrow.enabled = !m_isEquipment;

        // When comparison is off, the arrow object stays in whatever state the last reset left it,
        // which is inactive.
        if (!m_isEquipment && ItemIsEquipable(m_inventoryType) && m_inventoryBlindSettings.m_EnableComparisonArrows)
        {
            m_statComparisonArrow.gameObject.SetActive(true);

            Sprite statComparisonSprite = null;
            if (!hasAnyEquipmentInSlot)
            {
                m_spriteAssignment.TryGetSprite("StatComparison_Up", out statComparisonSprite);
            }
            else
            {
                //Refined to combatpower for the items
                float myCombatPower = DIContainer.Inventory.GetCombatPower(m_inventoryDataPackage.m_InventoryData);
                // Combat power comes from the inventory service for both items. For example, 120
                // against an equipped 100 shows the up arrow, and 80 against 100 shows the down
                // arrow.
                float equippedCombatPower = DIContainer.Inventory.GetCombatPower(inventoryData);

                // Exactly equal values hide the arrow, because no sprite applies.
                if (myCombatPower == equippedCombatPower)
                {
                    m_statComparisonArrow.enabled = false;
                }
                else
                {
                    m_spriteAssignment.TryGetSprite(myCombatPower > equippedCombatPower ? "StatComparison_Up" : "StatComparison_Down", out statComparisonSprite);
                }
            }

            if (statComparisonSprite != null)
            {
                m_statComparisonArrow.sprite = statComparisonSprite;
            }
        }
    }

    private void InitializeFusionAndEvolutionState()
    {
        SetFusionLevel();

        int equipmentRarity = 0;
        int equipmentMaxRarity = 0;
        EquipmentBalancingData equipmentBalancing = null;
        if (m_inventoryDataPackage != null && m_inventoryDataPackage.m_ItemBalancingData != null)
        {
            equipmentBalancing = m_inventoryDataPackage.m_ItemBalancingData as EquipmentBalancingData;
        }
        if (equipmentBalancing != null)
        {
            equipmentRarity = equipmentBalancing.Rarity;
            equipmentMaxRarity = equipmentBalancing.MaxRarity;
        }

        // update evolution level
        if (m_evolutionLevelStars != null && m_evolutionLevelStars.Length > 0)
        {
            //Preset the number of stars
            m_evolutionLevelStars[0].transform.parent.gameObject.SetActive(true);

            // Stars are driven by equipment balancing only; non-equipment gets a max rarity of 0,
            // so every star is hidden.
            for (int i = 0; i < m_evolutionLevelStars.Length; i++)
            {
                if (m_evolutionLevelStars[i] == null)
                {
                    DebugLog.Error(GetType(), string.Format("evolution level star at Index {0} = null", i));
                    continue;
                }

                // With rarity 2, max rarity 4 and five stars: stars 0 and 1 are full, stars 2 and
                // 3 are empty, and star 4 is hidden.
                if (i >= equipmentMaxRarity)
                {
                    if (i < m_evolutionLevelStars.Length)
                    {
                        m_evolutionLevelStars[i].gameObject.SetActive(false);
                    }
                    continue;
                }

                Sprite evolutionSprite;
                var spriteName = equipmentRarity > i ? "Star" : "Star_Empty";
                // If the sprite is missing, the star keeps its previous sprite and active state,
                // which after a reset is hidden.
                if (m_spriteAssignment.TryGetSprite(spriteName, out evolutionSprite))
                {
                    m_evolutionLevelStars[i].sprite = evolutionSprite;
                    m_evolutionLevelStars[i].gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Sets the fusion level of a inventory blind. Can be set from another class to force a fusion level display with a given fusion level. 
    /// </summary>
    /// <param name="overrideFusionLevel"> Specifies the fusion level. Set above 0 to use the given fusion level. Set to 0 or less to get the fusion level from the inventory data. </param>
    public void SetFusionLevel(int overrideFusionLevel = 0)
    {
        // Update fusion level
        int fusionLevel = overrideFusionLevel > 0 ? overrideFusionLevel : m_inventoryDataPackage.m_InventoryData.Value;

        // Without an override, the item's Value is used as the fusion level; this is the same
        // field the amount label shows. Only exactly zero hides the text; for example, an override
        // of 3 shows "3".
        if (fusionLevel == 0)
        {
            m_fusionLevelText.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            m_fusionLevelText.transform.parent.gameObject.SetActive(true);
            m_fusionLevelText.text = fusionLevel.ToString();
        }
    }


    private void InitializeRequirementLevelDisplay()
    {
        // With both parts turned off, the requirement parts stay as the last reset left them.
        if (!m_inventoryBlindSettings.m_EnableRequirementLabel && !m_inventoryBlindSettings.m_EnableLevelDisplay)
        {
            return;
        }

        // Items that are not equipment have a required level of 0, so any character level meets
        // it.
        int characterLevel = m_root.Character.GetCurrentLevel();
        int requiredLevel = 0;
        EquipmentBalancingData equipmentBalancing = null;
        if (m_inventoryDataPackage != null && m_inventoryDataPackage.m_ItemBalancingData != null)
        {
            equipmentBalancing = m_inventoryDataPackage.m_ItemBalancingData as EquipmentBalancingData;
        }
        if (equipmentBalancing != null)
        {
            requiredLevel = equipmentBalancing.RequiredLevel;
        }

        // Check level requirment
        if (characterLevel >= requiredLevel || !m_inventoryBlindSettings.m_EnableRequirementLabel)
        {
            // For example, at character level 10 with required level 15, the branch below runs and
            // writes 15 into the localized level template.
            m_lvlRequirementLabel.transform.parent.gameObject.SetActive(false);
        }
        else if (m_inventoryBlindSettings.m_EnableRequirementLabel)
        {
            m_lvlRequirementLabel.transform.parent.gameObject.SetActive(true);
            m_lvlRequirementLabel.SetActive(true);
            m_lvlRequirementText.text = string.Format(DIContainer.LocaService.Tr("generic_txt_levelnumber"), requiredLevel);
        }

        // The box shows the required level even when the character already meets it. Invariant
        // culture keeps the digits the same in every locale.
        if (m_inventoryBlindSettings.m_EnableLevelDisplay)
        {
            if (m_lvlRequirementBoxRoot != null)
            {
                m_lvlRequirementBoxRoot.SetActive(true);
            }
            if (m_lvlRequirementBoxText != null)
            {
                m_lvlRequirementBoxText.text = requiredLevel.ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    #endregion

    // Triggered by clicking the blind. Blindselecting action needs to be set before and be fetchable by this function
    public void ShowInfo()
    {
        // A callback exists only if some earlier Initialize call received a delegate.
        if (OnBlindClicked != null)
        {
            OnBlindClicked.Invoke(m_inventoryDataPackage.m_InventoryData, m_inventoryBlindSettings);
        }
    }

    // Triggered by a EventTrigger OnPointerDown
    public void OnPress()
    {
        // Plays the sound and shows the preview element before checking for it; the popup content
        // is filled only if the registry has an ItemPreviewUIElement.
        if (m_isInitialized && m_uiRoot != null && m_validInfoPopupUiStates.Contains(m_uiRoot.CurrentState))
        {
            m_root.AudioManager.PlayFromAsset("Sfx_UI_TooltipOpen");

            m_uiRoot.ShowUIElement("Element_ItemPreview");

            // Create infopopup
            if (m_itemPreviewUIElement != null)
            {
                m_itemPreviewUIElement.InitializeInfoPopup(m_inventoryDataPackage.m_InventoryData, m_inventoryBlindSettings, transform.position);
            }
        }
    }

    // Triggered by a EventTrigger OnPointerUp
    public void OnRelease()
    {
        // Checks the same conditions as OnPress, so if the UI state changes between press and
        // release, the element is not hidden here.
        if (m_isInitialized && m_uiRoot != null && m_validInfoPopupUiStates.Contains(m_uiRoot.CurrentState))
        {
            m_uiRoot.HideUIElement("Element_ItemPreview");
        }
    }

    // Public Methods

    public InventorySubType GetSubType()
    {
        // Needs a data package, so it must not be called after SetToEmptyState, which clears the
        // package.
        return (InventorySubType)m_inventoryDataPackage.m_InventoryData.Subtype;
    }

    /// <summary>
    /// Forces an initialized inventory blind to an empty state. 
    /// </summary>
    /// <param name="inventorySubType"> Specifies the inventory subtype to to watch for the correct icon. </param>
    public void SetToEmptyState(InventorySubType inventorySubType)
    {
        // Type and subtype are set before the reset and icon steps because InitializeIcon picks
        // its path from them. With no package, non-currency items fall back to the subtype default
        // icon.
        m_inventorySubType = inventorySubType;
        m_inventoryType = DIContainer.InventoryHelper.GetInventoryTypeFromInventorySubType(inventorySubType);
        m_inventoryDataPackage = null;
        ResetPreviousInitization();
        InitializeIcon(true);
    }

    private void ResetPreviousInitization()
    {
        // Reverses every optional part that Initialize may have turned on, so a reused tile shows
        // nothing from its previous item.
        foreach (var evolutionStar in m_evolutionLevelStars)
        {
            evolutionStar.gameObject.SetActive(false);
        }

        m_fusionLevelText.transform.parent.gameObject.SetActive(false);
        m_statComparisonArrow.gameObject.SetActive(false);
        m_equippedMarker.SetActive(false);
        m_lvlRequirementLabel.transform.parent.gameObject.SetActive(false);

        if (m_lvlRequirementBoxRoot != null)
        {
            m_lvlRequirementBoxRoot.SetActive(false);
        }

        Sprite raritySprite;
        // Puts back the Common frame, because spirit souls skip InitializeRarityBackground and
        // would otherwise keep an old frame.
        if (m_spriteAssignment.TryGetSprite("InventorySlot_Common", out raritySprite))
        {
            m_rarityBackgroundIcon.sprite = raritySprite;
        }

        m_amountLabel.gameObject.SetActive(false);

        // Cleared so presses are ignored until the next successful Initialize.
        m_isInitialized = false;
    }

    public void PlayRewardAnimFx()
    {
        // The animator needs a "Spawn" trigger parameter; the effect instance is parented to the
        // tile and keeps its world position.
        m_inventoryBlindAnimator.SetTrigger("Spawn");

        var rewardSpawnFX = Instantiate(m_rewardSpawnFX);
        rewardSpawnFX.transform.SetParent(transform);
    }

    public void SetAdditionalState(AdditionalInventorySlotState state)
    {
        if (m_additionalStateIndicator == null || m_additionalStateIcon == null)
        {
            return;
        }

        // The indicator is shown for Blocked, Selected, Locked and any other value, and hidden for
        // Unselected, Add and Deduct.
        m_additionalStateIndicator.SetActive((state != AdditionalInventorySlotState.Unselected && 
            state != AdditionalInventorySlotState.Deduct && 
            state != AdditionalInventorySlotState.Add));

        // The state is stored before the switch, so Add and Deduct are also readable through
        // AdditionalInventorySlotState.
        m_additionalInventorySlotState = state;

        if (state == AdditionalInventorySlotState.Unselected)
        {
            return;
        }

        string additionalIconSpriteType = string.Empty;

        switch (state)
        {
            case AdditionalInventorySlotState.Blocked:
                additionalIconSpriteType = "Icon_Cancel";
                break;
            case AdditionalInventorySlotState.Selected:
                additionalIconSpriteType = "Icon_Accept";
                break;
            case AdditionalInventorySlotState.Locked:
                additionalIconSpriteType = "Icon_Locked";
                break;
            case AdditionalInventorySlotState.Add:
                // Add and Deduct change the package's InventoryData Value by one and redraw the
                // amount label without setting an icon.
                m_inventoryDataPackage.m_InventoryData.Value++;
                InitializeAmountLabel();
                return;
            case AdditionalInventorySlotState.Deduct:
                m_inventoryDataPackage.m_InventoryData.Value--;
                InitializeAmountLabel();
                return;
            // States without a case are logged and set no icon.
            default:
                DebugLog.Error(GetType(), "Not suported state!");
                return;
        }
        Sprite additionalIconStateSprite;
        if (!string.IsNullOrEmpty(additionalIconSpriteType) &&
            m_spriteAssignment.TryGetSprite(additionalIconSpriteType, out additionalIconStateSprite))
        {
            m_additionalStateIcon.sprite = additionalIconStateSprite;
        }

        // Runs even when no sprite was found, resizing the icon to its current sprite.
        m_additionalStateIcon.SetNativeSize();
    }

    private string GetRarityName(int rarity)
    {
        // Returns the enum member name; an integer with no matching member gives its digits
        // instead.
        return ((ItemRarity)rarity).ToString();
    }

    /// <summary>
    /// Currency and spirits are not equipable, so they never get a comparison arrow.
    /// </summary>
    private bool ItemIsEquipable(InventoryType inventoryType)
    {
        switch (inventoryType)
        {
            case InventoryType.WEAPON:
            case InventoryType.HELMET:
            case InventoryType.ARMOR:
            case InventoryType.TALISMAN:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Membership test against a fixed set of spirit soul subtypes; the list is built anew on every
    /// call.
    /// </summary>
    private bool IsSpiritSoulSubType(InventorySubType inventorySubType)
    {
        List<InventorySubType> spiritSoulSubTypes = new List<InventorySubType>()
        {
            InventorySubType.SPIRIT_SOUL_ANUBIS,
            InventorySubType.SPIRIT_SOUL_ANUPUAT,
            InventorySubType.SPIRIT_SOUL_APEP,
            InventorySubType.SPIRIT_SOUL_HATHOR,
            InventorySubType.SPIRIT_SOUL_RA,
            InventorySubType.SPIRIT_SOUL_MAAT,
            InventorySubType.SPIRIT_SOUL_SACHMET,
            InventorySubType.SPIRIT_SOUL_SATIS,
            InventorySubType.SPIRIT_SOUL_SETH,
            InventorySubType.SPIRIT_SOUL_THOT,
            InventorySubType.SPIRIT_SOUL_APEP_MINI,
            InventorySubType.SPIRIT_SOUL_ANPUAT_MINI
        };
        if (spiritSoulSubTypes.Contains(inventorySubType))
        {
            return true;
        }

        return false;

    }

    #endregion
}
