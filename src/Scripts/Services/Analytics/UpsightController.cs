/*
 * Records milestone events with Upsight, remembers them per character, and feeds them one at a
 * time into billboards. Two string lists are kept: open, for recorded milestones not yet shown,
 * and displayed, for those prepared or given up. Both are persisted as JSON under the character
 * name plus a fixed key. Initialize loads them and must run before the other public methods,
 * because the lists are null until then. SetMilestone and the check methods funnel into
 * SendMilestone, while IsNextBillboardContentPrepared and PrepareNextBillboard move the head of
 * the open list to displayed.
 */
using System.Collections.Generic;
using System.Linq;
using Chimera.Library.Components.Interfaces;
using Newtonsoft.Json;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO.Character;
using SAC.Shared.Models;

public class UpsightController
{
    private const string OpenMilestonesID = "upsight_open_milstones";
    private const string DisplayedMilestonesID = "upsight_displayed_milstones";
    private const string CompensationMilestonePrefix = "compensation_";

    private readonly ILogger m_logger;

    /// <summary>
    /// Only these character levels produce a level milestone.
    /// </summary>
    private readonly HashSet<int> m_levelUpMilestones = new HashSet<int>
    {
        5, 7, 10, 14, 15, 20, 25, 30
    };

    /// <summary>
    /// Maps each scope to the minimum character level at which it can fire.
    /// </summary>
    private readonly Dictionary<UpsightScope, int> m_conditionalMilestones = new Dictionary<UpsightScope, int>()
    {
        { UpsightScope.player_expedition_less_than_two_times, 10 },
        { UpsightScope.player_pvp_less_than_two_times, 15 },
        { UpsightScope.player_dungeon_less_than_two_times, 20 }
    };

    private List<string> m_openScopeList;
    private List<string> m_displayedScopeList;

    private string m_currentCharacter;

    /// <summary>
    /// Counts failed readiness checks for the head of the open list and is reset when that scope
    /// leaves it.
    /// </summary>
    private int m_currentBillboardTryAmount;

    /// <summary>
    /// Stage of the previous loss, used to detect two losses in a row on one stage.
    /// </summary>
    private string m_lastLostStageId;

    public UpsightController(ILogger logger)
    {
        m_logger = logger;

        // The handlers are attached per instance here rather than in Initialize, so
        // re-initializing for another character does not attach them again.
        UpsightManager.billboardDidReceiveRewardEvent += OnRewardReceived;
        UpsightManager.billboardDidReceivePurchaseEvent += OnPurchaseReceived;
    }

    private Root m_root { get { return Root.Instance; } }

    #region Init

    public void Initialize(string character)
    {
        m_currentCharacter = character;
        m_currentBillboardTryAmount = 0;
        // Clearing both lists makes UpdateScopeList reload them under the new character's storage
        // keys.
        m_displayedScopeList = null;
        m_openScopeList = null;

        UpdateScopeList();
        // Re-records open milestones left from an earlier session so Upsight can again prepare
        // billboards for them.
        RetriggerMilestones();
    }

    private void UpdateScopeList()
    {
        if (m_displayedScopeList == null)
        {
            m_displayedScopeList = LoadList(DisplayedMilestonesID);
        }

        if (m_openScopeList == null)
        {
            m_openScopeList = LoadList(OpenMilestonesID);
        }
    }

    private List<string> LoadList(string storageId)
    {
        // The key is prefixed with the character name, which gives each character its own lists.
        var str = DIContainer.StorageService.GetString(m_currentCharacter + storageId);
        if (string.IsNullOrEmpty(str))
        {
            return new List<string>();
        }
        var arr = JsonConvert.DeserializeObject<List<string>>(str);
        if (arr == null)
        {
            return new List<string>();
        }

        return arr;
    }

