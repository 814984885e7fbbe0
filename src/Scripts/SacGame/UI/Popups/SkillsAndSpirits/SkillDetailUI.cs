/*
 * Shows one skill, passive or spirit entry in a slot's unfolded list. It displays the icon, name,
 * description, rank or stars, cooldown, upgrade cost and equip state, and passes upgrade and equip
 * presses on to the scene and character controllers. A SkillSelectionUI calls one of the
 * Initialize overloads, which stores the slot and funnels into InitializeUI; that loads balancing
 * data by the item's name, then fills the cost display, equip state and upgrade availability.
 * UpdateState re-reads the item from the inventory and repeats most of those steps. UpgradeSkill
 * blocks further presses until OnUpgradeFinished releases them after a delay and, after a second
 * delay, refreshes the whole scene and equips the item into an empty slot.
 */
using SAC.Shared.Enums;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SAC.Shared.Models;

public class SkillDetailUI : MonoBehaviour
{
    [SerializeField]
    private GameObject m_InteractionElements;
    [SerializeField]
    private AnimatedButton m_UpgradeButton;
    [SerializeField]
    private AnimatedButton m_EquipButton;
    [SerializeField]
    private GameObject m_equippedButtonState;
    [SerializeField]
    private Image m_skillImage;
    [SerializeField]
    private GameObject m_skillImageLocked;
    [SerializeField]
    private GameObject m_equippedMarker;
    [SerializeField]
    private Animator m_skillUpgradeAnimator;
    [SerializeField]
    private GameObject m_upgradeCostDisplayRoot;
    /// <summary>
    /// Seconds OnUpgradeFinished waits before refreshing the scene's selections and details and,
    /// for spirits, opening the new-spirit popup.
    /// </summary>
    [SerializeField]
    [Range(0f, 2f)]
    private float m_skillUpgradeUiUpdateDelay;
    /// <summary>
    /// Seconds after a successful upgrade before UpgradeSkill accepts presses again.
    /// </summary>
    [SerializeField]
    [Range(0f, 2f)]
    private float m_skillUpgradeUiBlockDelay;
    [SerializeField]
    [Header("Text")]
    private TextMeshProUGUI m_skillNameText;
    [SerializeField]
    private TextMeshProUGUI m_skillCooldown;
    [SerializeField]
    private TextMeshProUGUI m_skillDescription;
    [SerializeField]
    private TextMeshProUGUI m_skillRank;
    [SerializeField]
    private TextMeshProUGUI m_upgradeCostSkillPointText;
    [SerializeField]
    private TextMeshProUGUI m_upgradeCostGoldText;
    [SerializeField]
    private TextMeshProUGUI m_upgradeButtonText;
    [SerializeField]
    private TextMeshProUGUI m_upgradeLockedText;
    /// <summary>
    /// Filled by the skill data controller from the item's Value; InitializeUI checks the array for
    /// null, while UpdateState passes it whenever the state is Spirits.
    /// </summary>
    [SerializeField]
    [Header("Spirit Only")]
    private Image[] m_spiritStars;
    [SerializeField]
    private TextMeshProUGUI m_spiritSoulCountText;
    [SerializeField]
    private TextMeshProUGUI m_spiritSoulCountForegroundText;
    [SerializeField]
    private Image m_spiritSoulCountSlider;
    /// <summary>
    /// Used together with m_progressBarMaxColor when GetUpgradeCost returns null, which
    /// InitializeSpiritUpgradeCost shows as the maximum.
    /// </summary>
    [SerializeField]
    private Sprite m_progressBarMaxSprite;
    [SerializeField]
    private Color m_progressBarMaxColor;

    /// <summary>
    /// Replaced only when a non-null parent is passed in; EquipThisSkill uses it to refresh the
    /// parent's detail entries and header.
    /// </summary>
    private SkillSelectionUI m_skillSelectionParent;

    /// <summary>
    /// Active entries fill m_skillBalancingData, Passive and Spirits entries fill
    /// m_passiveSkillBalancingData; icon and cooldown lookups check the active one first, LockSkill
    /// the passive one first.
    /// </summary>
    private SAC.Shared.BalancingData.SkillBalancingData m_skillBalancingData;
    private SAC.Shared.BalancingData.PassiveSkillBalancingData m_passiveSkillBalancingData;
    private SAC.Shared.Models.InventoryData m_inventoryData;

