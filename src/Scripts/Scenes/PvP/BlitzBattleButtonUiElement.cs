/*
 * Shows a blitz button for one stage, in single or multi mode, and runs the blitz when it is
 * pressed. UpdateUiData reads the replay tickets, works out how many are needed, and enables the
 * button only if the VIP level, the ticket count and an earned star all allow it. StartBlitzBattle
 * sends BattleStart, then from its success response sends BattleEnd with a WIN that spends the
 * tickets. It then applies the returned inventory and character data and shows a reward popup that
 * refreshes the preparation scene's buttons. Initialize must run first, because the other methods
 * use the cached root and stage data.
 */
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using SAC.Shared.Enums;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using SAC.Shared.Models;

public class BlitzBattleButtonUiElement : MonoBehaviour
{
    [SerializeField] private AnimatedButton m_blitzButton = default;
    [SerializeField] private TextMeshProUGUI m_blitzButtonText = default;
    [SerializeField] private TextMeshProUGUI m_blitzHeaderText = default;
    /// <summary>
    /// Serialized per button instance and selects multi-blitz ticket rules and the VIP requirement.
    /// </summary>
    [SerializeField] private bool m_isMultiBlitz = default;
    [SerializeField] private TextMeshProUGUI m_vipRequirementBanner;
    private Chimera.UI.UIRoot m_uiRoot = default;

    private Root m_root = default;
    private int m_neededBlitzTickets;
    /// <summary>
    /// Captured before BattleStart and compared with the level after BattleEnd to detect a
    /// level-up.
    /// </summary>
    private int m_playerLevelBeforeBlitz;
    private StageBalancingData m_stageBalancingData = default;
    private InventoryData m_blitzTicketsInInventory = default;
    private BattlePreparationUIScene m_battlePreparationUiScene;

    /// <summary>
    /// Caches the current StageBalancingData needed for blitzing a stage and
    /// sets the UI elements based on and depending on this data.
    /// </summary>
    /// <param name="stageBalancingData">The current stages balancingData</param>
    public void Initialize(StageBalancingData stageBalancingData)
    {
        if(m_root == null)
        {
            m_root = Root.Instance;
        }

        if (m_uiRoot == null)
        {
            m_uiRoot = m_root.Registry.GetMonoBehaviour<Chimera.UI.UIRoot>();
        }

        m_stageBalancingData = stageBalancingData;
        
        UpdateUiData();
    }

    public void UpdateUiData()
    {
        m_blitzTicketsInInventory = m_root.Inventory.GetStackableInventoryDataBySubType(InventorySubType.REPLAYTICKET);

        // Example: multi blitz on a NORMAL stage needs 10 tickets; on another difficulty with
        // Chances 3 it needs 3; single blitz always needs 1.
        m_neededBlitzTickets = m_isMultiBlitz ? m_stageBalancingData.Difficulty == ChapterDifficulty.NORMAL ? 10 : m_stageBalancingData.Chances : 1;

        bool stageHasStar = false;
        StageStatsData stageStats;
        // A star counts only if the stage's progress entry has more than zero stars for this
        // stage's difficulty; missing progress or a missing difficulty means no star.
        if (m_root.Character.GetFullCharacterData().CharacterStatsData.MapProgress != null &&
            m_root.Character.GetFullCharacterData().CharacterStatsData.MapProgress.TryGetValue(m_stageBalancingData.NameId, out stageStats))
        {
            stageHasStar = stageStats.StarsByChapterDifficulty != null &&
                stageStats.StarsByChapterDifficulty.ContainsKey(m_stageBalancingData.Difficulty) &&
                stageStats.StarsByChapterDifficulty[m_stageBalancingData.Difficulty] > 0;
        }

        VIPBalancingData vipBalancingData = ControllerContainer.Account.GetCurrentVipBalancingData();
        bool multiBlitzUnlocked = vipBalancingData != null && vipBalancingData.MultiBlitz;
                    
        // The multi button also needs the current VIP level to unlock multi blitz; the single
        // button does not.
        m_blitzButton.interactable = (multiBlitzUnlocked || !m_isMultiBlitz) && m_blitzTicketsInInventory != null && m_blitzTicketsInInventory.Value >= m_neededBlitzTickets && stageHasStar;
        m_blitzButtonText.text = m_neededBlitzTickets.ToString();
        m_blitzHeaderText.text = string.Format(DIContainer.LocaService.Tr("ui_menu_battlepreparation_blitzbattlebutton_header_txt"), m_neededBlitzTickets);

        // The banner shows the first VIP level in the balancing list that unlocks multi blitz.
        if (m_isMultiBlitz && m_vipRequirementBanner != null)
        {
            m_vipRequirementBanner.text = string.Format(DIContainer.LocaService.Tr("txt_resource_vip_level"),
                GetMultiBlitzMinVipLevel());
        }
    }

    /// <summary>
    /// Returns the NameId of the first VIP entry in list order with MultiBlitz set, or "0" when no
    /// entry has it.
    /// </summary>
    private string GetMultiBlitzMinVipLevel()
    {
        var vipList = DIContainer.BalancingProvider.GetBalancingDataProvider<VIPBalancingData>()
            .GetBalancingDataList();

        var minLevelNameId = "0";
        for (int i = 0; i < vipList.Count; i++)
        {
            if (vipList[i].MultiBlitz)
            {
                minLevelNameId = vipList[i].NameId;
                break;
            }
        }
        return minLevelNameId;
    }