    private void SaveList(List<string> scopeList, string storageId)
    {
        // An empty list deletes the key, which LoadList later reads back as a new empty list.
        if (scopeList.Count == 0)
        {
            DIContainer.StorageService.DeleteKey(m_currentCharacter + storageId);
            return;
        }

        var value = JsonConvert.SerializeObject(scopeList);
        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        DIContainer.StorageService.SetString(m_currentCharacter + storageId, value);
    }

    private void RetriggerMilestones()
    {
        m_logger.Log(GetType(), ">>> Retriggering upsight milestones for character: " + m_currentCharacter + " >> Number of milestones: " + m_openScopeList.Count);

        foreach (var scopeName in m_openScopeList)
        {
            if (!m_displayedScopeList.Contains(scopeName))
            {
                m_logger.Log(GetType(), ">> Try resending milestone: " + scopeName);
                // The scope is already open, so SendMilestone records the event again without
                // adding a duplicate entry.
                SendMilestone(scopeName);
            }
        }
    }

    #endregion

    #region Sending

    public void SetMilestone(UpsightScope scope, int value = 0)
    {
        // E.g. character_level with value 10 becomes character_level_10; a value of 0 leaves the
        // bare scope name.
        var scopeName = GetScopeName(scope, value);
        // Already-open scopes stop here, so a milestone is recorded once until it leaves the open
        // list. SendMilestone does not make this check itself, which lets RetriggerMilestones
        // resend.
        if (m_openScopeList.Contains(scopeName))
        {
            return;
        }

        SendMilestone(scopeName);
    }

    private void SendMilestone(string milestone)
    {
        if (string.IsNullOrEmpty(milestone))
        {
            return;
        }

        var milestonesFromCharacter = m_root.Character.GetFullCharacterData().CharacterStatsData.UpsightMilestones;
        // Milestones listed in the character's server-side stats data are not recorded again.
        if (milestonesFromCharacter != null && milestonesFromCharacter.Count > 0 && milestonesFromCharacter.Contains(milestone))
        {
            return;
        }

        if (m_displayedScopeList.Contains(milestone))
        {
            return;
        }

        m_logger.Log(GetType(), ">> Recording upsight milestone with scopename: " + milestone);

        // This guard matters because RetriggerMilestones calls this method for scopes that are
        // already open.
        if (!m_openScopeList.Contains(milestone))
        {
            m_openScopeList.Add(milestone);
        }

        Upsight.recordMilestoneEvent(milestone);

        // Saved after each recording so open milestones survive a restart and are retriggered by
        // Initialize.
        SaveList(m_openScopeList, OpenMilestonesID);
    }

    /// <summary>
    /// Indicates that the hero gains a new level.
    /// </summary>
    public void ProcessLevelUp(int currentLevel)
    {
        // E.g. level 7 sends character_level_7, while level 8 sends nothing.
        if (m_levelUpMilestones.Contains(currentLevel) == false)
            return;

        SetMilestone(UpsightScope.character_level, currentLevel);
    }

    /// <summary>
    /// Iterations through the conditional milestones to check if a new milestone is achieved.
    /// </summary>
    public void CheckForConditionalMilestones()
    {
        CheckCompensationMilestone();
        CheckLevelDependendMilestones();
    }

    private void CheckCompensationMilestone()
    {
        GlobalBalancingData data;
        if (DIContainer.BalancingProvider.TryGetBalancingData("UpsightCompensationIndex", out data) == false)
        {
            m_logger.Error(GetType(), "Couldn't find GlobalBalancingData for: UpsightCompensationIndex");
            return;
        }

        // A value of 0 or less means no compensation milestone; e.g. 3 sends compensation_3.
        if (data.NumberValue <= 0)
            return;

        var currentMilestone = CompensationMilestonePrefix + data.NumberValue;
        if (m_openScopeList.Contains(currentMilestone) == false)
        {
            SendMilestone(currentMilestone);
        }
    }

