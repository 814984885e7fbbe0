/*
 * Runs the client side of expeditions. It loads expedition balancing data keyed by NameId at
 * construction and reads the current expedition from the character data held by the
 * CharacterController. It also calls the web client to start, refresh and claim expeditions.
 * Initialize must run before any member that reads CurrentExpedition or m_characterController,
 * because the constructor never sets that controller. FetchCurrentExpeditionFromServer is gated by
 * IsExpeditionUpdateAvailable, which compares the synchronized clock with the stored
 * ExpeditionUpdateTimestamp timer. ClaimExpedition compares the level before and after applying
 * the server response to decide whether to fire the level-up callback.
 */
using System;
using System.Collections.Generic;
using Chimera.Library.Components.Interfaces;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using SAC.Shared.Enums;
using SAC.Shared.DTO.Expedition;
using SAC.Shared.Models;
using SAC.Shared.Services;

public class HarvestController
{
    /// <summary>
    /// Keyed by each entry's NameId and filled once in the constructor; it stays empty if no
    /// balancing provider is found.
    /// </summary>
    private Dictionary<string, ExpeditionBalancingData> m_expeditionBalancingDatas;
    private CharacterController m_characterController;
    private TimeSynchronizationServiceImpl m_timingService;
    private ILogger m_logger;

    public HarvestController(TimeSynchronizationServiceImpl timingService, ILogger logger)
    {
        m_timingService = timingService;
        m_logger = logger;
        ReadExpeditionDatasFromBalancing();
    }

    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    public Dictionary<string, ExpeditionBalancingData> ExpeditionBalancingDatas
    {
        get
        {
            return m_expeditionBalancingDatas;
        }
    }

    public ExpeditionData CurrentExpedition
    {
        get
        {
            // Depends on Initialize having set m_characterController; before that, this
            // dereference throws.
            return m_characterController.GetFullCharacterData().CharacterStatsData.CurrentExpedition;
        }
    }

    public void Initialize(CharacterController characterController)
    {
        m_characterController = characterController;
    }

    public void StartExpedition(string expeditionNameId, Action<bool> startedCallback)
    {
        // A non-null response updates the local expedition even when its Result is not Success;
        // the callback gets true only for a non-null Success response.
        DIContainer.SACWebClient.ExpeditionStart(delegate (ExpeditionStartResponseDto response)
        {
            if (response != null)
            {
                m_characterController.UpdateExpedition(response.CurrentExpedition);
            }

            if (startedCallback != null)
            {
                startedCallback(response != null && response.Result == RESTResultEnum.Success);
            }
        }, m_root.Character.GetCharacterName(), expeditionNameId);
    }

    public bool IsExpeditionUpdateAvailable()
    {
        if (CurrentExpedition == null || string.IsNullOrEmpty(CurrentExpedition.NameId))
        {
            return false;
        }

        ExpeditionBalancingData expBalancingData;
        // An expedition whose NameId has no balancing entry is never reported as updatable.
        if (!m_expeditionBalancingDatas.TryGetValue(CurrentExpedition.NameId, out expBalancingData))
        {
            return false;
        }

        long updateTimestamp;
        // With no ExpeditionUpdateTimestamp timer in the character data, no update is offered.
        if (!m_characterController.GetFullCharacterData().Timers.TryGetValue(TimerType.ExpeditionUpdateTimestamp, out updateTimestamp))
        {
            return false;
        }

        //Check diffrence between actual synchonized time and server time
        long updateFrequency = expBalancingData.UpdateFrequency;
        long diff = m_timingService.GetCurrentTimestamp() - updateTimestamp;
        // Integer division counts the whole update periods that have elapsed. For example,
        // UpdateFrequency 60 and diff 150 give 2, so the method returns true; a diff of 59 gives
        // 0, and a negative diff also yields false.
        var updateUnits = diff / updateFrequency;

        return (int)updateUnits > 0;
    }

    /// <summary>
    /// Claimable once the synchronized time is strictly past StartTime + Duration and the status is
    /// not Completed. For example, StartTime 1000 and Duration 300 become claimable from 1301. This
    /// check reads DIContainer.TimingService rather than m_timingService.
    /// </summary>
    public bool IsExpeditionClaimable()
    {
        if (CurrentExpedition == null || string.IsNullOrEmpty(CurrentExpedition.NameId))
        {
            return false;
        }

        ExpeditionBalancingData expBalancingData;
        if (!m_expeditionBalancingDatas.TryGetValue(CurrentExpedition.NameId, out expBalancingData))
        {
            return false;
        }

        //Check diffrence between actual synchonized time and server time
        return DIContainer.TimingService.GetCurrentTimestamp() > CurrentExpedition.StartTime + expBalancingData.Duration && CurrentExpedition.Status != ExpeditionStatus.Completed;
    }