    /// <summary>
    /// Set by the matching Initialize overload; equip calls and equipped-item lookups pick the one
    /// that fits m_skillUIState.
    /// </summary>
    private SkillSlot m_skillSlotIndex;
    private SpiritSlot m_spiritSlotIndex;
    /// <summary>
    /// Resolved by the inventory controller; the key for balancing data, localization keys and the
    /// soul stone type name.
    /// </summary>
    private string m_skillName;

    private SkillUIState m_skillUIState;
    private bool m_isInitialized;
    /// <summary>
    /// Set when an upgrade request is sent and cleared on failure or after
    /// m_skillUpgradeUiBlockDelay, so presses in between send nothing.
    /// </summary>
    private bool m_upgradeInputBlocked;
    /// <summary>
    /// Last non-null cost from GetUpgradeCost, keyed by currency sub type; UpgradeSkill and
    /// DisplaySpiritPopup do nothing without it.
    /// </summary>
    private Dictionary<InventorySubType, int> m_upgradeCost;

    /// <summary>
    /// These accessors resolve through Root.Instance and the registry on every read; nothing is
    /// cached here.
    /// </summary>
    private CharacterController m_characterController { get { return m_root.Character; } }
    private SACAssetProvider m_assetProvider { get { return m_root.Registry.GetMonoBehaviour<SACAssetProvider>(); } }
    private InventoryController m_inventoryController { get { return m_root.Inventory; } }
    private Root m_root { get { return Root.Instance; } }
    private Chimera.UI.UIRoot m_uiRoot { get { return m_root.Registry.GetMonoBehaviour<Chimera.UI.UIRoot>(); } }
    private SkillsUIScene m_skillsUIScene { get { return m_root.Registry.GetMonoBehaviour<SkillsUIScene>(); } }
    private SpiritInfoPopupUIScene m_spiritInfoPopupUiScene { get { return m_root.Registry.GetMonoBehaviour<SpiritInfoPopupUIScene>(); } }
    private NewSpiritPopupUIScene m_newSpiritPopupUiScene { get { return m_root.Registry.GetMonoBehaviour<NewSpiritPopupUIScene>(); } }

    /// <summary>
    /// Removes the skill point listener that only the SkillSlot overload of Initialize adds.
    /// </summary>
    private void OnDestroy()
    {
        m_root.SkillPoints.RemoveCurrencyChangeAction(OnSkillPointsChanged);
    }

    public void Initialize(SkillSelectionUI skillSelectionParent, InventoryData skillInventoryData, SpiritSlot slotIndex, SkillUIState skillUIState)
    {
        m_spiritSlotIndex = slotIndex;
        InitializeUI(skillSelectionParent, skillInventoryData, skillUIState);
    }

    /// <summary>
    /// Only this overload subscribes to skill point changes; the spirit overload leaves
    /// OnSkillPointsChanged unregistered.
    /// </summary>
    public void Initialize(SkillSelectionUI skillSelectionParent, InventoryData skillInventoryData, SkillSlot slotIndex, SkillUIState skillUIState)
    {
        m_skillSlotIndex = slotIndex;
        InitializeUI(skillSelectionParent, skillInventoryData, skillUIState);

        m_root.SkillPoints.AddCurrencyValueChangeAction(OnSkillPointsChanged);
    }

    /// <summary>
    /// Order matters: InitializeSkillNameAndDescription runs first because it loads the balancing
    /// data that the icon, cooldown and cost steps read. LockSkill(false) then restores the full
    /// icon, and upgrade availability is checked last, after the cost is cached. Null inventory
    /// data logs an error and leaves the entry as it was.
    /// </summary>
    public void InitializeUI(SkillSelectionUI skillSelectionParent, InventoryData inventoryData, SkillUIState skillUIState)
    {
        if (inventoryData == null)
        {
            DebugLog.Error(GetType(), "Couldn't initialize SkillDetailUI, beucase the InventoryData is null!");
            return;
        }

        if (skillSelectionParent != null)
        {
            m_skillSelectionParent = skillSelectionParent;
        }

        m_inventoryData = inventoryData;
        m_skillUIState = skillUIState;
        InitializeSkillNameAndDescription();

        // Set skill icon
        Sprite icon = null;
        // With no balancing data an empty name goes to the asset provider; if the lookup fails the
        // image keeps its previous sprite and color.
        string iconName = string.Empty;
        if(m_skillBalancingData != null)
        {
            iconName = m_skillBalancingData.IconName;
        }
        else if(m_passiveSkillBalancingData != null)
        {
            iconName = m_passiveSkillBalancingData.IconName;
        }

        if (m_assetProvider != null && m_assetProvider.TryGetInterfaceSprite(iconName, out icon))
        {
            m_skillImage.sprite = icon;
            m_skillImage.color = Color.white;
        }

        if (m_skillRank != null)
        {
            // Shows the item's Value, e.g. Value 3 gives the localized rank word, a space, then 3.
            m_skillRank.text = DIContainer.LocaService.Tr("txt_rank") + " " + m_inventoryData.Value;
        }

        if(m_spiritStars != null)
        {
            ControllerContainer.SkillData.InitializeSpiritStars(m_inventoryData.Value, m_spiritStars);
        }

        if(m_skillBalancingData != null)
        {
            InitializeCooldownText(m_skillBalancingData.CoolDown);
        }

        IntializeCostDisplay();

        InitializeEquippedState();

        m_isInitialized = true;
        LockSkill(false);

        ToggleUpgradePossibleState(ControllerContainer.SkillData.IsUpgradingPossible(m_inventoryData, true));
    }