    /// <summary>
    /// Starts the blitz battle on this stage and performs the needed requests afterwards.
    /// This it mainly needed for non VIP players as there is a second blitz button for VIP players,
    /// which is going directly via the InventoryAndBalance-UiScene
    /// </summary>
    public void StartBlitzBattle()
    {
        // Looked up lazily on the first press and cached afterwards.
        if (m_battlePreparationUiScene == null)
        {
            m_battlePreparationUiScene = m_root.Registry.GetMonoBehaviour<BattlePreparationUIScene>();
        }

        // If the preparation scene cannot be found, the requirement check is skipped and the blitz
        // proceeds.
        if (m_battlePreparationUiScene != null && 
            !m_battlePreparationUiScene.AreBattleStartRequirementsFulfilled(m_neededBlitzTickets))
        {
            return;
        }

        // Uses the champion level at max level, matching how the level is read again after
        // BattleEnd.
        m_playerLevelBeforeBlitz = m_root.Character.IsMaxLevel() ? m_root.Character.GetCurrentChampionLevel() : m_root.Character.GetCurrentLevel();

        m_uiRoot.ShowUIElement("Element_LoadingSpinner");

        DIContainer.SACWebClient.BattleStart(
            response => 
            {
                if(response != null && 
                   response.StageLootInventoryBlob != null && 
                   response.Result == RESTResultEnum.RESULT_OK)
                {
                    // The server's stage loot becomes the reward list shown in the popup.
                    List<InventoryData> stageLoot = DIContainer.InventoryBlobHelper.ToInventoryList(response.StageLootInventoryBlob);

                    // BattleEnd is sent from inside the successful start response, so the two
                    // requests always run in sequence.
                    OnSuccessBattleStartResponse(stageLoot);

                    if (ControllerContainer.EventRegistry.OnStageBlitzed != null)
                        ControllerContainer.EventRegistry.OnStageBlitzed();
                    
                    switch (m_stageBalancingData.Difficulty)
                    {
                        case ChapterDifficulty.NORMAL:
                            if (ControllerContainer.EventRegistry.OnNormalStageCompleted != null)
                                ControllerContainer.EventRegistry.OnNormalStageCompleted();
                            break;
                        case ChapterDifficulty.VETERAN:
                            if (ControllerContainer.EventRegistry.OnVeteranStageCompleted != null)
                                ControllerContainer.EventRegistry.OnVeteranStageCompleted();
                            break;
                        case ChapterDifficulty.ELITE:
                            if (ControllerContainer.EventRegistry.OnEliteStageCompleted != null)
                                ControllerContainer.EventRegistry.OnEliteStageCompleted();
                            break;
                    }
                }
                else
                {
                    // On failure the spinner is hidden here; on success it stays visible until the
                    // BattleEnd response arrives.
                    m_root.HideLoadingSpinner();
                    DIContainer.PopupService.DisplayNotificationPopup("txt_server_error", null);
                }
            },
            m_root.Character.GetCharacterName(),
            m_stageBalancingData.NameId,
            m_stageBalancingData.Difficulty,
            null,
            m_neededBlitzTickets);
    }

    private void OnSuccessBattleStartResponse(List<InventoryData> blitzBattleReward)
    {
        // A separate list holds the rewards for the popup shown after BattleEnd returns.
        List<InventoryData> tmpBlitzBattleReward = new List<InventoryData>(blitzBattleReward);
        
        DIContainer.SACWebClient.BattleEnd(
            response => 
            {
                m_root.HideLoadingSpinner();

                if (response != null && response.Result == RESTResultEnum.RESULT_OK && response.InventoryBlob != null)
                {
                    List<InventoryData> inventoryDataList = DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob);
                    // The returned inventory and character data replace the local state before the
                    // level comparison.
                    m_root.Inventory.ReceiveInitialUpdate(inventoryDataList, false);

                    m_root.Character.UpdateCharacterData(response.Character, false);

                    int level = m_root.Character.IsMaxLevel() ? m_root.Character.GetCurrentChampionLevel() : m_root.Character.GetCurrentLevel();
                    bool playerLeveledUp = level > m_playerLevelBeforeBlitz;

                    // Both preparation-scene refreshes are combined into one multicast delegate
                    // and run in order when the reward popup is accepted.
                    System.Action blitzRewardAcceptAction = new System.Action(m_battlePreparationUiScene.InitializeBlitzBattleButtons);
                    blitzRewardAcceptAction += new System.Action(m_battlePreparationUiScene.InitializeObjectiveCostAndTries);
                    // The stamina shown is tickets times the stage's stamina cost; for example, 10
                    // tickets at cost 6 gives 60.
                    DIContainer.PopupService.DisplayBlitzBattleRewardPopup(tmpBlitzBattleReward, m_neededBlitzTickets * m_battlePreparationUiScene.StaminaCost, m_neededBlitzTickets, playerLeveledUp, blitzRewardAcceptAction);
                }
                else
                {
                    DIContainer.PopupService.DisplayNotificationPopup("txt_server_error", null);
                }
            },
            m_stageBalancingData.NameId,
            BattleEndReason.WIN,
            new Dictionary<string, int>() { { m_blitzTicketsInInventory.Id, m_neededBlitzTickets } },
            3);
    }
}
