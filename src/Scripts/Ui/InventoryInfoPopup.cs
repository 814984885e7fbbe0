/*
 * Shows the details of one inventory item in a Unity popup and carries out the actions its buttons
 * offer. Initialize wraps the item in an InventoryDataPackage and stores the callbacks and calling
 * menu. It then fills the header and info box, switches on the object groups configured for the
 * item's subtype, and fills the sections that suit the item type. It can also queue a delayed
 * nested tooltip (material loot locations or a rune recipe) and finally sets up the footer. The
 * button handlers all read the package, callbacks and menu stored by Initialize, so Initialize
 * must run before any of them. Equip and sell change character and inventory state and report back
 * through the close callback; enhance, forge, shop and spirits pop the UI stack and route to other
 * scenes.
 */
using System.Collections.Generic;
using Chimera.UI;
using Assets.Scripts.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryInfoPopup : MonoBehaviour
{
    /// <summary>
    /// Inspector-configured list of features where items of one subtype can be found;
    /// InitializeMaterialLootLocation picks the entry whose subtype equals the item's subtype and
    /// builds one list element per assignment.
    /// </summary>
    [System.Serializable]
    private class LootChancePerSubType
    {
        public InventorySubType m_InventorySubType;
        public List<LootChanceAssignment> m_LootChanceAssignments;
    }

    /// <summary>
    /// Pairs a feature with its loot chance; both values are handed unchanged to a
    /// LootLocationGoToListElement.
    /// </summary>
    [System.Serializable]
    private class LootChanceAssignment
    {
        public FeatureType m_FeatureType;
        public FeatureLootChance m_FeatureLootChance;
    }

    /// <summary>
    /// Maps subtypes to the objects to switch on for them. When several entries list the same
    /// subtype, m_OnlyActiveInMenu is compared with the calling menu to pick one. The entry whose
    /// list contains InventorySubType.None acts as the master list of objects that
    /// SetNeccessaryElementsEnabled may switch off.
    /// </summary>
    [System.Serializable]
    private class InventoryTypeAssignment
    {
        public string m_OnlyActiveInMenu;
        public NestedTooltipState m_NestedTooltipState;
		public List<InventorySubType> m_InventoryTypes;
        public List<GameObject> m_ObjectsToEnable;
    }

    /// <summary>
    /// Popup heights are applied only when Initialize is called with isPreviewTooltip set;
    /// otherwise the popup keeps its current height.
    /// </summary>
    private const float PopupHeightForEquipment = 510f;
    private const float PopupHeightForNonEquipment = 290f;

    [SerializeField] private GameObject m_closeButton;

    [SerializeField] private RectTransform m_headerTransform;
    [SerializeField] private ItemInfoBoxBlind m_itemInfoBox;

    /// <summary>
    /// Parallel row lists indexed by one counter in InitializeAdditionalStats. Names must hold at
    /// least as many rows as the item has additional stats, and values at least as many rows as
    /// names, because both are indexed without a bounds check.
    /// </summary>
    [SerializeField] private List<TextMeshProUGUI> m_txtStatNames;
    [SerializeField] private List<TextMeshProUGUI> m_txtStatValues;

    [SerializeField] private Image m_skillIcon;
    [SerializeField] private GameObject m_skillIconBorder;
    [SerializeField] private TextMeshProUGUI m_txtSkillName;
    [SerializeField] private TextMeshProUGUI m_txtSkillDescription;

    [SerializeField] private TextMeshProUGUI m_txtFusionLevel;

    [SerializeField] private TextMeshProUGUI m_txtSellValue;
	[SerializeField] private TextMeshProUGUI m_txtRequiredLevel;
    [SerializeField] private GameObject m_requiredLevelHeaderRoot;
    [SerializeField] private TextMeshProUGUI m_txtRequiredLevelHeader;
	[SerializeField] private TextMeshProUGUI m_txtEquipButton;
	[SerializeField] private AnimatedButton m_enhanceButton;
	[SerializeField] private TextMeshProUGUI m_txtEnhanceButton;
	[SerializeField] private AnimatedButton m_equipButton;
    [SerializeField] private AnimatedButton m_goToForgeButton;

    [SerializeField] private GameObject m_noAttributesIndicator;
    [SerializeField] private GameObject m_noSkillsIndicator;
    [SerializeField] private TextMeshProUGUI m_txtNonEquipmentDescription;

	[SerializeField] [Header("Material Location")] private Transform m_whereToGetPrefabRoot;
    [SerializeField] private GameObject m_whereToGetPrefab;
    [SerializeField] private List<LootChancePerSubType> m_lootChancePerSubTypes;

    [SerializeField] [Header("Runes")] private GameObject m_runeRecipePrefab;
    [SerializeField] private Transform m_runeRecipeTooltipRoot;
    [SerializeField] private AnimatedButton m_createInForgeButton;


    [SerializeField] [Header("InventoryType Assignment")] private List<InventoryTypeAssignment> m_inventoryTypeAssignments;


    /// <summary>
    /// Set by InititializeEnhanceButton and read by OnEnhanceButtonPressed to choose between the
    /// Enhance and Evolve upgrade categories.
    /// </summary>
    private bool m_isItemEnhancable;
    /// <summary>
    /// Invoked only by the private ClosePopup overload, with the subtype to refresh and whether the
    /// inventory changed.
    /// </summary>
    private System.Action<InventorySubType, bool> m_closeCallback;
    /// <summary>
    /// Receives a continuation; when set, the enhance and forge handlers open the upgrade scene
    /// only once this callback runs that continuation.
    /// </summary>
    private System.Action<System.Action> m_saveCallback;
    private InventoryDataPackage m_inventoryDataPackage;
    private InventoryBlind.InventoryBlindSettings m_inventoryBlindSettings;
    /// <summary>
    /// UI state name of the menu that opened the popup. It selects among duplicate type
    /// assignments, gates OnCreateInForgeButtonPressed, and is passed on to loot location elements.
    /// </summary>
    private string m_callingMenu;
    /// <summary>
    /// Recorded while the delayed rune recipe rows are built, when a needed material is a
    /// Blueprint. It stays null until that delayed work has run.
    /// </summary>
    private InventoryData m_lastBlueprintInventoryData;
    /// <summary>
    /// Fetched once on the first Initialize and refreshed after equipping or selling so displayed
    /// attributes match the new equipment.
    /// </summary>
    private UIElementAttributes m_uiElementAttributes;

    /// <summary>
    /// This and the following accessors resolve through the registry on every access; none of them
    /// is cached.
    /// </summary>
    private Root m_root
    {
        get { return Root.Instance; }
    }

    private UIRoot m_uiRoot
    {
        get { return m_root.Registry.GetMonoBehaviour<UIRoot>(); }
    }

    private ResourcesUIElement m_resourcesBar
    {
        get { return m_root.Registry.GetMonoBehaviour<ResourcesUIElement>(); }
    }

    private SACAssetProvider m_assetProvider
    {
        get { return m_root.Registry.GetMonoBehaviour<SACAssetProvider>(); }
    }

    private CharacterUIScene m_characterUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<CharacterUIScene>(); }
    }

    private SkillsUIScene m_skillsUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<SkillsUIScene>(); }
    }

    private UpgradeUIScene m_upgradeUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<UpgradeUIScene>(); }
    }

    private InventoryPopupUIScene m_inventoryPopupUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<InventoryPopupUIScene>(); }
    }

    /// <summary>
    /// Returns true only for material, consumable, currency and spirit skill items, telling the
    /// caller to show its no-skills indicator; equipment, unknown types and null data return false.
    /// The package and callbacks are stored first because every Initialize* step below reads them.
    /// </summary>
    public bool Initialize(InventoryData inventoryData, InventoryBlind.InventoryBlindSettings inventoryBlindSettings, System.Action<InventorySubType, bool> closeCallback, bool showCloseButton, bool isPreviewTooltip, bool isNoSkillAllowed, System.Action<System.Action> saveInventoryChangesCallback = null, string callingMenu = null)
    {
        if (inventoryData == null)
        {
            DebugLog.Error(GetType(), "Can't initialize InventoryInfoPopup, because the InventoryData is null!");
            return false;
        }

        // Looked up lazily and only once, so repeated Initialize calls reuse the same reference.
        if (m_root != null && m_uiElementAttributes == null)
        {
            m_uiElementAttributes = m_root.Registry.GetMonoBehaviour<UIElementAttributes>();
        }

        m_inventoryDataPackage = new InventoryDataPackage(inventoryData);
        m_inventoryBlindSettings = inventoryBlindSettings;
        m_closeCallback = closeCallback;
        m_saveCallback = saveInventoryChangesCallback;
        m_callingMenu = callingMenu;

        InitializeHeader(showCloseButton);
        InitializeInfoBox();
        // Must run before the nested tooltip switch, because the assignment it returns decides
        // which nested content is built.
        InventoryTypeAssignment inventoryTypeAssignmentInUse = SetNeccessaryElementsEnabled((InventorySubType) inventoryData.Subtype);
        bool isNoSkillsIndicatorActive = false;

        // Types not listed here get no type-specific section, yet the nested tooltip and footer
        // still run.
        switch (((InventoryType) inventoryData.Type))
        {
            case InventoryType.Weapon:
            case InventoryType.Armor:
            case InventoryType.Accessory:
            case InventoryType.Prisma:
                if (isPreviewTooltip)
                {
                    InitializePopupHeight(PopupHeightForEquipment);
                }
                InitializeEquipButton();
                InitializeAdditionalStats();
                InitializeWeaponSkill(isNoSkillAllowed);
                break;
            case InventoryType.Material:
            case InventoryType.Consumable:
            case InventoryType.Currency:
                if (isPreviewTooltip)
                {
                    InitializePopupHeight(PopupHeightForNonEquipment);
                }
                InitializeNonEquipmentDescription();
                isNoSkillsIndicatorActive = true;
                break;
            case InventoryType.SpiritSkill:
                if (isPreviewTooltip)
                {
                    InitializePopupHeight(PopupHeightForNonEquipment);
                }
                InitializeNonEquipmentDescription();
                InitializeEquipButton();
                isNoSkillsIndicatorActive = true;
                break;
        }

        // Any other state builds no nested content. Both builders defer their work by 0.1 seconds,
        // so this content appears after Initialize has returned.
        switch (inventoryTypeAssignmentInUse.m_NestedTooltipState)
        {
            case NestedTooltipState.CrystalLocation:
                InitializeMaterialLootLocation();
                break;
            case NestedTooltipState.RuneRecipe:
                InitializeRuneRecipeDisplay();
                break;
        }

        // Runs for every type. Its required-level check can disable the equip button prepared
        // above.
        InitializeFooter();

        return isNoSkillsIndicatorActive;
    }

    /// <summary>
    /// Example: if the subtype matches two assignments and the calling menu equals one entry's
    /// m_OnlyActiveInMenu, that entry wins; otherwise the first match in list order is used. The
    /// list needs a None entry and at least one entry for the subtype, since both results are
    /// dereferenced without a check.
    /// </summary>
    private InventoryTypeAssignment SetNeccessaryElementsEnabled(InventorySubType inventoryType)
    {
        List<GameObject> allInventoryTypesObjectsToEnable = m_inventoryTypeAssignments.Find(assignment => assignment.m_InventoryTypes.Contains(InventorySubType.None)).m_ObjectsToEnable;
		List<InventoryTypeAssignment> assignments = m_inventoryTypeAssignments.FindAll(assignment => assignment.m_InventoryTypes.Contains(inventoryType));

        List<GameObject> objectsToEnable = new List<GameObject>();
        InventoryTypeAssignment inventoryTypeAssignmentInUse = null;
        if (assignments.Count > 1)
        {
            // With two or more matches and no menu match, the null-coalescing falls back to the
            // first match rather than failing.
            inventoryTypeAssignmentInUse = assignments.Find(inventoryTypeAssignment => inventoryTypeAssignment.m_OnlyActiveInMenu == m_callingMenu) ?? assignments[0];
            objectsToEnable = inventoryTypeAssignmentInUse.m_ObjectsToEnable;
        }
        else
        {
			inventoryTypeAssignmentInUse = assignments[0];
			objectsToEnable = inventoryTypeAssignmentInUse.m_ObjectsToEnable;
        }

        // Only objects named in the None entry can be switched off. An object that is in neither
        // list keeps whatever state it had.
        List<GameObject> objectsToDisable = allInventoryTypesObjectsToEnable.FindAll(assignedObject => !objectsToEnable.Contains(assignedObject));
        foreach (GameObject objectToDisable in objectsToDisable)
        {
            if (objectToDisable != null)
            {
                objectToDisable.SetActive(false);
            }
        }

        foreach (GameObject objectToEnable in objectsToEnable)
        {
            if (objectToEnable != null)
            {
                objectToEnable.SetActive(true);
            }
        }

        return inventoryTypeAssignmentInUse;
    }

    /// <summary>
    /// Does nothing when the popup has no RectTransform.
    /// </summary>
    private void InitializePopupHeight(float value)
    {
        RectTransform thisTransform = GetComponent<RectTransform>();
        if (thisTransform == null)
        {
            return;
        }

        thisTransform.SetHeight(value);
    }

    /// <summary>
    /// The required-level root is hidden first so a reused popup does not keep the previous item's
    /// level. It is shown only for equipment whose balancing is EquipmentBalancingData.
    /// </summary>
    private void InitializeHeader(bool showCloseButton)
    {
        if (m_closeButton != null)
        {
            m_closeButton.SetActive(showCloseButton);
        }

        if (m_requiredLevelHeaderRoot != null)
        {
            m_requiredLevelHeaderRoot.SetActive(false);
            if (m_txtRequiredLevelHeader != null && m_inventoryDataPackage.m_InventoryData.IsEquipment())
            {
                EquipmentBalancingData equipmentBalancingData = m_inventoryDataPackage.m_ItemBalancingData as EquipmentBalancingData;
                if (equipmentBalancingData != null)
                {
                    m_requiredLevelHeaderRoot.SetActive(true);
                    m_txtRequiredLevelHeader.text = equipmentBalancingData.RequiredLevel.ToString();
                }
            }
        }
    }

    private void InitializeInfoBox()
    {
        if (m_itemInfoBox != null)
        {
            m_itemInfoBox.InitializeInfoBox(m_inventoryDataPackage.m_InventoryData, m_inventoryBlindSettings);
        }
    }

    /// <summary>
    /// Fills the stat rows from the equipment's AdditionalStats, using "attribute_" plus the
    /// lowercased stat name as the localisation key. Without equipment balancing, the no-attributes
    /// indicator shows and every row is cleared. An empty dictionary hides the indicator but still
    /// leaves all rows blank.
    /// </summary>
    private void InitializeAdditionalStats()
    {
        Dictionary<string, float> additionalStats = null;
        EquipmentBalancingData equipmentBalancingData = m_inventoryDataPackage.m_ItemBalancingData as EquipmentBalancingData;

        if (equipmentBalancingData != null)
        {
            additionalStats = equipmentBalancingData.AdditionalStats;
        }

        int usedStats = 0;
        if (m_noAttributesIndicator != null)
        {
            m_noAttributesIndicator.SetActive(additionalStats == null);
        }
        if (additionalStats != null)
        {
            foreach (string attributeName in additionalStats.Keys)
            {
                m_txtStatNames[usedStats].text = DIContainer.LocaService.Tr("attribute_" + attributeName.ToLower());

                string statValue = "+";
                // Percentage stats are scaled by 100. For example, CritDamageFlat 0.25 becomes
                // "+25%", while a plain stat of 12 becomes "+12".
                if (attributeName.Contains("PerCent") || attributeName == "ThornsFlat" || attributeName == "PenetrationFlat" || attributeName == "CritDamageFlat" || attributeName == "CriticalChanceFlat" || attributeName == "EvasionChanceFlat")
                {
                    statValue += (additionalStats[attributeName] * 100) + "%";
                }
                else
                {
                    statValue += additionalStats[attributeName];
                }
                m_txtStatValues[usedStats].text = statValue;

                usedStats++;
            }
        }

        // Clears rows left over from a previous item that had more stats.
        for (int i = usedStats; i < m_txtStatNames.Count; i++)
        {
            m_txtStatNames[i].text = string.Empty;
            m_txtStatValues[i].text = string.Empty;
        }
    }

    /// <summary>
    /// Only the Weapon subtype shows a skill. Its WeaponSkill database id is converted to a name id
    /// before the balancing lookup. A weapon without EquipmentBalancingData returns early and
    /// leaves the skill widgets as they were.
    /// </summary>
    private void InitializeWeaponSkill(bool isNoSkillAllowed)
    {
        if (m_inventoryDataPackage.m_InventoryData.Subtype == (int) InventorySubType.Weapon)
        {
            EquipmentBalancingData equipmentBalancingData = m_inventoryDataPackage.m_ItemBalancingData as EquipmentBalancingData;
            if (equipmentBalancingData == null)
            {
                return;
            }

            string skillBalancingId = DIContainer.BalancingProvider.DatabaseIdToNameId(m_inventoryDataPackage.m_InventoryData.WeaponSkill);
            SkillBalancingData skillBalancingData = DIContainer.BalancingProvider.GetBalancingData<SkillBalancingData>(skillBalancingId);
            // A missing skill is an error only when no-skill is not allowed; in that case the
            // widgets are hidden and the plain no-skill text is shown.
            if (skillBalancingData == null && !isNoSkillAllowed)
            {
                ChangeWeaponSkillDisplay(false, false);
                DebugLog.Error(GetType(), "Couldn't find skill balancing for skill: " + skillBalancingId);
                return;
            }

            // When the skill is missing but allowed, this hides the widgets and selects the "not
            // yet" text.
            ChangeWeaponSkillDisplay(skillBalancingData != null, isNoSkillAllowed);

            if (skillBalancingData != null)
            {
                Sprite skillIconSprite;
                // If the icon lookup fails, the previous sprite stays on the image.
                if (m_assetProvider.TryGetInterfaceSprite(skillBalancingData.IconName, out skillIconSprite))
                {
                    m_skillIcon.sprite = skillIconSprite;
                }

                m_txtSkillName.text = DIContainer.LocaService.Tr(skillBalancingId + "_name");
                m_txtSkillDescription.text = DIContainer.LocaParsing.GetLocalizedWeaponSkillDescription(m_inventoryDataPackage);
            }
        }
        else
        {
            ChangeWeaponSkillDisplay(false, false);
        }
    }

    /// <summary>
    /// Toggles the skill widgets together. showUndefinedSkillText only matters when hiding them,
    /// where it picks which localised no-skill message is shown.
    /// </summary>
    private void ChangeWeaponSkillDisplay(bool changedToActive, bool showUndefinedSkillText)
    {
        if (m_noSkillsIndicator != null)
        {
            m_noSkillsIndicator.SetActive(!changedToActive);
            if (!changedToActive)
            {
                TextMeshProUGUI noSkillsText = m_noSkillsIndicator.GetComponent<TextMeshProUGUI>();
                if (noSkillsText != null) {
                    string noSkillsKey = showUndefinedSkillText ? "ui_popup_inventory_txt_noskillYet" : "ui_popup_inventory_txt_noskill";
                    noSkillsText.text = DIContainer.LocaService.Tr(noSkillsKey);
                }
            }
        }

        m_skillIcon.enabled = changedToActive;
        m_txtSkillName.enabled = changedToActive;
        m_txtSkillDescription.enabled = changedToActive;
        if (m_skillIconBorder != null)
        {
            m_skillIconBorder.SetActive(changedToActive);
        }
    }

    private void InitializeNonEquipmentDescription()
    {
        if (m_txtNonEquipmentDescription == null)
        {
            return;
        }

        m_txtNonEquipmentDescription.text = DIContainer.LocaParsing.GetLocalizedItemDescription(m_inventoryDataPackage);
    }

    /// <summary>
    /// Sets up the enhance/evolve button, sell value, forge button and required level, in that
    /// order.
    /// </summary>
    private void InitializeFooter()
    {
        InititializeEnhanceButton();

        EquipmentBalancingData equipmentBalancingData = m_inventoryDataPackage.m_ItemBalancingData as EquipmentBalancingData;

        if (m_txtSellValue != null)
        {
            m_txtSellValue.text = string.Empty;
            if (m_inventoryDataPackage.m_ItemBalancingData != null)
            {
                // Non-equipment sells per unit, so SellValue is multiplied by the stack count in
                // Value; for example SellValue 5 with Value 20 shows "100". Equipment shows
                // SellValue alone.
                m_txtSellValue.text = equipmentBalancingData == null ? (m_inventoryDataPackage.m_ItemBalancingData.SellValue * m_inventoryDataPackage.m_InventoryData.Value).ToString() : m_inventoryDataPackage.m_ItemBalancingData.SellValue.ToString();
            }
        }

        if (m_goToForgeButton != null)
        {
            m_goToForgeButton.interactable = m_root.Character.GetFullCharacterData().UnlockedFeatures.Contains(FeatureType.Forge);
        }

		// Non-equipment returns here, leaving the equip button's interactable state unchanged.
		if (equipmentBalancingData == null || m_txtRequiredLevel == null)
		{
            if (m_txtRequiredLevel != null)
            {
			    m_txtRequiredLevel.enabled = false;
            }
            return;
		}

		// Equipping is blocked while the character level is below RequiredLevel. For example,
		// level 9 against RequiredLevel 10 shows the formatted requirement and disables equip.
		if (m_inventoryDataPackage.m_ItemBalancingData != null && m_root.Character.GetCurrentLevel() < equipmentBalancingData.RequiredLevel) {
			m_txtRequiredLevel.enabled = true;
			m_txtRequiredLevel.text = string.Format(DIContainer.LocaService.Tr("txt_required_level"), equipmentBalancingData.RequiredLevel);
			m_equipButton.interactable = false;
		} else {
			m_txtRequiredLevel.enabled = false;
			m_equipButton.interactable = true;
		}
    }

	/// <summary>
	/// Enhance takes precedence. Evolve is checked only for equipment that can't be enhanced, and
	/// the button is hidden when neither applies. A null UnlockedFeatures is treated as empty, so
	/// the button stays visible but not interactable.
	/// </summary>
	private void InititializeEnhanceButton()
    {
        if (m_enhanceButton == null)
        {
            return;
        }

		List<FeatureType> availableFeatures = m_root.Character.GetFullCharacterData().UnlockedFeatures ?? new List<FeatureType>();

        m_isItemEnhancable = DIContainer.InventoryHelper.IsItemEnhancable(m_inventoryDataPackage.m_InventoryData.Type, m_inventoryDataPackage.m_ItemBalancingData.Rarity, m_inventoryDataPackage.m_InventoryData.Value);
        if (m_isItemEnhancable)
        {
			m_enhanceButton.gameObject.SetActive(true);
            if (m_txtEnhanceButton != null)
            {
                m_txtEnhanceButton.text = DIContainer.LocaService.Tr("ui_menu_upgrade_tab_enhance");
            }
            m_enhanceButton.interactable = availableFeatures.Contains(FeatureType.Upgrade);
        }
        else
        {
			EquipmentBalancingData equipmentBalancingData = m_inventoryDataPackage.m_ItemBalancingData as EquipmentBalancingData;
            bool isItemEvolvable = equipmentBalancingData != null && DIContainer.InventoryHelper.IsItemEvolvable(m_inventoryDataPackage.m_ItemBalancingData.Rarity, equipmentBalancingData.MaxRarity, m_inventoryDataPackage.m_InventoryData.Value);
            if (isItemEvolvable)
            {
                m_enhanceButton.gameObject.SetActive(true);
                if (m_txtEnhanceButton != null)
                {
                    m_txtEnhanceButton.text = DIContainer.LocaService.Tr("ui_menu_upgrade_tab_evolve");
                }
                m_enhanceButton.interactable = availableFeatures.Contains(FeatureType.Evolve);
            }
            else
            {
			    m_enhanceButton.gameObject.SetActive(false);
            }
        }
    }

	/// <summary>
	/// Only changes the label; the action itself is chosen in OnEquipButtonPressed by the same
	/// IsItemEquipped check.
	/// </summary>
	private void InitializeEquipButton()
    {
        if (m_txtEquipButton == null)
        {
            return;
        }

		bool isItemEquipped = m_root.Character.IsItemEquipped(m_inventoryDataPackage.m_InventoryData);
        m_txtEquipButton.text = isItemEquipped ? DIContainer.LocaService.Tr("btn_unequip") : DIContainer.LocaService.Tr("btn_equip");
    }

    /// <summary>
    /// After 0.1 seconds, removes the old loot entries and builds one element per loot assignment
    /// for the item's subtype. The closure reads the fields when it runs, not when it is scheduled.
    /// </summary>
    private void InitializeMaterialLootLocation()
    {
        Root.Instance.CallDelayed(0.1f, () => {
            List<GameObject> children = new List<GameObject>();

            // Children are copied into a list first, so removing them does not alter the
            // transform's children while they are being iterated.
            foreach (Transform transformChild in m_whereToGetPrefabRoot)
            {
                if (transformChild != null && transformChild.gameObject != null)
                {
                    children.Add(transformChild.gameObject);
                }
            }
            for (int i = 0; i < children.Count; ++i)
            {
                Root.Instance.ReparentAndDestroy(children[i], 0f);
            }

            // Subtypes are compared as ints. With no matching entry the list is left empty.
            LootChancePerSubType lootChancePerSubType = m_lootChancePerSubTypes.Find(lootchanceSubType => 
				(int)lootchanceSubType.m_InventorySubType == m_inventoryDataPackage.m_InventoryData.Subtype);
            if (lootChancePerSubType == null)
            {
                return;
            }

            for (int i = 0; i < lootChancePerSubType.m_LootChanceAssignments.Count; i++)
            {
                GameObject whereToGetObject = Instantiate(m_whereToGetPrefab);
                if (whereToGetObject != null)
                {
                    whereToGetObject.transform.SetParent(m_whereToGetPrefabRoot);
                    whereToGetObject.transform.localScale = Vector3.one;
                    LootLocationGoToListElement whereToGetElement = whereToGetObject.GetComponent<LootLocationGoToListElement>();
                    if (whereToGetElement != null)
                    {
                        // Each element gets two callbacks: one removes the current UI state, the
                        // other reinitialises the upgrade scene with
                        // Gamestate.LastUpgradeCategory.
                        whereToGetElement.Initialize(lootChancePerSubType.m_LootChanceAssignments[i].m_FeatureType, lootChancePerSubType.m_LootChanceAssignments[i].m_FeatureLootChance, () => {
                            m_uiRoot.RemoveUiState();
                        }, () => {
                            m_upgradeUiScene.Initialize(m_root.Gamestate.LastUpgradeCategory);
                        }, m_callingMenu);
                    }
                }
            }
        });
    }

    /// <summary>
    /// After 0.1 seconds, looks up the blueprint whose Product equals the item's name and lists the
    /// blueprint and its resources. The create button is enabled only if the forge is unlocked and
    /// every row has enough stock; if no blueprint matches, the button stays interactable.
    /// </summary>
    private void InitializeRuneRecipeDisplay()
    {
        Root.Instance.CallDelayed(0.1f, () => {
            List<GameObject> children = new List<GameObject>();

            foreach (Transform transformChild in m_runeRecipeTooltipRoot)
            {
                if (transformChild != null && transformChild.gameObject != null)
                {
                    children.Add(transformChild.gameObject);
                }
            }
            for (int i = 0; i < children.Count; ++i)
            {
                Root.Instance.ReparentAndDestroy(children[i], 0f);
            }

            List<BlueprintBalancingData> dataList = DIContainer.BalancingProvider.GetBalancingDataProvider<BlueprintBalancingData>().GetBalancingDataList();
            BlueprintBalancingData blueprintBalancingData = dataList.Find(blueprintBalancing => blueprintBalancing.Product == m_inventoryDataPackage.m_InventoryName);

            bool isRecipeCraftable = true;
            if (blueprintBalancingData != null)
            {
                isRecipeCraftable = m_root.Character.GetFullCharacterData().UnlockedFeatures.Contains(FeatureType.Forge);

                NamesBalancingData blueprintNamesBalancingData;
                // Short-circuit order means the blueprint row is built only when the forge is
                // unlocked and its names data is found.
                if (isRecipeCraftable && DIContainer.BalancingProvider.TryGetBalancingData(blueprintBalancingData.NameId, out blueprintNamesBalancingData) && !InstantiateAndInitializeRuneRecipePrefab(blueprintNamesBalancingData, 1))
                {
                    isRecipeCraftable = false;
                }

                foreach (KeyValuePair<string, int> neededResource in blueprintBalancingData.NeededResources)
                {
                    NamesBalancingData materialNamesBalancingData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>(neededResource.Key);

                    // The row is built before isRecipeCraftable is tested, so every resource row
                    // appears even once the recipe is known to be uncraftable. For example,
                    // needing 3 with 2 owned makes that row return false.
                    if (!InstantiateAndInitializeRuneRecipePrefab(materialNamesBalancingData, neededResource.Value) && isRecipeCraftable)
                    {
                        isRecipeCraftable = false;
                    }
                }
            }

            m_createInForgeButton.interactable = isRecipeCraftable;
        });
    }

    /// <summary>
    /// Adds one recipe row and returns whether the owned amount, looked up in the Material
    /// inventory by DatabaseId, covers amountNeeded. It returns false if the prefab has no
    /// UpgradeUIEvolveMaterial component.
    /// </summary>
    private bool InstantiateAndInitializeRuneRecipePrefab(NamesBalancingData namesBalancingData, int amountNeeded)
    {
        GameObject runeRecipeObject = Instantiate(m_runeRecipePrefab);
        if (runeRecipeObject != null)
        {
            runeRecipeObject.transform.SetParent(m_runeRecipeTooltipRoot);
            runeRecipeObject.transform.localScale = Vector3.one;
            UpgradeUIEvolveMaterial runeRecipeElement = runeRecipeObject.GetComponent<UpgradeUIEvolveMaterial>();
            if (runeRecipeElement != null)
            {
                InventoryData inventoryDataOfMaterial = m_root.Inventory.GetInventoryByType(InventoryType.Material).Find(inventoryData => inventoryData.Name == namesBalancingData.DatabaseId);
                if (inventoryDataOfMaterial != null && inventoryDataOfMaterial.Subtype == (int)InventorySubType.Blueprint)
                {
                    m_lastBlueprintInventoryData = inventoryDataOfMaterial;
                }

                // An unowned material counts as 0, so any positive requirement makes this row
                // fail.
                int materialCount = inventoryDataOfMaterial != null ? inventoryDataOfMaterial.Value : 0;
                // Clicking a row opens a nested info popup for that material with "Menu_Upgrade"
                // as the calling menu; its close callback only removes the UI state.
                runeRecipeElement.Initialize(namesBalancingData.NameId, materialCount, amountNeeded, 1, (inventoryDataToDisplay) =>
                {
                    m_inventoryPopupUiScene.OpenInfoPopup(InfoPopupPositioning.LeftRight, new List<InventoryData> { null, inventoryDataToDisplay }, new InventoryBlind.InventoryBlindSettings(true, true, true, true, true), (inventorySubType, inventoryChanged) =>
                    {
                        m_uiRoot.RemoveUiState();
                    }, null, "Menu_Upgrade");
                });

                return materialCount >= amountNeeded;
            }
        }

        return false;
    }

    /// <summary>
    /// Acts only when a blueprint was recorded and the popup was opened from "Menu_Upgrade". It
    /// closes via the UI stack and then selects that blueprint in the forge.
    /// </summary>
    public void OnCreateInForgeButtonPressed()
    {
        if (m_lastBlueprintInventoryData != null && m_callingMenu == "Menu_Upgrade")
        {
            ClosePopup();
            m_upgradeUiScene.OpenAndSelectItemInternal(UpgradeUIScene.Category.Forge, m_lastBlueprintInventoryData);
        }
    }

    /// <summary>
    /// Pops the UI stack. The private overload below only notifies the close callback and does not
    /// pop anything.
    /// </summary>
    public void ClosePopup()
    {
        ControllerContainer.UiStack.Back();
    }

    private void ClosePopup(InventorySubType subtypeToRefresh, bool changedInventory)
    {
        if (m_closeCallback != null)
        {
            m_closeCallback(subtypeToRefresh, changedInventory);
        }
    }

    /// <summary>
    /// Toggles equipment. Equipping also reports the item's rarity to the character's equipment
    /// events when balancing is found by the inventory name. Always reports the inventory as
    /// changed.
    /// </summary>
    public void OnEquipButtonPressed()
    {
        InventorySubType typeToRefresh = (InventorySubType)m_inventoryDataPackage.m_InventoryData.Subtype;

        bool isItemEquipped = m_root.Character.IsItemEquipped(m_inventoryDataPackage.m_InventoryData);
        if (isItemEquipped)
        {
            m_root.Character.UnequipItem(typeToRefresh);
        }
        else
        {
            m_root.Character.EquipItem(m_inventoryDataPackage.m_InventoryData);

            EquipmentBalancingData equipmentBalancingData;
            if (DIContainer.BalancingProvider.TryGetBalancingData(m_inventoryDataPackage.m_InventoryName, out equipmentBalancingData))
            {
                m_root.Character.UpdateEquipmentEvents(equipmentBalancingData.Rarity);
            }
        }

        // Skins and weapons change the visible character, so the mesh is rebuilt.
        if (typeToRefresh == InventorySubType.Skin || typeToRefresh == InventorySubType.Weapon)
        {
            m_root.Registry.GetMonoBehaviour<CharacterUIScene>().RefreshCharacterMesh();
        }

        if (m_uiElementAttributes != null)
        {
            m_uiElementAttributes.Initialize();
        }
        
        ClosePopup(typeToRefresh, true);
    }

    /// <summary>
    /// Refuses to sell a weapon when the weapon inventory holds one or fewer Weapon-subtype items.
    /// Rarity 4 or higher asks for confirmation, with SellItem as the confirm action.
    /// </summary>
    public void OnSellButtonPressed()
    {
        if (m_inventoryDataPackage.m_InventoryData.Subtype == (int)InventorySubType.Weapon)
        {
            List<InventoryData> weaponInventory = m_root.Inventory.GetInventoryByType(InventoryType.Weapon).FindAll(inventoryData => inventoryData.Subtype == (int)InventorySubType.Weapon);
            if (weaponInventory.Count <= 1)
            {
                DIContainer.PopupService.DisplayNotificationPopup("txt_notification_popup_lastweapon");
                return;
            }
        }

        if (m_inventoryDataPackage.m_ItemBalancingData != null && m_inventoryDataPackage.m_ItemBalancingData.Rarity >= 4)
        {
            DIContainer.PopupService.DisplayConfirmationPopup(DIContainer.LocaService.Tr("ui_confirmation_popup_reallywanttosell_header"), DIContainer.LocaService.Tr("ui_confirmation_popup_reallywanttosell_content"), SellItem);
        }
        else
        {
            SellItem();
        }
    }

    /// <summary>
    /// Unequips first so the item is not left equipped after it is gone. The refreshes after
    /// selling run only when SellInventory reports success.
    /// </summary>
    private void SellItem()
    {
        if (m_root.Character.IsItemEquipped(m_inventoryDataPackage.m_InventoryData))
        {
            m_root.Character.UnequipItem((InventorySubType)m_inventoryDataPackage.m_InventoryData.Subtype);
            m_root.Registry.GetMonoBehaviour<ResourcesUIElement>().RefreshResourceBar();

            if (m_inventoryDataPackage.m_InventoryData.Subtype == (int) InventorySubType.Skin || m_inventoryDataPackage.m_InventoryData.Subtype == (int)InventorySubType.Weapon)
            {
                m_root.Registry.GetMonoBehaviour<CharacterUIScene>().RefreshCharacterMesh();
            }
        }

        if (m_root.Inventory.SellInventory(m_inventoryDataPackage.m_InventoryData))
        {
            m_characterUiScene.InventoryUI.RefreshSoldEquipment(m_inventoryDataPackage.m_InventoryData);
            ClosePopup((InventorySubType)m_inventoryDataPackage.m_InventoryData.Subtype, true);
            m_resourcesBar.RefreshResourceBar();

            if (m_uiElementAttributes != null)
            {
                m_uiElementAttributes.Initialize();
            }
        }
    }
    
	/// <summary>
	/// Pops the UI first. With a save callback, opening the upgrade scene waits until the save
	/// continuation runs. "Menu_Inventory" is passed as the menu to return to.
	/// </summary>
	public void OnEnhanceButtonPressed()
    {
        ControllerContainer.UiStack.Back();

		if (m_saveCallback != null) {
			m_saveCallback(() => {
				if (m_upgradeUiScene != null) {
					m_upgradeUiScene.Initialize(m_isItemEnhancable ? UpgradeUIScene.Category.Enhance : UpgradeUIScene.Category.Evolve);
					m_upgradeUiScene.OpenFromExternal(m_isItemEnhancable ? UpgradeUIScene.Category.Enhance : UpgradeUIScene.Category.Evolve, m_inventoryDataPackage.m_InventoryData, "Menu_Inventory");
				}
			});
		} else if (m_upgradeUiScene != null) {
			m_upgradeUiScene.Initialize(m_isItemEnhancable ? UpgradeUIScene.Category.Enhance : UpgradeUIScene.Category.Evolve);
			m_upgradeUiScene.OpenFromExternal(m_isItemEnhancable ? UpgradeUIScene.Category.Enhance : UpgradeUIScene.Category.Evolve, m_inventoryDataPackage.m_InventoryData, "Menu_Inventory");
		}
    }

    /// <summary>
    /// Same flow as OnEnhanceButtonPressed, but always opens the Forge category.
    /// </summary>
    public void OnForgeButtonPressed()
    {
        ControllerContainer.UiStack.Back();

        if (m_saveCallback != null) {
			m_saveCallback(() => {
				if (m_upgradeUiScene != null) {
					m_upgradeUiScene.Initialize(UpgradeUIScene.Category.Forge);
					m_upgradeUiScene.OpenFromExternal(UpgradeUIScene.Category.Forge, m_inventoryDataPackage.m_InventoryData, "Menu_Inventory");
				}
			});
		} else if (m_upgradeUiScene != null) {
			m_upgradeUiScene.Initialize(UpgradeUIScene.Category.Forge);
            m_upgradeUiScene.OpenFromExternal(UpgradeUIScene.Category.Forge, m_inventoryDataPackage.m_InventoryData, "Menu_Inventory");
		}

    }

    /// <summary>
    /// The listener runs when the inventory menu is added back: it reinitialises the character
    /// scene and reselects the last selected item. It removes all AddStarted listeners on its first
    /// run, so it fires once.
    /// </summary>
    public void OnShopButtonPressed()
    {
        ControllerContainer.UiStack.Back();

        UIChild inventoryUiChild = m_uiRoot.GetUiChildForState("Menu_Inventory");
        if (inventoryUiChild != null)
        {
            inventoryUiChild.AddStarted.AddListener(() => {
                inventoryUiChild.AddStarted.RemoveAllListeners();
                m_characterUiScene.Initialize(string.Empty);
                m_characterUiScene.OnItemSelected(m_characterUiScene.m_LastInventorySide, m_characterUiScene.m_LastSelectedItem, m_inventoryBlindSettings);
            });
        }

        ControllerContainer.ShopData.GoToShopCategory("ConsumableMerchant", "InventoryInfoPopup", "Menu_Inventory");
    }

    /// <summary>
    /// Restores the inventory on return the same way as the shop handler, then opens the skills
    /// menu on the spirit family matching the item.
    /// </summary>
    public void OnSpiritsButtonPressed()
    {
        ControllerContainer.UiStack.Back();

        UIChild inventoryUiChild = m_uiRoot.GetUiChildForState("Menu_Inventory");
        if (inventoryUiChild != null)
        {
            inventoryUiChild.AddStarted.AddListener(() => {
                inventoryUiChild.AddStarted.RemoveAllListeners();
                m_characterUiScene.Initialize(string.Empty);
                m_characterUiScene.OnItemSelected(m_characterUiScene.m_LastInventorySide, m_characterUiScene.m_LastSelectedItem, m_inventoryBlindSettings);
            });
        }

        m_skillsUiScene.Initialize("Menu_Inventory");

        // Maps the spirit subtype family to an index: speed 0, strength 1, willpower 2, vitality
        // 3, across all three tiers. For example, SpiritStrengthII gives 1; any other subtype
        // gives -1.
        int spiritType = m_inventoryDataPackage.m_InventoryData.Subtype == (int)InventorySubType.SpiritSpeed ||
            m_inventoryDataPackage.m_InventoryData.Subtype == (int)InventorySubType.SpiritSpeedII ||
            m_inventoryDataPackage.m_InventoryData.Subtype == (int)InventorySubType.SpiritSpeedIII
            ? 0
            : m_inventoryDataPackage.m_InventoryData.Subtype == (int)InventorySubType.SpiritStrength ||
             m_inventoryDataPackage.m_InventoryData.Subtype == (int)InventorySubType.SpiritStrengthII ||
             m_inventoryDataPackage.m_InventoryData.Subtype == (int)InventorySubType.SpiritStrengthIII
            ? 1
            : m_inventoryDataPackage.m_InventoryData.Subtype == (int)InventorySubType.SpiritWillpower ||
             m_inventoryDataPackage.m_InventoryData.Subtype == (int)InventorySubType.SpiritWillpowerII ||
             m_inventoryDataPackage.m_InventoryData.Subtype == (int)InventorySubType.SpiritWillpowerIII
            ? 2
            : m_inventoryDataPackage.m_InventoryData.Subtype == (int)InventorySubType.SpiritVitality ||
             m_inventoryDataPackage.m_InventoryData.Subtype == (int)InventorySubType.SpiritVitalityII ||
             m_inventoryDataPackage.m_InventoryData.Subtype == (int)InventorySubType.SpiritVitalityIII
            ? 3
            : -1;

        // Of the two callbacks, one presses skills toggle 1 and the other selects the spirit
        // family, skipped for -1.
        m_uiRoot.SwitchUiState("Menu_Skills", () => {
            m_skillsUiScene.OnSkillsTogglePressed(1);
        }, () => {
            if (spiritType >= 0)
            {
                m_skillsUiScene.ToggleSpiritSelection(spiritType);
            }
        }, false);

        // Pushes Menu_Skills with a back action that prepares the skills UI to close and then
        // switches to the previous UI.
        ControllerContainer.UiStack.AddUiStateToStack("Menu_Skills", () => {
            m_skillsUiScene.PrepareSkillUiClose(() => {
                m_skillsUiScene.SwitchToPreviousUi();
            });
        });
    }
}