    /// <summary>
    /// An empty resolved name leaves texts and balancing data untouched. The description is built
    /// for the current Value, with the spirit flag set only in the Spirits state.
    /// </summary>
    private void InitializeSkillNameAndDescription()
    {
        m_skillName = m_inventoryController.GetInventoryDataName(m_inventoryData.Name);
        if (!string.IsNullOrEmpty(m_skillName))
        {
            if (m_skillUIState == SkillUIState.Active)
            {
                m_skillBalancingData = DIContainer.BalancingProvider.GetBalancingData<SAC.Shared.BalancingData.SkillBalancingData>(m_skillName);
            }
            else
            {
                m_passiveSkillBalancingData = DIContainer.BalancingProvider.GetBalancingData<SAC.Shared.BalancingData.PassiveSkillBalancingData>(m_skillName);
            }

            if (m_skillNameText != null)
            {
                // Set skill name
                m_skillNameText.text = DIContainer.LocaService.Tr(m_skillName + "_name");
            }
            if (m_skillDescription != null)
            {
                // Set skill description
                m_skillDescription.text = DIContainer.LocaParsing.GetLocalizedSkillDescription(m_skillName, m_inventoryData.Value, m_skillUIState == SkillUIState.Spirits, false);
            }
        }
    }

    /// <summary>
    /// Sets the upgrade button's interactivity; outside the Spirits state it also swaps the cost
    /// display for a locked text. When Value is at or above the character level, that text asks for
    /// the next level, e.g. rank 5 at level 5 asks for level 6; otherwise it shows the
    /// no-skill-points text.
    /// </summary>
    private void ToggleUpgradePossibleState(bool activate)
    {
        if(m_inventoryData == null)
        {
            return;
        }

        if (m_UpgradeButton != null)
            m_UpgradeButton.interactable = activate;

        if (m_skillUIState != SkillUIState.Spirits)
        {
            m_upgradeCostDisplayRoot.SetActive(activate);
            m_upgradeLockedText.gameObject.SetActive(!activate);
            if (!activate)
            {
                m_upgradeLockedText.text = m_inventoryData.Value >= m_root.Character.GetCurrentLevel() ?
                    string.Format(DIContainer.LocaService.Tr("menu_skills_txt_requiredlevel"), (m_root.Character.GetCurrentLevel() + 1)) : 
                    DIContainer.LocaService.Tr(m_skillUIState == SkillUIState.Spirits ? "ui_menu_skills_txt_nospiritsouls" : "menu_skills_txt_noskillpoints");
            }
        }
    }

    /// <summary>
    /// The flag is inverted: true makes the button non-interactive.
    /// </summary>
    private void ToggleEquipButton(bool disable)
    {
        if (m_EquipButton != null)
            m_EquipButton.interactable = !disable;
    }

    private void IntializeCostDisplay()
    {
        if (m_skillUIState == SkillUIState.Spirits)
        {
            InitializeSpiritUpgradeCost();
        }
        else
        {
            InitializeSkillUpgradeCost();
        }
    }