    public void FetchCurrentExpeditionFromServer(Action fetchCallback)
    {
        // When no update is due, the callback still runs synchronously, so callers always get
        // exactly one callback.
        if (!IsExpeditionUpdateAvailable())
        {
            if (fetchCallback != null)
            {
                fetchCallback();
            }
            return;
        }

        //Change local update timestamp to prevent further request calls (will be updated with response from the server)
        if (m_characterController.GetFullCharacterData().Timers.ContainsKey(TimerType.ExpeditionUpdateTimestamp))
        {
            // Stamps the timer with the current time before the request, so
            // IsExpeditionUpdateAvailable returns false until the server response refreshes the
            // timer. This only happens if the key already exists.
            m_characterController.GetFullCharacterData().Timers[TimerType.ExpeditionUpdateTimestamp] = DIContainer.TimingService.GetCurrentTimestamp();
        }

        DIContainer.SACWebClient.ExpeditionUpdate(delegate (ExpeditionUpdateResponseDto response)
        {
            if (response != null && response.CharacterData != null)
            {
                // Server character data replaces the Root character's data wholesale, which also
                // brings in the new expedition timer.
                m_root.Character.UpdateCharacterData(response.CharacterData, false);
            }

            if (fetchCallback != null)
            {
                fetchCallback();
            }
        }, m_root.Character.GetCharacterName());
    }

    public void ClaimExpedition(Action claimCallback, Action levelUpCallback)
    {
        // CurrentExpedition.NameId is evaluated when the request is built, so a current expedition
        // must exist before this call.
        DIContainer.SACWebClient.ClaimExpedition(delegate (ClaimExpeditionResponseDto response)
        {
            // The level is captured before the response is applied; at max level the champion
            // level is compared instead.
            var oldLevel = m_root.Character.IsMaxLevel() ? m_root.Character.GetCurrentChampionLevel() : m_root.Character.GetCurrentLevel();

            if (response != null && response.Character != null)
            {
                // The inventory is replaced only when the blob is present and non-empty; otherwise
                // the existing inventory is kept.
                if (response.InventoryBlob != null && response.InventoryBlob.Length > 0)
                {
                    var inventory = DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob);
                    m_root.Inventory.ReceiveInitialUpdate(inventory, false);
                }

                m_root.Character.UpdateCharacterData(response.Character, false);
                m_root.Registry.GetMonoBehaviour<ResourcesUIElement>().RefreshResourceBarByType(InventorySubType.Experience);
            }

            var newLevel = m_root.Character.IsMaxLevel() ? m_root.Character.GetCurrentChampionLevel() : m_root.Character.GetCurrentLevel();

            // The level-up callback fires before the claim callback, and only if the compared
            // level actually rose.
            if (oldLevel < newLevel && levelUpCallback != null) {
                levelUpCallback();
            }

            if (claimCallback != null)
            {
                claimCallback();
            }

        }, m_root.Character.GetCharacterName(), CurrentExpedition.NameId);
    }

    public void EndExpedition()
    {
        // Clears the expedition locally only; no server request is made.
        m_characterController.UpdateExpedition(null);
    }

    private void ReadExpeditionDatasFromBalancing()
    {
        m_expeditionBalancingDatas = new Dictionary<string, ExpeditionBalancingData>();

        IBalancingDataProvider<ExpeditionBalancingData> provider = DIContainer.BalancingProvider.GetBalancingDataProvider<ExpeditionBalancingData>();
        // Without a provider the dictionary stays empty, so every expedition check in this class
        // returns false.
        if (provider == null)
        {
            m_logger.Error(GetType(), "Couldn't find expedition balancing data provider!");
            return;
        }
        foreach (var expeditionData in provider.GetBalancingDataList())
        {
            if (expeditionData == null)
            {
                continue;
            }

            // When NameIds collide, the first entry wins; later ones are logged and skipped.
            if (m_expeditionBalancingDatas.ContainsKey(expeditionData.NameId))
            {
                m_logger.Error(GetType(), "Found duplicated nameId in expedition balancing data provider!");
                continue;
            }

            m_expeditionBalancingDatas.Add(expeditionData.NameId, expeditionData);
        }
    }
}