    private void CheckLevelDependendMilestones()
    {
        var currentLevel = m_root.Character.GetCurrentLevel();

        foreach (var conditionalMilestone in m_conditionalMilestones)
        {
            // These counters are stored under the bare scope name, without the character prefix
            // the lists use, and are raised by IncrementConditionalMilestoneValue.
            int amount = DIContainer.StorageService.GetInt(GetScopeName(conditionalMilestone.Key));

            // Only players with fewer than two recorded runs qualify, e.g. a pvp count of 1 at
            // level 15 fires player_pvp_less_than_two_times.
            if (amount > 1)
                continue;

            if (currentLevel < conditionalMilestone.Value)
                continue;

            var currentMilestone = conditionalMilestone.Key.ToString();
            if (m_openScopeList.Contains(currentMilestone) == false && m_displayedScopeList.Contains(currentMilestone) == false)
            {
                SetMilestone(conditionalMilestone.Key);
            }
        }
    }

    /// <summary>
    /// Increases the pvp counter and checks wether it's the first or tenth loss.
    /// </summary>
    public void IncrementPvpLossCounter()
    {
        // Every pvp loss counts under the tenth-loss key.
        var milestone = UpsightScope.player_pvp_tenth_loss;
        IncrementConditionalMilestoneValue(milestone);

        int amount = DIContainer.StorageService.GetInt(GetScopeName(milestone));

        // Below 10 losses this requests the first-loss milestone, which SetMilestone and
        // SendMilestone filter out after its first recording. From 10 losses on it requests the
        // tenth-loss milestone.
        SetMilestone(amount >= 10 ? milestone : UpsightScope.player_pvp_first_loss);
    }

    /// <summary>
    /// Increases the counter by 1 for the given milestone. This counter is for specific cases.
    /// </summary>
    public void IncrementConditionalMilestoneValue(UpsightScope milestone)
    {
        int amount = DIContainer.StorageService.GetInt(GetScopeName(milestone));
        amount++;

        DIContainer.StorageService.SetInt(GetScopeName(milestone), amount);
    }

    /// <summary>
    /// Checks if actual lose and lose in a row apply.
    /// The real lose in a row doesn't care about different stages, this is for the milestone trigger special case.
    /// </summary>
    /// <param name="stageId">Stage identifier.</param>
    public void RegisterStageLoss(string stageId)
    {
        // E.g. losses on A, A fire the milestone. With A, A, A it fires once, because the reset
        // makes the third loss start a new streak. With A, B, B it fires on the second B.
        if (string.IsNullOrEmpty(stageId) == false && stageId == m_lastLostStageId)
        {
            // INFO: This is avoiding the counting of a lost-streak on the same stage several times.
            SetMilestone(UpsightScope.player_pve_loss_in_a_row);
            m_lastLostStageId = string.Empty;
        }
        else
        {
            m_lastLostStageId = stageId;
        }
    }

    /// <summary>
    /// If the given amount is reached (10), it sends the milestone.
    /// </summary>
    /// <param name="amountBefore">Amount before</param>
    /// <param name="currentAmount">Amount after</param>
    public void CheckGachaAmount(UpsightScope milestone, int amountBefore, int currentAmount)
    {
        // Fires only on the crossing to 10, e.g. 8 to 12 but not 10 to 11.
        if (amountBefore < 10 && currentAmount >= 10)
        {
            SetMilestone(milestone);
        }
    }

    #endregion

    public bool IsNextBillboardContentPrepared()
    {
        if (m_openScopeList.Count == 0)
        {
            return false;
        }

        m_logger.Log(GetType(), ">>> Checking whether next billboard content is prepared.");

        m_currentBillboardTryAmount++;
        // Billboards are served in recording order, from the head of the open list.
        var scope = m_openScopeList[0];
        var isReady = Upsight.isContentReadyForBillboardWithScope(scope);

        m_logger.Log(GetType(), ">> Is content ready for scope: "  + scope + " -> " + isReady);

        // Move the milestone to the displayed ones when the max tries are reached.
        if (isReady == false && m_currentBillboardTryAmount >= 2)
        {
            m_logger.Log(GetType(), "> Maximum check amount reached for scope: " + scope);

            // Move failed to displayed and save open
            m_openScopeList.Remove(scope);
            SaveList(m_openScopeList, OpenMilestonesID);

            if (m_displayedScopeList.Contains(scope) == false)
            {
                m_displayedScopeList.Add(scope);
                SaveList(m_displayedScopeList, DisplayedMilestonesID);
            }

            m_currentBillboardTryAmount = 0;
        }

        return isReady;
    }