    /// <summary>
    /// Passive entries return first and keep whatever text the field had. A cooldown below 1 clears
    /// the text instead of showing zero seconds.
    /// </summary>
    private void InitializeCooldownText(int cooldown)
    {
        if(m_skillUIState == SkillUIState.Passive)
        {
            return;
        }

        m_skillCooldown.text = DIContainer.LocaService.Tr("txt_cooldown") + ": " + Mathf.RoundToInt(cooldown) + DIContainer.LocaService.Tr("txt_abbr_seconds");

        if (cooldown < 1)
        {
            m_skillCooldown.text = string.Empty;
        }
    }

    /// <summary>
    /// Compares this item with the one equipped in this entry's slot by Name. With an empty slot
    /// only the equip button's interactivity is set; otherwise the marker, the equip button's
    /// visibility and the equipped state follow the comparison.
    /// </summary>
    private void InitializeEquippedState()
    {
        if (m_characterController == null || m_skillUIState == SkillUIState.Passive || m_inventoryData == null)
        {
            return;
        }

        InventoryData equippedSkill = null;
        if (m_skillUIState == SkillUIState.Active)
        {
            equippedSkill = m_characterController.GetEquippedSkill(m_skillSlotIndex);
        }
        else if (m_skillUIState == SkillUIState.Spirits)
        {
            equippedSkill = m_characterController.GetEquippedSpirit(m_spiritSlotIndex);
        }
        
        if (equippedSkill == null)
        {
            ToggleEquipButton(m_inventoryData.Value < 1);
            return;
        }

        bool isEquipped = m_inventoryData.Name == equippedSkill.Name;
        if(m_equippedMarker != null)
        {
            m_equippedMarker.SetActive(isEquipped);
        }
        
        if (m_EquipButton != null)
        {
            m_EquipButton.interactable = !isEquipped;
            m_EquipButton.gameObject.SetActive(!isEquipped);
        }

        if (m_equippedButtonState != null)
        {
            m_equippedButtonState.SetActive(isEquipped);
        }

        // Runs after the visibility changes, so an item with Value below 1 stays non-interactive
        // even when it is not equipped.
        ToggleEquipButton(m_inventoryData.Value < 1);
    }

    /// <summary>
    /// A null cost is shown as the maximum: gold shows a dash, the soul counter shows the localized
    /// max text, and the bar is filled with the max sprite and color. Otherwise the cost is cached
    /// and the owned souls are shown against the required souls.
    /// </summary>
    private void InitializeSpiritUpgradeCost()
    {
        Dictionary<InventorySubType, int> cost = ControllerContainer.SkillData.GetUpgradeCost(m_inventoryData);
        int goldCost = 0, spiritSoulCost = 0;

        if (cost == null)
        {
            m_upgradeCostGoldText.text = "-";
            m_spiritSoulCountText.text = DIContainer.LocaService.Tr("generic_txt_max");
            m_spiritSoulCountForegroundText.text = DIContainer.LocaService.Tr("generic_txt_max");

            if (m_progressBarMaxSprite != null)
            {
                m_spiritSoulCountSlider.sprite = m_progressBarMaxSprite;
            }
            m_spiritSoulCountSlider.color = m_progressBarMaxColor;
            m_spiritSoulCountSlider.fillAmount = 1f;
            return;
        }

        m_upgradeCost = cost;

        // The soul stone type comes from the spirit name with Spirit replaced by SpiritSoul. It
        // must be a defined InventorySubType, or the method stops after caching the cost.
        string soulStoneName = m_skillName.Replace("Spirit", "SpiritSoul");
        if (!System.Enum.IsDefined(typeof(InventorySubType), soulStoneName))
        {
            DebugLog.Error(GetType(), "Cannot parse InventorySubType with name: " + soulStoneName);
            return;
        }

        int ownedSpiritSoulAmount = ControllerContainer.SkillData.GetSpiritSoulstoneAmountFromInventory(soulStoneName);

        if (cost.TryGetValue(InventorySubType.GOLD, out goldCost) && m_upgradeCostGoldText != null)
        {
            m_upgradeCostGoldText.text = DIContainer.FormattingHelper.FormatNumberToDK(goldCost);
        }
        
        InventorySubType subType = (InventorySubType)System.Enum.Parse(typeof(InventorySubType), soulStoneName);

        if (cost.TryGetValue(subType, out spiritSoulCost) && m_spiritSoulCountText != null && m_spiritSoulCountForegroundText != null)
        {
            m_spiritSoulCountText.text = ownedSpiritSoulAmount + " / " + spiritSoulCost;
            m_spiritSoulCountForegroundText.text = ownedSpiritSoulAmount + " / " + spiritSoulCost;
        }
        
        // Fill is owned divided by required, e.g. 6 owned of 10 needed gives 0.6.
        m_spiritSoulCountSlider.fillAmount = (float)ownedSpiritSoulAmount / spiritSoulCost;

        if (m_upgradeButtonText != null)
        {
            // Value below 1 labels the button with the summon text, otherwise with the upgrade
            // text.
            m_upgradeButtonText.text = DIContainer.LocaService.Tr(m_inventoryData.Value < 1 ? "txt_button_skillui_summon" : "txt_button_skillui_upgrade");
        }
    }

