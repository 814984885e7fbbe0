/*
 * Drives a skills and spirits screen. SkillTopBarUI turns a total rank count into a mastery
 * display by walking numbered rank-tier balancing entries. SkillsUIScene switches between the
 * active, spirit and passive categories and fills their widgets from
 * ControllerContainer.SkillData. It buffers upgrades locally in m_tempSkillUpgrades, deducting
 * currency through temporary inventory updates, until a save sends character equipment and then
 * the buffered upgrades to the server. Initialize must run before category switches or upgrades,
 * because it assigns the character and inventory controllers that those paths use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Chimera.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows mastery rank, the summed attribute bonus of reached tiers, and progress toward the next
/// tier for either skills or spirits.
/// </summary>
public class SkillTopBarUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_masteryText;
    [SerializeField] private TextMeshProUGUI m_masteryBonusText;
    [SerializeField] private TextMeshProUGUI m_skillRanksText;
    [SerializeField] private TextMeshProUGUI m_skillRanksSliderText;
    [SerializeField] private Image m_skillRankSlider;

    /// <summary>
    /// Set once the first tier whose requirement the remaining ranks do not meet is found; after
    /// that, the loop in Initialize only counts the remaining tiers.
    /// </summary>
    private bool m_skillRankBalancingLoaded;

    /// <summary>
    /// Starts as the total rank count and is reduced by each fully reached tier's requirement, so
    /// it holds the leftover ranks when the current tier is found.
    /// </summary>
    private int m_currentSkillRanks;
    private int m_currentMaxRanks;
    private int m_currentRanks;
    private int m_currentAttributeBonus;
    private int m_currentMasteryRank;
    private int m_currentMaxMasteryRanks;

    /// <summary>
    /// Looks up keys "Skill_1", "Skill_2", … (or "Spirit_…") until a lookup fails. For example, 12
    /// ranks with tiers needing 5 and 10: tier 1 is reached (12 ≥ 5, leaving 7); tier 2 is not (7
    /// &lt; 10), so progress reads "7 / 10" and mastery rank is 1. Every tier found still adds to
    /// the maximum mastery count.
    /// </summary>
    public void Initialize(int currentSkillRanks, bool isSpiritUi)
    {
        m_currentSkillRanks = currentSkillRanks;
        var balancingStringKeyStart = !isSpiritUi ? "Skill_" : "Spirit_";
        var countedMasteryRanks = 1;
        m_currentAttributeBonus = 0;
        m_currentMaxMasteryRanks = 0;
        m_skillRankBalancingLoaded = false;
        // Becomes true only if lookups run out before an unmet tier is found, meaning every tier
        // was reached. This includes the case where the first key is missing, which shows "0 / 0".
        var fullyUpgraded = false;
        while (true)
        {
            var balancingDataStringKey = balancingStringKeyStart + countedMasteryRanks;
            SkillRankBalancingData skillRankBalancingData;
            if (!DIContainer.BalancingProvider.TryGetBalancingData(balancingDataStringKey, out skillRankBalancingData))
            {
                if (!m_skillRankBalancingLoaded)
                {
                    fullyUpgraded = true;
                }

                break;
            }

            // The comparison uses the ranks left after earlier tiers were subtracted, not the
            // original total.
            if (m_currentSkillRanks < skillRankBalancingData.NeededSkillRanks && !m_skillRankBalancingLoaded)
            {
                m_currentMaxRanks = skillRankBalancingData.NeededSkillRanks;
                m_currentRanks = m_currentSkillRanks;
                // countedMasteryRanks is 1-based, so subtracting 1 gives the number of tiers
                // already fully reached.
                m_currentMasteryRank = countedMasteryRanks - 1;
                m_skillRankBalancingLoaded = true;
            }
            else if (!m_skillRankBalancingLoaded)
            {
                m_currentSkillRanks -= skillRankBalancingData.NeededSkillRanks;
                // Copies the modifier dictionary's values into an array; only the first value in
                // enumeration order is used for the bonus.
                var modifiers = new float[skillRankBalancingData.AttributModifier.Count];
                skillRankBalancingData.AttributModifier.Values.CopyTo(modifiers, 0);

                var bonusInPercent = 0f;
                if (modifiers.Length > 0)
                {
                    // A value above 1 is treated as a multiplier, so 1.05 becomes 0.05, giving 5.
                    // A value of 1 or less is used directly as a fraction, so 0.05 also gives 5.
                    if (modifiers[0] > 1)
                    {
                        modifiers[0] = modifiers[0] - 1;
                    }

                    bonusInPercent = modifiers[0] * 100;
                }

                // Each reached tier's bonus is rounded on its own before being summed, so the
                // rounding per tier adds up.
                m_currentAttributeBonus += Mathf.RoundToInt(bonusInPercent);
            }

            countedMasteryRanks++;
            // Counts every tier that exists, so after the loop this equals the total number of
            // tiers.
            m_currentMaxMasteryRanks++;
        }

        var masteryTextLineOne = !isSpiritUi
            ? DIContainer.LocaService.Tr("txt_skill_mastery") + " "
            : DIContainer.LocaService.Tr("txt_spirit_mastery") + " ";

        // When fully upgraded, m_currentMasteryRank was never set in this call, so the maximum is
        // shown on both sides.
        m_masteryText.text = fullyUpgraded
            ? masteryTextLineOne + m_currentMaxMasteryRanks + " / " + m_currentMaxMasteryRanks
            : masteryTextLineOne + m_currentMasteryRank + " / " + m_currentMaxMasteryRanks;

        var attributeBonusText = !isSpiritUi
            ? "% " + DIContainer.LocaService.Tr("attribute_attackpowerflat")
            : "% " + DIContainer.LocaService.Tr("attribute_critdamageflat");
        m_masteryBonusText.text = "+ " + m_currentAttributeBonus + attributeBonusText;

        var skillRankText = !isSpiritUi
            ? " " + DIContainer.LocaService.Tr("txt_skill_ranks")
            : " " + DIContainer.LocaService.Tr("txt_stars");
        var ranksWithMaxRanksText = fullyUpgraded
            ? DIContainer.LocaService.Tr("generic_txt_max")
            : m_currentRanks + " / " + m_currentMaxRanks + skillRankText;
        m_skillRanksText.text = ranksWithMaxRanksText;
        m_skillRanksSliderText.text = ranksWithMaxRanksText;
        // In the fully upgraded case the slider is filled and tinted green. Otherwise the fill is
        // leftover ranks divided by the current tier requirement, for example 7 / 10 = 0.7.
        if (fullyUpgraded)
        {
            m_skillRankSlider.fillAmount = 1;
            m_skillRankSlider.color = new Color(0.5f, 1, 0.5f, 1);
        }
        else
            m_skillRankSlider.fillAmount = (float)m_currentRanks / m_currentMaxRanks;
    }
}

/// <summary>
/// Popup scene holding the three skill categories. It buffers upgrades and sends them to the server
/// on close, on state removal, on quit, or on focus loss.
/// </summary>
public class SkillsUIScene : BaseUIScene
{
    /// <summary>
    /// One entry per category; the code looks entries up with Find by matching SkillUiState against
    /// m_currentUiState.
    /// </summary>
    [SerializeField] private List<SkillUiToggle> m_skillUiToggles;
    /// <summary>
    /// Index 0 is the active-skill bar and index 1 is the spirit bar, as chosen in
    /// UpdateMasteryTopBar.
    /// </summary>
    [SerializeField] private SkillTopBarUI[] m_topBars;

    [SerializeField]
    [Header("Ui-Elements")]
    private SkillSelectionUI[] m_activeSkillSelections;

    /// <summary>
    /// Indexed by the integer value of the slot keys in SpiritsFromInventory.
    /// </summary>
    [SerializeField] private SkillSelectionUI[] m_spiritSkillSelections;
    /// <summary>
    /// Filled in the same order as PassiveSkillsFromInventory; entries beyond this array's length
    /// are not displayed.
    /// </summary>
    [SerializeField] private SkillDetailUI[] m_passiveSkillDetails;

    private CharacterController m_characterController;
    private InventoryController m_inventoryController;

    private SkillUIState m_currentUiState;
    private SkillUiToggle m_currentSkillUiToggle;
    /// <summary>
    /// Name of the UI state that SwitchToPreviousUi returns to.
    /// </summary>
    private string m_parentStateName;

    // Temporary skill upgrades that can be discarded by switching uiStates without sending changes to server
    private Dictionary<string, int> m_tempSkillUpgrades = new Dictionary<string, int>();

    // Temporary List of passives if mod no longer includes at least one passive skill.
    private List<InventoryData> m_passiveSkillsFromBalancing;

    /// <summary>
    /// Resolved from the root registry on every access rather than cached.
    /// </summary>
    private CharacterSlotHandler m_characterSlotHandler
    {
        get { return m_root.Registry.GetMonoBehaviour<CharacterSlotHandler>(); }
    }

    private ResourcesUIElement m_resourcesUIElement
    {
        get { return m_root.Registry.GetMonoBehaviour<ResourcesUIElement>(); }
    }

    private SpiritInfoPopupUIScene m_spiritInfoPopupUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<SpiritInfoPopupUIScene>(); }
    }

    /// <summary>
    /// Registers itself in the root registry so other scenes can look it up, the same way this
    /// scene resolves its helpers.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (m_root != null) m_root.Registry.AddMonoBehaviour(this);
    }


    /// <summary>
    /// Collapses open selection toggles when the UI child starts being removed, and re-checks the
    /// category animator when it starts being added.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        if (m_root != null)
        {
            m_uiChild.RemoveStarted.AddListener(CloseCurrentSelectionToggles);
            m_uiChild.AddStarted.AddListener(VerifyAnimatorState);
        }
    }

    /// <summary>
    /// Pending upgrades are sent without waiting for a reply when the app quits or loses focus.
    /// </summary>
    public void OnApplicationQuit()
    {
        SendSimpleUpdateToServer();
    }

    public void OnApplicationFocus(bool focus)
    {
        if (!focus)
            SendSimpleUpdateToServer();
    }

    /// <summary>
    /// Builds placeholder inventory entries with Id "lockedPassive" and Value 0 for every
    /// non-spirit passive in balancing. InitializePassives uses them to fill gaps when the
    /// inventory holds fewer passives. Initialize runs this only while the list is still null, so
    /// it is built once per instance.
    /// </summary>
    private void LoadBalancingData()
    {
        var passives =
            DIContainer.BalancingProvider.GetBalancingDataProvider<PassiveSkillBalancingData>()
                .GetBalancingDataList();

        passives = passives.FindAll(passiveBalancing => passiveBalancing.SkillSlot == SpiritSlot.NonSpiritSkill);

        m_passiveSkillsFromBalancing = new List<InventoryData>();
        foreach (var passive in passives)
        {
            var passiveNamesBalancing =
                DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>(passive.NameId);

            var passiveInventoryData = new InventoryData
            {
                Subtype = (byte)InventorySubType.PassiveSkill,
                Type = (byte)InventoryType.Skill,
                Id = "lockedPassive",
                Name = passiveNamesBalancing.DatabaseId,
                Value = 0,
            };

            m_passiveSkillsFromBalancing.Add(passiveInventoryData);
        }
    }

    /// <summary>
    /// Adds the auto-save listener on every call, and PrepareSkillUiClose removes it. Upgrade data
    /// is fetched before the toggles and markers read it.
    /// </summary>
    public void Initialize(string parentStateName)
    {
        if (m_passiveSkillsFromBalancing == null)
            LoadBalancingData();

        m_uiChild.RemoveStarted.AddListener(AutoSaveLocalSkillChanges);

        m_parentStateName = parentStateName;
        m_characterController = m_root.Character;
        m_inventoryController = m_root.Inventory;

        ControllerContainer.SkillData.FetchSkillUpgradeDataForAllUiStates();
        VerifySkillToggles();

        // Get currentSkillUiToggle for animation
        m_currentSkillUiToggle = m_skillUiToggles.Find(skillUiToggle =>
            skillUiToggle.SkillUiState == m_currentUiState
        );

        // Deferred to end of frame before markers, the active top bar and active selections are
        // filled.
        m_root.CallDelayed(new WaitForEndOfFrame(), delegate
        {
            InitializeToggleAttentionMarker();
            UpdateMasteryTopBar();
            IntializeActiveSkillSelections();
        });
    }

    private void VerifySkillToggles()
    {
        foreach (var skillUiToggle in m_skillUiToggles)
            skillUiToggle.CategoryToggle.isOn = m_currentUiState == skillUiToggle.SkillUiState;
    }

    /// <summary>
    /// If the current category animator is sitting in its "Hidden" state on layer 0 without the
    /// "Show" flag, it is forced visible with "SetActive"; otherwise nothing happens.
    /// </summary>
    private void VerifyAnimatorState()
    {
        if (m_currentSkillUiToggle != null && m_currentSkillUiToggle.CategoryAnimator != null)
            if (m_currentSkillUiToggle.CategoryAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hidden") &&
                !m_currentSkillUiToggle.CategoryAnimator.GetBool("Show"))
                m_currentSkillUiToggle.CategoryAnimator.SetTrigger("SetActive");
    }

    /// <summary>
    /// Logs an error instead of unfolding when index is at or past the spirit selection count.
    /// </summary>
    public void ToggleSpiritSelection(int index)
    {
        if (index < m_spiritSkillSelections.Length)
            m_spiritSkillSelections[index].ToggleUnfold();
        else
            DebugLog.Error(GetType(),
                string.Format("index {0} out of Range {1}", index, m_spiritSkillSelections.Length));
    }

    /// <summary>
    /// Ignores presses on the already active category and presses during a UI transition. Open
    /// toggles are closed before m_currentUiState changes, because CloseCurrentSelectionToggles
    /// reads the state to pick the list. The new category's data is initialized only when its
    /// toggle has an animator.
    /// </summary>
    public void OnSkillsTogglePressed(int togglePressed)
    {
        if (togglePressed == (int)m_currentUiState ||
            m_uiRoot.IsInTransition()) return;

        CloseCurrentSelectionToggles();

        //Trigger hide animation on currentToggle before uiState is switched
        if (m_currentSkillUiToggle != null && m_currentSkillUiToggle.CategoryAnimator != null)
            m_currentSkillUiToggle.CategoryAnimator.SetTrigger("Hide");

        m_currentUiState = (SkillUIState)togglePressed;
        m_currentSkillUiToggle = m_skillUiToggles.Find(skillUiToggle =>
            skillUiToggle.SkillUiState == m_currentUiState
        );

        //Trigger show animation on newToggle after uiState is switched
        if (m_currentSkillUiToggle != null && m_currentSkillUiToggle.CategoryAnimator != null)
        {
            InitializeDataForUIState((SkillUIState)togglePressed);
            m_currentSkillUiToggle.CategoryAnimator.SetTrigger("Show");
        }

        VerifySkillToggles();
    }

    /// <summary>
    /// Removes the auto-save listener so the explicit save here is not repeated when the state is
    /// removed. The category is reset to Active so the next open starts there, and the callback
    /// runs once saving finishes.
    /// </summary>
    public void PrepareSkillUiClose(Action onReadyForUiStateSwitch = null)
    {
        m_uiChild.RemoveStarted.RemoveListener(AutoSaveLocalSkillChanges);

        CloseCurrentSelectionToggles();
        m_currentUiState = SkillUIState.Active;
        m_currentSkillUiToggle = m_skillUiToggles.Find(skillUiToggle =>
            skillUiToggle.SkillUiState == m_currentUiState);
        m_spiritInfoPopupUiScene.CleanUpPrefabs();
        SaveLocalSkillChanges(onReadyForUiStateSwitch);
    }

    /// <summary>
    /// Each category's marker is shown when SkillData reports upgrades available in that category.
    /// </summary>
    private void InitializeToggleAttentionMarker()
    {
        foreach (var skillUiToggle in m_skillUiToggles)
            skillUiToggle.AttentionMarker.SetActive(
                ControllerContainer.SkillData.AreUpgradesAvailableInUiState(skillUiToggle.SkillUiState));
    }

    /// <summary>
    /// Active has no case here; active selections are filled only by Initialize.
    /// </summary>
    private void InitializeDataForUIState(SkillUIState skillUIStateToInitialize)
    {
        switch (skillUIStateToInitialize)
        {
            case SkillUIState.Spirits:
                InitializePlayerSpirits();
                break;

            case SkillUIState.Passive:
                InitializePassives();
                break;
        }
    }

    private void InitializePlayerSpirits()
    {
        InitializeSpiritsSelections();
        UpdateMasteryTopBar(true);
    }


    /// <summary>
    /// A null inventoryData produces an empty selection showing a placeholder text ("no spirit" for
    /// spirits, "locked" otherwise) with level 0.
    /// </summary>
    private void InitializeSelection(SkillSelectionUI[] skillSelectionToInit, InventoryData inventoryData,
        int selectionIndex)
    {
        var emptySelectionLocaStringKey = m_currentUiState == SkillUIState.Spirits
            ? "ui_menu_skills_txt_nospirit"
            : "txt_locked";
        var skillName = DIContainer.LocaService.Tr(emptySelectionLocaStringKey);
        var empty = true;

        var skillLevel = 0;

        if (inventoryData != null)
        {
            skillName = m_inventoryController.GetInventoryDataName(inventoryData.Name);
            empty = false;
            skillLevel = inventoryData.Value;
        }

        skillSelectionToInit[selectionIndex].Initialize(skillName, empty, m_currentUiState, skillLevel,
            inventoryData);
    }

    private void IntializeActiveSkillSelections()
    {
        // An empty collection is only logged; the loop below then does nothing.
        if (ControllerContainer.SkillData.ActiveSkillsFromInventory.Count == 0)
            DebugLog.Error(GetType(), "Skills to use list is empty!");

        foreach (var activeSkillData in ControllerContainer.SkillData.ActiveSkillsFromInventory)
        {
            var equippedSkill = m_characterController.GetEquippedSkill(activeSkillData.Key);
            InitializeSelection(m_activeSkillSelections, equippedSkill, (int)activeSkillData.Key);
        }
    }

    private void InitializeSpiritsSelections()
    {
        if (ControllerContainer.SkillData.SpiritsFromInventory.Count == 0)
            DebugLog.Error(GetType(), "Skills to use list is empty!");

        foreach (var spiritData in ControllerContainer.SkillData.SpiritsFromInventory)
        {
            var equippedSkill = m_characterController.GetEquippedSpirit(spiritData.Key);
            InitializeSelection(m_spiritSkillSelections, equippedSkill, (int)spiritData.Key);
        }
    }

    /// <summary>
    /// When the inventory holds fewer passives than balancing lists, AddMissingPassiveData merges
    /// in the placeholders. Widgets are filled up to the shorter of the widget array and the
    /// passive list, and entries with Value below 1 are locked.
    /// </summary>
    private void InitializePassives()
    {
        if (ControllerContainer.SkillData.PassiveSkillsFromInventory.Count < m_passiveSkillsFromBalancing.Count)
            ControllerContainer.SkillData.PassiveSkillsFromInventory =
                ControllerContainer.SkillData.AddMissingPassiveData(
                    ControllerContainer.SkillData.PassiveSkillsFromInventory, m_passiveSkillsFromBalancing);

        if (ControllerContainer.SkillData.PassiveSkillsFromInventory.Count < 1)
        {
            DebugLog.Error(GetType(), "No passive skill has been found in the Inventory");
            return;
        }

        if (ControllerContainer.SkillData.PassiveSkillsFromInventory.Count > m_passiveSkillDetails.Length)
            DebugLog.Error(GetType(),
                "There are more passive skills in the inventory then prefabs to display them.");

        for (var i = 0; i < m_passiveSkillDetails.Length; i++)
        {
            if (i >= ControllerContainer.SkillData.PassiveSkillsFromInventory.Count)
            {
                DebugLog.Error(GetType(), "Couldn't display passive skill " + i + " because it's not in the Inventory");
                break;
            }

            m_passiveSkillDetails[i].Initialize(null, ControllerContainer.SkillData.PassiveSkillsFromInventory[i],
                SkillSlot.NonSpirit, m_currentUiState);

            if (ControllerContainer.SkillData.PassiveSkillsFromInventory[i].Value < 1)
                m_passiveSkillDetails[i].LockSkill(true);
        }
    }

    /// <summary>
    /// Sums Value across every inventory entry in every slot category and passes the total to the
    /// chosen bar. For example, entries with ranks 3, 4 and 2 give 9.
    /// </summary>
    private void UpdateMasteryTopBar(bool initializeSpiritTopBar = false)
    {
        var topBarIndex = !initializeSpiritTopBar ? 0 : 1;
        var rankCount = 0;
        var equipmentDataCategories = new List<List<InventoryData>>();

        if (initializeSpiritTopBar)
        {
            foreach (var data in ControllerContainer.SkillData.SpiritsFromInventory.Keys)
                equipmentDataCategories.Add(ControllerContainer.SkillData.SpiritsFromInventory[data]);
        }
        else
        {
            foreach (var data in ControllerContainer.SkillData.ActiveSkillsFromInventory.Keys)
                equipmentDataCategories.Add(ControllerContainer.SkillData.ActiveSkillsFromInventory[data]);
        }

        // With no categories the bar still gets initialized, with 0 ranks, so it does not keep
        // stale text.
        if (equipmentDataCategories.Count == 0)
        {
            m_topBars[topBarIndex].Initialize(0, initializeSpiritTopBar);
            DebugLog.Error("Couldn't find skills for mastery top bar. Was initialized with 0 skill ranks.");
            return;
        }

        foreach (var inventoryDatas in equipmentDataCategories)
            foreach (var inventoryData in inventoryDatas)
                rankCount += inventoryData.Value;

        m_topBars[topBarIndex].Initialize(rankCount, initializeSpiritTopBar);
    }

    private void AutoSaveLocalSkillChanges()
    {
        SaveLocalSkillChanges();
    }

    /// <summary>
    /// Equipment is sent first; buffered upgrades are sent only from its callback. The spinner is
    /// shown only when there are buffered upgrades or unverified character changes. The callback
    /// runs after the upgrade reply, or directly when nothing is buffered.
    /// </summary>
    public void SaveLocalSkillChanges(Action onSavingFinishedCallback = null)
    {
        var wasLoadingSpinnerActivated = false;
        if (m_uiRoot != null)
            if (m_tempSkillUpgrades.Count > 0 || !m_root.Character.AreChangesVerified)
            {
                m_uiRoot.ShowUIElement("Element_LoadingSpinner");
                wasLoadingSpinnerActivated = true;
            }

        m_characterController.SendCharacterEquipmentToServer(delegate
        {
            if (m_tempSkillUpgrades.Count > 0)
            {
                DIContainer.SACWebClient.SkillUpgrades(delegate(SkillUpgradeResponseDTO response)
                {
                    m_root.HideLoadingSpinner();
                    if (response != null)
                        OnSkillUpgradeResponse(response);

                    if (onSavingFinishedCallback != null)
                        onSavingFinishedCallback();

                    // Cleared after OnSkillUpgradeResponse because that method iterates the
                    // buffered upgrades to fire per-level events; the request received its own
                    // copy of the dictionary.
                    m_tempSkillUpgrades.Clear();
                }, m_root.Character.GetCharacterName(),
                    new Dictionary<string, int>(m_tempSkillUpgrades));
            }
            else
            {
                if (wasLoadingSpinnerActivated)
                    m_root.HideLoadingSpinner();
                if (onSavingFinishedCallback != null)
                    onSavingFinishedCallback();
            }
        }, true);
    }

    /// <summary>
    /// Applies the returned character data and inventory. For each buffered skill it fires
    /// OnSkillUpgrade once per level gained: a returned Value of 7 with 3 buffered upgrades fires
    /// for levels 5, 6 and 7.
    /// </summary>
    private void OnSkillUpgradeResponse(SkillUpgradeResponseDTO skillUpgradeResponseDto)
    {
        if (skillUpgradeResponseDto.Character != null)
        {
            m_root.Character.UpdateCharacterData(skillUpgradeResponseDto.Character, false);
            m_root.SkillPoints.FetchUpdateFromCharacter();
        }

        var inventoryList = skillUpgradeResponseDto.InventoryBlob != null
            ? DIContainer.InventoryBlobHelper.ToInventoryList(skillUpgradeResponseDto.InventoryBlob)
            : null;

        if (inventoryList != null)
        {
            foreach (var tempSkillUpgrade in m_tempSkillUpgrades)
            {
                var upgradedSkillData =
                    inventoryList.Find(inventoryData => inventoryData.Id == tempSkillUpgrade.Key);
                if (ControllerContainer.EventRegistry.OnSkillUpgrade != null && upgradedSkillData != null)
                    for (var upgradeLevel = upgradedSkillData.Value - (tempSkillUpgrade.Value - 1);
                        upgradeLevel <= upgradedSkillData.Value;
                        upgradeLevel++)
                        ControllerContainer.EventRegistry.OnSkillUpgrade(upgradeLevel);
            }

            DebugLog.Log(GetType(), "Inventory with Loot Count:" + inventoryList.Count);
            m_root.Inventory.ReceiveInitialUpdate(inventoryList, false);
        }
    }

    /// <summary>
    /// Returns to the state recorded in Initialize and refreshes the resource bar, since currency
    /// may have changed through temporary updates.
    /// </summary>
    public void SwitchToPreviousUi()
    {
        m_uiRoot.SwitchUiState(m_parentStateName);
        m_resourcesUIElement.RefreshResourceBar();
    }

    /// <summary>
    /// Sends a copy of the buffer with an empty callback and clears it immediately, so the server
    /// reply is not applied locally.
    /// </summary>
    public void SendSimpleUpdateToServer()
    {
        if (m_tempSkillUpgrades.Count == 0)
            return;

        DIContainer.SACWebClient.SkillUpgrades(delegate { }, m_root.Character.GetCharacterName(),
            new Dictionary<string, int>(m_tempSkillUpgrades));
        m_tempSkillUpgrades.Clear();
    }

    /// <summary>
    /// Passive has no selection toggles, so only the active or spirit list is collapsed.
    /// </summary>
    private void CloseCurrentSelectionToggles()
    {
        if (m_currentUiState == SkillUIState.Passive)
            return;

        var currentSelectionList = m_currentUiState == SkillUIState.Active
            ? m_activeSkillSelections
            : m_spiritSkillSelections;
        foreach (var skillSelectionUi in currentSelectionList)
            skillSelectionUi.UpdateSkillSelectionToggle(false);
    }

    /// <summary>
    /// Passed to the missing-currency popup so that, before switching to the shop, toggles are
    /// closed and pending changes are saved; the popup's continuation runs after the save.
    /// </summary>
    private void OnShopSwitch(Action onPreparationsFinishedCallback)
    {
        CloseCurrentSelectionToggles();
        SaveLocalSkillChanges(onPreparationsFinishedCallback);
    }

    /// <summary>
    /// Refetches upgrade availability first so the details, selections and markers that follow read
    /// current data.
    /// </summary>
    public void UpdateCurrentStateAndAllToggles()
    {
        ControllerContainer.SkillData.FetchSkillUpgradeDataForAllUiStates();
        UpdateAllSkillDetails(m_currentUiState);
        UpdateAllSelections(m_currentUiState);
        InitializeToggleAttentionMarker();
    }

    /// <summary>
    /// Any state other than Active or Spirits updates the passive detail widgets.
    /// </summary>
    public void UpdateAllSkillDetails(SkillUIState skillUIState)
    {
        if (skillUIState == SkillUIState.Active)
        {
            foreach (var skillSelectionUi in m_activeSkillSelections)
                skillSelectionUi.UpdateSkillDetailsInSelection();
        }
        else if (skillUIState == SkillUIState.Spirits)
        {
            foreach (var skillSelectionUi in m_spiritSkillSelections)
                skillSelectionUi.UpdateSkillDetailsInSelection();
        }
        else
        {
            foreach (var skillDetailUi in m_passiveSkillDetails)
                skillDetailUi.UpdateState();
        }

        InitializeToggleAttentionMarker();
    }

    /// <summary>
    /// Passive has no selections, so it returns early.
    /// </summary>
    public void UpdateAllSelections(SkillUIState skillUiState)
    {
        if (skillUiState == SkillUIState.Passive)
            return;

        var currentSelectionArray = skillUiState == SkillUIState.Active
            ? m_activeSkillSelections
            : m_spiritSkillSelections;
        for (var index = 0; index < currentSelectionArray.Length; index++)
            currentSelectionArray[index].UpdateSelection();
    }

    /// <summary>
    /// All cost checks run before any currency is deducted, so a failed check changes nothing. On
    /// success each cost is deducted, the upgrade is buffered, the skill's Value rises by 1 and one
    /// skill point is spent, all as temporary client-side updates. The callback reports success or
    /// failure.
    /// </summary>
    public void UpgradeSkill(ref InventoryData skillToUpgradeData,
        Dictionary<InventorySubType, int> upgradeCost, Action<bool> onUpgradeFinishedCallback)
    {
        var currencyData =
            m_root.Inventory.GetInventoryByType(InventoryType.SoftCurrency);
        currencyData.AddRange(m_root.Inventory.GetInventoryByType(InventoryType.PremiumCurrency));

        //Check if skill isn't already Max upgraded
        if (skillToUpgradeData.Value >= m_characterController.GetCurrentLevel())
        {
            DebugLog.Log(GetType(), "Skillrank is high or equal to character level!");
            return;
        }

        // An empty combined list of soft and premium currency reports failure immediately.
        if (currencyData.Count < 1)
        {
            if (onUpgradeFinishedCallback != null) onUpgradeFinishedCallback(false);
            DebugLog.Error(GetType(), "Upgraderelevant inventory data couldn't be loaded!");
            return;
        }

        //Check for currency with ids.
        foreach (var upgradeCostType in upgradeCost)
        {
            var currencyFromInventory = currencyData.Find(inventoryData =>
                inventoryData.Subtype == (int)upgradeCostType.Key
            );

            // A cost type that matches no currency entry counts as unaffordable.
            if (currencyFromInventory == null)
            {
                if (onUpgradeFinishedCallback != null) onUpgradeFinishedCallback(false);
                return;
            }

            if (currencyFromInventory.Value < upgradeCostType.Value)
            {
                // Only a spirit dust shortfall opens the missing-currency popup; shortfalls of
                // other currencies are only logged.
                if (upgradeCostType.Key == InventorySubType.SpiritDust)
                {
                    var skillNameLocaString = DIContainer.LocaService.Tr(
                        m_inventoryController.GetInventoryDataName(skillToUpgradeData.Name) + "_name");
                    var popupTitle = DIContainer.LocaService.Tr("txt_skill_upgrade") + " : " +
                                     skillNameLocaString;

                    DIContainer.PopupService.DisplayMissingCurrencyPopup(
                        new KeyValuePair<InventorySubType, float>(InventorySubType.SpiritDust,
                            upgradeCostType.Value),
                        currencyFromInventory.Value, popupTitle, m_uiRoot.CurrentState, false,
                        OnShopSwitch, null, null, false);
                }
                else
                {
                    DebugLog.Error(GetType(),
                        "Not enough " + upgradeCostType.Key + " to upgrade! " + currencyFromInventory.Value +
                        " in Inventory and " + upgradeCostType.Value + " needed!");
                }

                if (onUpgradeFinishedCallback != null) onUpgradeFinishedCallback(false);
                return;
            }
        }

        // Every Find here succeeds, because the loop above returned for any cost without a
        // matching currency entry.
        foreach (var upgradeCostType in upgradeCost)
        {
            var currencyFromInventory = currencyData.Find(inventoryData =>
                inventoryData.Subtype == (int)upgradeCostType.Key
            );

            var inventoryOfChangedCurrency =
                m_root.Inventory.GetInventoryContainerByType(
                    DIContainer.InventoryHelper.GetInventoryTypeFromInventorySubType(upgradeCostType.Key));

            currencyFromInventory.Value -= upgradeCostType.Value;

            if (inventoryOfChangedCurrency != null)
                inventoryOfChangedCurrency.ApplyTempUpdate(ContentUpdateType.Change, currencyFromInventory.Id,
                    currencyFromInventory);
        }

        //Current Skill Info
        if (!m_tempSkillUpgrades.ContainsKey(skillToUpgradeData.Id))
            m_tempSkillUpgrades.Add(skillToUpgradeData.Id, 1);
        else
            m_tempSkillUpgrades[skillToUpgradeData.Id]++;

        // Looks up the container from the skill's own inventory type so the increased rank can be
        // applied as a temporary change.
        var inventory = m_root.Inventory.GetInventoryContainerByType((InventoryType)skillToUpgradeData.Type);

        skillToUpgradeData.Value++;

        // Spends one skill point per upgrade, regardless of the currency cost.
        m_root.SkillPoints.ChangeTempCurrenyValue(-1);

        if (inventory != null)
            inventory.ApplyTempUpdate(ContentUpdateType.Change, skillToUpgradeData.Id, skillToUpgradeData);

        if (onUpgradeFinishedCallback != null)
            onUpgradeFinishedCallback(true);

        // Recomputes the spirit bar while the Spirits category is open, and the active bar
        // otherwise.
        UpdateMasteryTopBar(m_currentUiState == SkillUIState.Spirits);
        m_resourcesUIElement.RefreshResourceBar();
    }

    //-----Helper classes
    [Serializable]
    private class SkillUiToggle
    {
        /// <summary>
        /// Compared with m_currentUiState to find this category's toggle and to set its isOn state.
        /// </summary>
        public SkillUIState SkillUiState;
        public Toggle CategoryToggle;
        /// <summary>
        /// Receives the "Show", "Hide" and "SetActive" triggers; null entries skip the animation
        /// and, when switching, the data initialization.
        /// </summary>
        public Animator CategoryAnimator;
        public GameObject AttentionMarker;
    }
}
