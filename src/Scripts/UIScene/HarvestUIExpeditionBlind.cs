/*
 * Shows one expedition as an animated blind: its name, description, duration, reward previews and
 * its locked, blocked or started look. Initialize is called with the expedition's balancing data
 * and fills the static texts. Afterwards Update polls the harvest controller every frame and
 * derives this expedition's status from the controller's single current expedition. It reapplies
 * texts, button label and active objects only when that status differs from the last applied one.
 * It also fetches fresh server state while the expedition runs. OnStartExpedition starts or claims
 * the expedition, with spinner reasons and a local notification around the server calls.
 */
using SAC.Shared.Enums;
using SAC.Shared.Models;
using SAC.Shared.BalancingData;
using System.Collections.Generic;
using Chimera.UI;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HarvestUIExpeditionBlind : MonoBehaviour
{
    private const string ExpeditionImagePrefix = "Expedition_";
    [UnityEngine.SerializeField]
    private Animator m_blindAnimator;

    [UnityEngine.SerializeField]
    private TextMeshProUGUI m_txtHeader;

    [UnityEngine.SerializeField]
    private TextMeshProUGUI m_txtDescription;

    [UnityEngine.SerializeField]
    private TextMeshProUGUI m_txtDuration;

    [UnityEngine.SerializeField]
    private TextMeshProUGUI m_txtTimer;

    [UnityEngine.SerializeField]
    private TextMeshProUGUI m_txtLootChances;

    [UnityEngine.SerializeField]
    private TextMeshProUGUI m_txtStartButton;

    [UnityEngine.SerializeField]
    private TextMeshProUGUI m_txtUnlockRequirement;

    [UnityEngine.SerializeField]
    private Image m_imgExpeditionImage;

    [UnityEngine.SerializeField]
    private GameObject m_saleIndicator;

    [UnityEngine.SerializeField]
    private GameObject m_eventIndicator;

    [UnityEngine.SerializeField]
    private HarvestUIExpeditionProgressBar m_progressBar;

    [UnityEngine.SerializeField]
    private Transform m_rewardContainer;

    [UnityEngine.SerializeField]
    private List<RewardPreviewElement> m_rewardPreviewElements;

    [UnityEngine.SerializeField]
    private List<GameObject> m_deactivateOnStartEx;

    [UnityEngine.SerializeField]
    private List<GameObject> m_activateOnStartEx;

    private ExpeditionBalancingData m_expeditionBalancing;
    private SACAssetProvider m_assetProvider;
    private bool m_isInitialized;
    private bool m_isFetchingUpdate;
    private ExpeditionStatus m_appliedStatus;
    private bool m_isAnimationPlaying;
    private Action m_levelUpCallback;

    /// <summary>
    /// Scale per icon-name prefix (the text before the first underscore), applied to reward icons
    /// after SetNativeSize. Prefixes not listed use Vector3.one.
    /// </summary>
    private Dictionary<string, Vector3> m_iconScales = new Dictionary<string, Vector3>()
    {
        {"Crystal", new Vector3(0.75f, 0.75f, 0.75f)},
        {"Icon", new Vector3(1f, 1f, 1f)},
        {"Blueprint", new Vector3(0.55f, 0.55f, 0.55f)},
        {"Equipment", new Vector3(0.55f, 0.55f, 0.55f)}
    };

    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }
    private UIRoot m_uiRoot
    {
        get
        {
            return this.m_root != null ? this.m_root.Registry.GetMonoBehaviour<UIRoot>() : null;
        }
    }

    private HarvestController m_harvestController
    {
        get
        {
            return ControllerContainer.Harvest;
        }
    }

    /// <summary>
    /// Reduces the controller's single current expedition to this blind's view. If it is this
    /// expedition, its real status is returned. If a different expedition is Started or Finished,
    /// the result is Ignored. Otherwise it is Idle. For example, with expedition B started, blind A
    /// reports Ignored and blind B reports Started.
    /// </summary>
    private ExpeditionStatus CurrentStatus
    {
        get
        {
            if (m_harvestController.CurrentExpedition != null)
            {
                if (m_harvestController.CurrentExpedition.NameId == m_expeditionBalancing.NameId)
                {
                    return m_harvestController.CurrentExpedition.Status;
                }
                if (m_harvestController.CurrentExpedition.Status == ExpeditionStatus.Started ||
                    m_harvestController.CurrentExpedition.Status == ExpeditionStatus.Finished)
                {
                    return ExpeditionStatus.Ignored;
                }
            }
            return ExpeditionStatus.Idle;
        }
    }

    /// <summary>
    /// True while this expedition is running or waiting to be collected. It switches texts, timer
    /// and rewards from the preview to the live view.
    /// </summary>
    private bool IsCurrentExpedition
    {
        get
        {
            return this.CurrentStatus == ExpeditionStatus.Started ||
                   this.CurrentStatus == ExpeditionStatus.Finished;
        }
    }


    //---Unity---------------------------------------------------------------------
    void Update()
    {
        // Called every frame without force, so UI work only happens when the status changes or a
        // server update is due.
        this.UpdateBlindState(false);
    }


    void OnEnable()
    {
        // Forces a full refresh each time the blind becomes active, even when the status equals
        // the last applied one. Before Initialize the guard still returns early.
        this.UpdateBlindState(true);
    }


    //---public--------------------------------------------------------------------
    public void Initialize(ExpeditionBalancingData expeditionBalancingData, Action levelUpCallback)
    {
        // Only looked up when a Root exists; without it InitializeIcon returns without setting a
        // sprite.
        if (this.m_root != null)
        {
            this.m_assetProvider = this.m_root.Registry.GetMonoBehaviour<SACAssetProvider>();
        }

        if (this.m_saleIndicator != null)
        {
            this.m_saleIndicator.SetActive(false);
        }

        if (this.m_eventIndicator != null)
        {
            this.m_eventIndicator.SetActive(false);
        }

        // One-time setup: the balancing data, icon, texts, requirement label, progress bar and
        // localisation subscriptions are set on the first call only. Later calls only replace the
        // level-up callback and refresh rewards.
        if (this.m_expeditionBalancing == null)
        {
            this.m_expeditionBalancing = expeditionBalancingData;
            this.InitializeIcon();
            this.InitializeTexts();

            if (expeditionBalancingData.Requirement != null && expeditionBalancingData.Requirement.Count > 0 &&
                this.m_txtUnlockRequirement != null)
            {
                // Shows only the first requirement's value after the level abbreviation; a value
                // of 12 displays as the abbreviation followed by 12.
                this.m_txtUnlockRequirement.text = DIContainer.LocaService.Tr("txt_level_abbr_caps") +
                                                   expeditionBalancingData.Requirement[0].RequirementValue;
            }

            if (this.m_progressBar != null)
            {
                this.m_progressBar.Initialize(this.m_expeditionBalancing, m_harvestController);
            }
            // Texts and reward labels are re-translated whenever the language changes. OnDestroy
            // removes these handlers again.
            DIContainer.LocaService.LocaChangeFinished += this.InitializeTexts;
            DIContainer.LocaService.LocaChangeFinished += this.UpdateRewards;
        }
        this.m_levelUpCallback = levelUpCallback;
        this.UpdateRewards();
        // Set last because UpdateBlindState returns early until this flag is set, so it never runs
        // before the balancing data exists.
        this.m_isInitialized = true;
    }


    void OnDestroy()
    {
        DIContainer.LocaService.LocaChangeFinished -= this.InitializeTexts;
        DIContainer.LocaService.LocaChangeFinished -= this.UpdateRewards;
    }



    //---private-------------------------------------------------------------------
    private void InitializeIcon()
    {
        if (this.m_assetProvider == null || this.m_imgExpeditionImage == null)
        {
            return;
        }

        Sprite expeditionImage;
        // The sprite name is the prefix plus the expedition NameId. If no such sprite exists, the
        // Image keeps whatever sprite it already had.
        if (!this.m_assetProvider.TryGetInterfaceSprite(ExpeditionImagePrefix + m_expeditionBalancing.NameId, out expeditionImage))
        {
            return;
        }
        this.m_imgExpeditionImage.sprite = expeditionImage;
    }


    private void InitializeTexts()
    {
        if (this.m_txtHeader != null)
        {
            this.m_txtHeader.text = DIContainer.LocaService.Tr("txt_" + this.m_expeditionBalancing.NameId + "_name");
        }

        if (this.m_txtDescription != null)
        {
            this.m_txtDescription.text = DIContainer.LocaService.Tr("txt_" + this.m_expeditionBalancing.NameId + "_desc");
        }

        this.RefreshTimerDuration();
    }


    private void RefreshTimerDuration()
    {
        if (this.m_txtTimer != null)
        {
            // While the expedition is running, the timer text is left untouched. Otherwise it
            // shows the full duration in whole hours, truncated, so 5400 seconds shows 1.
            if (this.IsCurrentExpedition)
            {
                return;
            }
            int hours = (int) (this.m_expeditionBalancing.Duration / 3600);
            this.m_txtTimer.text = hours + DIContainer.LocaService.Tr("txt_abbr_hours");
        }
    }


    public void UpdateLockedState()
    {
        if (this.m_blindAnimator == null)
        {
            return;
        }

        // Coroutines can only be started on an active object, so the locked-state update is
        // deferred until this GameObject is enabled.
        this.m_root.WaitForGameObjectEnabled(this.gameObject, () => { StartCoroutine(this.SetLockedAfterInit()); });
    }


    private IEnumerator SetLockedAfterInit()
    {
        // Animator parameters are set only once the animator is initialised, so this waits one
        // frame at a time.
        while (!this.m_blindAnimator.isInitialized)
        {
            yield return null;
        }

        // An expedition with no requirement list counts as unlocked. The loop stops at the first
        // unfulfilled requirement, so a single failure locks the blind.
        bool areRequirementsFulfilled = true;

        if (this.m_expeditionBalancing.Requirement != null)
        {
            CharacterData characterData = m_root.Character.GetFullCharacterData();
            List<InventoryData> inventoryData = m_root.Inventory.GetAllDataUnsorted();

            foreach (Requirement requirement in this.m_expeditionBalancing.Requirement)
            {
                if (!DIContainer.RequirementService.IsRequirementFulfilled(requirement, characterData, inventoryData))
                {
                    areRequirementsFulfilled = false;
                    break;
                }
            }
        }

        m_blindAnimator.SetBool("Locked", !areRequirementsFulfilled);
    }


    private void UpdateBlindState(bool forceUpdate)
    {
        // Skips all work before Initialize, while a server fetch is pending, and while the claim
        // animation plays, so the status cannot flip the UI mid-animation.
        if (!this.m_isInitialized || this.m_isFetchingUpdate || this.m_isAnimationPlaying)
        {
            return;
        }
        // A running expedition with an update available triggers one server fetch.
        // m_isFetchingUpdate blocks further fetches and updates until OnUpdateFetched clears it.
        if (this.CurrentStatus == ExpeditionStatus.Started &&
            m_harvestController.IsExpeditionUpdateAvailable())
        {
            ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("FetchExpeditionUpdate");
            this.m_isFetchingUpdate = true;
            m_harvestController.FetchCurrentExpeditionFromServer(OnUpdateFetched);
        }

        // Only reacts to status changes, unless forced from OnEnable. m_appliedStatus, set at the
        // end, records what was last shown.
        if (this.CurrentStatus == this.m_appliedStatus && !forceUpdate)
        {
            return;
        }

        if (this.m_txtDuration != null)
        {
            string reference = this.IsCurrentExpedition ? "txt_harvest_expired_time" : "txt_harvest_duration_maximum";
            this.m_txtDuration.text = DIContainer.LocaService.Tr(reference);
        }
        if (this.m_txtLootChances != null)
        {
            string reference = this.IsCurrentExpedition ? "txt_harvest_already_looted" : "txt_harvest_loot_chances";
            this.m_txtLootChances.text = DIContainer.LocaService.Tr(reference);
        }

        this.RefreshTimerDuration();

        // Ignored blocks the blind while another expedition runs. Claimed resets this blind to
        // normal and ends the expedition on the controller. Started and Finished both show the
        // started objects and differ only in the button label.
        switch (this.CurrentStatus)
        {
            case ExpeditionStatus.Ignored:
            {
                this.SetBlocked(true);
                break;
            }
            case ExpeditionStatus.Claimed:
            {
                this.UpdateButtonText();
                this.SetToNormalState();
                m_harvestController.EndExpedition();
                break;
            }
            case ExpeditionStatus.Finished:
            {
                this.UpdateButtonText();
                this.SetStarted(true);
                break;
            }
            case ExpeditionStatus.Idle:
            {
                this.UpdateButtonText();
                this.SetToNormalState();
                break;
            }
            case ExpeditionStatus.Started:
            {
                this.UpdateButtonText();
                this.SetStarted(true);
                break;
            }
        }

        // The status is read again after the switch, so if EndExpedition changed it in the Claimed
        // branch, the new status is the one stored.
        this.m_appliedStatus = this.CurrentStatus;
    }


    private void OnUpdateFetched()
    {
        // Rewards are refreshed because the fetched expedition can carry new reward data. Clearing
        // the flag last reopens UpdateBlindState.
        UpdateRewards();
        ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("FetchExpeditionUpdate");
        this.m_isFetchingUpdate = false;
    }

    private void UpdateRewards()
    {
        if (this.m_rewardContainer == null)
        {
            return;
        }
        Dictionary<string, string> rewards = new Dictionary<string, string>();
        // A live expedition shows its actual rewards, keyed by icon name with the amount as text.
        // Otherwise the balancing preview map is used, whose values are localisation key suffixes.
        if (IsCurrentExpedition)
        {
            var rw = m_harvestController.CurrentExpedition.Rewards;
            if (rw != null)
            {
                foreach (var invData in rw)
                {
                    InventoryDataPackage invPackage = new InventoryDataPackage(invData);
                    // The icon key is the item balancing's icon name when the item has balancing
                    // data, otherwise icon_ plus the inventory name.
                    rewards.Add(invPackage.m_ItemBalancingData != null ? invPackage.m_ItemBalancingData.IconName : "icon_" + invPackage.m_InventoryName, invData.Value.ToString());
                }
            }
        }
        else
        {
            rewards = this.m_expeditionBalancing.RewardPreviews;
        }

        int index = 0;
        foreach (var kvp in rewards)
        {
            // Rewards beyond the number of preview elements are dropped.
            if (this.m_rewardPreviewElements.Count <= index)
            {
                break;
            }

            if (this.m_rewardPreviewElements[index].m_ImgIcon != null)
            {
                Sprite iconSprite;
                // Tries the sprite assignment first and falls back to the asset provider. If
                // neither has the sprite, the element keeps its previous icon, size and scale.
                if (m_root.SpriteAssignment.TryGetSprite(kvp.Key, out iconSprite, true) || m_assetProvider.TryGetInterfaceSprite(kvp.Key, out iconSprite))
                {
                    this.m_rewardPreviewElements[index].m_ImgIcon.sprite = iconSprite;
                    this.m_rewardPreviewElements[index].m_ImgIcon.SetNativeSize();
                    this.m_rewardPreviewElements[index].m_ImgIcon.transform.localScale = GetIconScale(kvp.Key);
                }
            }

            if (this.m_rewardPreviewElements[index].m_TxtAmount != null)
            {
                // Live rewards show the raw amount; preview values are lower-cased and looked up
                // as txt_ keys.
                this.m_rewardPreviewElements[index].m_TxtAmount.text = this.IsCurrentExpedition ? kvp.Value : DIContainer.LocaService.Tr("txt_" + kvp.Value.ToLower());
            }

            index++;
        }

        // Elements filled in this pass are shown and the rest hidden, so three rewards with five
        // elements leave the last two inactive.
        for (int i = 0; i < this.m_rewardPreviewElements.Count; i++)
        {
            this.m_rewardPreviewElements[i].m_PrefabRoot.SetActive(i < index);
        }
    }

    private Vector3 GetIconScale(string iconIdent)
    {
        // Only the text before the first underscore selects the scale: Crystal_small maps to 0.75
        // and Blueprint_x to 0.55. Lookup is case-sensitive, so icon_gold yields the default
        // Vector3.one.
        int separatorIndex = iconIdent.IndexOf("_");
        if (separatorIndex >= 0)
        {
            iconIdent = iconIdent.Substring(0, separatorIndex);
        }
        Vector3 scale = Vector3.one;
        if (!m_iconScales.TryGetValue(iconIdent, out scale))
        {
            scale = Vector3.one;
        }

        return scale;
    }


    private void UpdateButtonText()
    {
        if (this.m_txtStartButton != null)
        {
            // Finished offers collect, Started offers recall, and any other status offers start.
            string reference = IsCurrentExpedition ? (CurrentStatus == ExpeditionStatus.Finished ? "txt_expedition_collect" : "txt_expedition_recall") : "txt_expedition_start";
            this.m_txtStartButton.text = DIContainer.LocaService.Tr(reference);
        }
    }


    private void SetToNormalState()
    {
        this.SetBlocked(false);
        this.SetStarted(false);
        this.UpdateRewards();
    }


    private void SetBlocked(bool isBlocked)
    {
        if (this.m_blindAnimator == null)
        {
            return;
        }
        this.m_blindAnimator.SetBool("Blocked", isBlocked);
    }


    /// <summary>
    /// Objects in the two lists are toggled in opposite directions; null entries are skipped.
    /// </summary>
    private void SetStarted(bool isStarted)
    {
        foreach (GameObject go in this.m_activateOnStartEx)
        {
            if (go != null)
            {
                go.SetActive(isStarted);
            }
        }
        foreach (GameObject go in this.m_deactivateOnStartEx)
        {
            if (go != null)
            {
                go.SetActive(!isStarted);
            }
        }
    }

    public void OnStartExpedition()
    {
        // Does nothing while another expedition occupies the controller.
        if (this.CurrentStatus == ExpeditionStatus.Ignored)
        {
            return;
        }
        // Not running here means start. Running or finished means claim, which is gated on
        // inventory capacity for the counted rewards.
        if (!IsCurrentExpedition)
        {
            ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("StartExpedition");
            ControllerContainer.Harvest.StartExpedition(this.m_expeditionBalancing.NameId, (success) =>
            {
                if (!success)
                {
                    // The spinner reason is removed on both the failure and success paths, so a
                    // failed start does not leave the spinner up.
                    ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("StartExpedition");
                    return;
                }
                ControllerContainer.UpsightController.IncrementConditionalMilestoneValue(UpsightScope.player_expedition_less_than_two_times);

                UpdateRewards();
                ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("StartExpedition");
                DIContainer.GetLocalNotificationService().CancelAllNotificationsOfType(SacLocalNotificationType.Expedition);

                // Only fixedTime is used as the notification fire date: local time truncated to
                // whole seconds, plus the duration. The UTC and untruncated local times are only
                // logged alongside it.
                DateTime finishedTime = DateTime.UtcNow;
                finishedTime = finishedTime.AddSeconds(m_expeditionBalancing.Duration);

                DateTime finishedTimeLocal = DateTime.Now;
                finishedTimeLocal = finishedTimeLocal.AddSeconds(m_expeditionBalancing.Duration);

                DateTime newTime = DateTime.Now;
                newTime = new DateTime(newTime.Year, newTime.Month, newTime.Day, newTime.Hour, newTime.Minute, newTime.Second);
                DateTime fixedTime = newTime.AddSeconds(m_expeditionBalancing.Duration);
                DebugLog.Log(GetType(), string.Format("Scheduling expedition notification: utc: {0}, now: {1}, fixtry: {2}", finishedTime, finishedTimeLocal, fixedTime));

                var localNotificationService = DIContainer.GetLocalNotificationService();
                localNotificationService.ScheduleLocalNotification(new LocalExpeditionNotificationPlatformIndependent()
                {
                    AlertAction = DIContainer.LocaService.Tr("ui_menu_messages_sender_system"),
                    AlertSubheader = string.Format(DIContainer.LocaService.Tr("ui_local_notification_expedition_subheader"), DIContainer.LocaService.Tr("txt_" + m_expeditionBalancing.NameId + "_name")),
                    AlertBody = DIContainer.LocaService.Tr("ui_local_notification_expedition_body"),

                    FireDate = fixedTime
                });

                if (ControllerContainer.EventRegistry.OnExpeditionStarted != null)
                {
                    ControllerContainer.EventRegistry.OnExpeditionStarted.Invoke();
                }
            });
        }
        else
        {
            if (ControllerContainer.InventoryData.HasCharacterEnoughInventoryCapacity(GetRewardCount(), "Menu_Expedition", null))
            {
                ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("ClaimExpedition");
                // Blocks UpdateBlindState from the claim request until 1.5 seconds after the
                // Recall trigger. The status change from the claim is therefore applied only after
                // the animation has had that time.
                m_isAnimationPlaying = true;
                ControllerContainer.Harvest.ClaimExpedition(() =>
                {
                    ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("ClaimExpedition");
                    m_blindAnimator.SetTrigger("Recall");
                    m_root.CallDelayed(1.5f, () => { m_isAnimationPlaying = false; });
                    DIContainer.GetLocalNotificationService().CancelAllNotificationsOfType(SacLocalNotificationType.Expedition);
                }, this.m_levelUpCallback);
            }
        }
    }

    /// <summary>
    /// Counts the current expedition's rewards for the inventory capacity check, excluding entries
    /// whose Type is 7. The result is zero when there is no expedition or reward list.
    /// </summary>
    private int GetRewardCount()
    {
        int rewardCount = 0;
        if (m_harvestController.CurrentExpedition != null && m_harvestController.CurrentExpedition.Rewards != null)
        {
            foreach (var r in m_harvestController.CurrentExpedition.Rewards)
            {
                if (r.Type != 7)
                {
                    rewardCount++;
                }
            }
        }

        return rewardCount;
    }


    /// <summary>
    /// One preview slot as wired in the Inspector: the root toggled by UpdateRewards, the icon
    /// image and the amount text.
    /// </summary>
    [Serializable]
    private class RewardPreviewElement
    {
        public GameObject m_PrefabRoot;
        public Image m_ImgIcon;
        public TextMeshProUGUI m_TxtAmount;
    }
}