    /// <summary>
    /// A null cost returns before anything is written, leaving the previous texts and cached cost
    /// in place.
    /// </summary>
    private void InitializeSkillUpgradeCost()
    {
        int goldCost, skillPointCost;
        Dictionary<InventorySubType, int> cost = ControllerContainer.SkillData.GetUpgradeCost(m_inventoryData);

        if (cost == null) return;

        m_upgradeCost = cost;

        if (cost.TryGetValue(InventorySubType.GOLD, out goldCost) && m_upgradeCostGoldText != null)
        {
            m_upgradeCostGoldText.text = DIContainer.FormattingHelper.FormatNumberToDK(goldCost);
        }

        if (cost.TryGetValue(InventorySubType.SKILLPOINT, out skillPointCost) && m_upgradeCostSkillPointText != null)
        {
            m_upgradeCostSkillPointText.text = DIContainer.FormattingHelper.FormatNumberToDK(skillPointCost);
        }
    }

    /// <summary>
    /// Re-fetches the item by type and id so that rank, cost and equip state reflect upgrades or
    /// equips made elsewhere. InitializeEquippedState runs before the null check because it returns
    /// early on null data itself. The icon, cooldown and lock look are not refreshed here.
    /// </summary>
    public void UpdateState()
    {
        if (!m_isInitialized || m_inventoryData == null) return;

        m_inventoryData = m_root.Inventory.GetInventory((InventoryType)m_inventoryData.Type, m_inventoryData.Id);
        InitializeEquippedState();

        if (m_inventoryData == null)
        {
            return;
        }

        if(m_skillUIState == SkillUIState.Spirits)
        {
            ControllerContainer.SkillData.InitializeSpiritStars(m_inventoryData.Value, m_spiritStars);
        }
        else
        {
            m_skillRank.text = DIContainer.LocaService.Tr("txt_rank") + " " + m_inventoryData.Value;
        }

        InitializeSkillNameAndDescription();

        IntializeCostDisplay();

        ToggleUpgradePossibleState(ControllerContainer.SkillData.IsUpgradingPossible(m_inventoryData, true));
    }

    /// <summary>
    /// Passive entries equip nothing but still refresh the parent: first every detail entry, then
    /// the header with this item.
    /// </summary>
    public void EquipThisSkill()
    {
        if (m_skillUIState == SkillUIState.Spirits)
        {
            m_characterController.EquipSpirit(m_inventoryData, m_spiritSlotIndex);
        }
        else if (m_skillUIState == SkillUIState.Active)
        {
            m_characterController.EquipSkill(m_inventoryData, m_skillSlotIndex);
        }

        m_skillSelectionParent.UpdateSkillDetailsInSelection();
        m_skillSelectionParent.UpdateSkillInSelection(m_inventoryData);
    }

    /// <summary>
    /// Locking shows the overlay and dims the icon to 20% alpha. The locked text then follows the
    /// unlock level: a negative level shows the champion-level text with its absolute value, e.g.
    /// -3 shows 3; a positive level shows the character-level text, and 0 leaves the text
    /// unchanged. The text is written even when unlocking, and ToggleUpgradePossibleState may
    /// overwrite it afterwards.
    /// </summary>
    public void LockSkill(bool lockSkill)
    {
        m_skillImageLocked.SetActive(lockSkill);
        m_skillImage.color = lockSkill ? new Color(1f, 1f, 1f, 0.2f) : new Color(1f, 1f, 1f, 1f);

        if (m_upgradeLockedText == null) return;

        int skillUnlockLevel = 0;
        if (m_passiveSkillBalancingData != null)
        {
            skillUnlockLevel = DIContainer.BalancingProvider.GetSkillUnlockLevel(m_passiveSkillBalancingData.NameId);
        }
        else if(m_skillBalancingData != null)
        {
            skillUnlockLevel = DIContainer.BalancingProvider.GetSkillUnlockLevel(m_skillBalancingData.NameId);
        }

        if (skillUnlockLevel < 0)
        {
            m_upgradeLockedText.text = string.Format(DIContainer.LocaService.Tr("menu_skills_txt_championlevel"), (-skillUnlockLevel));
        }
        else if (skillUnlockLevel > 0)
        {
            m_upgradeLockedText.text = string.Format(DIContainer.LocaService.Tr("menu_skills_txt_characterlevel"), skillUnlockLevel);
        }
    }