    public void PrepareNextBillboard()
    {
        m_logger.Log(GetType(), ">>> Try to prepare next billboard.");

        if (m_openScopeList.Count == 0)
        {
            return;
        }

        var scope = m_openScopeList[0];

        m_logger.Log(GetType(), "Preparing billboard for scope: " + scope);

        // The scope moves to displayed right after this call, whether or not the billboard is
        // later shown.
        Upsight.prepareBillboard(scope);

        if (m_openScopeList.Remove(scope))
        {
            SaveList(m_openScopeList, OpenMilestonesID);
        }

        if (m_displayedScopeList.Contains(scope) == false)
        {
            m_displayedScopeList.Add(scope);
            SaveList(m_displayedScopeList, DisplayedMilestonesID);
        }

        m_currentBillboardTryAmount = 0;
    }

    #region Reward and IAP

    private void OnRewardReceived(UpsightReward reward)
    {
        if (reward == null)
        {
            return;
        }

        m_logger.Log(GetType(), reward.ToString());
        // Forwards the reward details, including the signature data, to the server for the current
        // character.
        SendRewardDataToServer(reward.billboardScope, reward.productIdentifier, reward.quantity, reward.signatureData);
    }

    private void OnPurchaseReceived(UpsightPurchase purchaseData)
    {
        if (purchaseData == null)
        {
            return;
        }

        m_logger.Log(GetType(), purchaseData.ToString());

        var unit = ControllerContainer.InAppPurchaseController.GetPurchasableUnit(purchaseData.productIdentifier);
        if (unit == null)
        {
            m_logger.Warn(GetType(), "Product info has not been loaded yet for product id: " + purchaseData.productIdentifier);

            // The popup's confirm action waits for the UI root transition to finish and then
            // retries this handler, so the prompt repeats until product info has loaded.
            DIContainer.PopupService.DisplayConfirmationPopup("popup_confirmation_header_productinfo_loading", "popup_confirmation_dsc_productinfo_loading", () => {
                // Wait for the window to close and try again to call this function OnPurchaseReceived
                m_root.WaitForUiRootTransition(() => OnPurchaseReceived(purchaseData));
            });
        }
        else
        {
            ControllerContainer.InAppPurchaseController.HandleInAppPurchase(unit, transactionData => SendIapInfoToUpsight(purchaseData, unit, transactionData));
        }
    }

    private void SendIapInfoToUpsight(UpsightPurchase purchaseData, PurchasableUnit purchasableUnit, PurchaseAnalyticsData transactionData)
    {
    }

    private void SendRewardDataToServer(string billboardScope, string productId, int quantity, string signatureData)
    {
        // The spinner reason is removed in the response callback whatever the result.
        ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("upsight_reward");

        DIContainer.SACWebClient.UpsightMilestone(
            response =>
            {
                if (response != null && response.Result == SAC.Shared.Enums.RESTResultEnum.ACTION_MAY_NOT_BE_PERFORMED)
                {
                    // This result code only sets the ForceUpdate flag on MessageData.
                    ControllerContainer.MessageData.ForceUpdate = true;
                }

                ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("upsight_reward");
            },
            m_root.Character.GetCharacterName(),
            billboardScope,
            productId,
            quantity,
            signatureData);
    }

    #endregion

    #region Util

    private string GetScopeName(UpsightScope scope, int value = 0)
    {
        var scopeName = scope.ToString();

        if (value != 0)
        {
            scopeName += "_" + value;
        }

        return scopeName;
    }

    #endregion
}