    /// <summary>
    /// The scene receives m_inventoryData by ref, so it can replace this entry's item, and reports
    /// the result to OnUpgradeFinished. Without a scene or a cached cost nothing happens and input
    /// stays unblocked.
    /// </summary>
    public void UpgradeSkill()
    {
        if (m_upgradeInputBlocked) return;

        if (m_skillsUIScene != null && m_upgradeCost != null)
        {
            m_upgradeInputBlocked = true;
            m_skillsUIScene.UpgradeSkill(ref m_inventoryData, m_upgradeCost, OnUpgradeFinished);
        }
    }

    /// <summary>
    /// Opens only for spirits with balancing data and a non-empty cached cost. The popup is pushed
    /// on the UI stack with a callback that removes the UI state when the stack pops it.
    /// </summary>
    public void DisplaySpiritPopup()
    {
        if (m_skillUIState != SkillUIState.Spirits || m_passiveSkillBalancingData == null || m_upgradeCost == null || m_upgradeCost.Count < 1) return;
        
        m_spiritInfoPopupUiScene.Intialize(m_skillName, m_passiveSkillBalancingData, m_upgradeCost);
        m_uiRoot.AddUiState("Popup_Spirit");
        ControllerContainer.UiStack.AddUiStateToStack("Popup_Spirit", () => m_uiRoot.RemoveUiState(false));
    }

    //atm we only have the skill points in mind
    private void OnSkillPointsChanged(int changedValue)
    {
        // Only a change value of exactly 1 triggers a recheck, and it passes false where the other
        // callers pass true.
        if (changedValue == 1)
        {
            ToggleUpgradePossibleState(ControllerContainer.SkillData.IsUpgradingPossible(m_inventoryData, false));
        }
    }

    /// <summary>
    /// Failure only lifts the input block. Success plays Claim outside the Spirits state and
    /// refetches upgrade data for all states, then schedules two delayed calls. One lifts the
    /// block. The other refreshes active skills directly, while spirits open the new-spirit popup,
    /// whose stack callback refreshes the cost, equips into an empty slot and closes it. Both paths
    /// end by updating every selection and detail in the scene.
    /// </summary>
    private void OnUpgradeFinished(bool successful)
    {
        if (!successful)
        {
            m_upgradeInputBlocked = false;
            return;
        }

        if (m_skillUIState != SkillUIState.Spirits)
        {
            m_skillUpgradeAnimator.SetTrigger("Claim");
        }

        ControllerContainer.SkillData.FetchSkillUpgradeDataForAllUiStates();

        m_root.CallDelayed(m_skillUpgradeUiBlockDelay, () => { m_upgradeInputBlocked = false; });

        m_root.CallDelayed(m_skillUpgradeUiUpdateDelay, () =>
        {
            switch (m_skillUIState)
            {
                case SkillUIState.Spirits:
                    m_newSpiritPopupUiScene.Initialize(m_passiveSkillBalancingData, m_inventoryData);
                    m_uiRoot.AddUiState("Popup_NewSpirit");
                    ControllerContainer.UiStack.AddUiStateToStack("Popup_NewSpirit", () =>
                    {
                        InitializeSpiritUpgradeCost();
                        if (m_characterController.GetEquippedSpirit(m_spiritSlotIndex) == null)
                        {
                            EquipThisSkill();
                        }
                        m_newSpiritPopupUiScene.CloseNewSpiritPopup();
                    });
                    break;
                case SkillUIState.Active:
                    InitializeSkillUpgradeCost();
                    if (m_characterController.GetEquippedSkill(m_skillSlotIndex) == null)
                    {
                        EquipThisSkill();
                    }
                    break;
            }

            m_skillsUIScene.UpdateAllSelections(m_skillUIState);
            m_skillsUIScene.UpdateAllSkillDetails(m_skillUIState);
        });
    }
}
