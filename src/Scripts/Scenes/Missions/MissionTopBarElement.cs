/*
 * Renders the summary bar above a mission list: one mission's progress text and fill, its reward
 * amount and currency icon, and either a quest bonus label or a live countdown to the next daily
 * reset. Initialize can be called repeatedly; each call stops the running countdown, recomputes
 * every value and defers animator and coroutine work until the object is enabled. When the
 * countdown reaches zero, RefreshCategory sends local mission changes, refetches mission data and
 * re-initializes both the owning category and this bar.
 */
using Chimera.Library.Components.DotNet;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MissionTopBarElement : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI m_remainingTimeText;
    [SerializeField]
    private Image m_progressBar;
    [SerializeField]
    private TextMeshProUGUI m_progressBarForegroundText;
    [SerializeField]
    private TextMeshProUGUI m_progressBarBackgroundText;
    [SerializeField]
    private TextMeshProUGUI m_rewardValueText;
    [SerializeField]
    private Image m_rewardImage;
    [SerializeField]
    private AnimatedButton m_claimButton;
    [SerializeField]
    private Animator m_animator;

    private Coroutine m_timerCountdownCoroutine;

    private MissionBundleData m_missionBundleData;
    private MissionUICategory m_missionUiCategory;

    private LootBalancingData m_missionRewardLootBalancingData;

    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    private ResourcesUIElement m_resourcesUiElement
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<ResourcesUIElement>();
        }
    }

    private MissionUIScene m_missionUiScene
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<MissionUIScene>();
        }
    }

    public void Initialize(MissionBundleData missionBundleData, MissionUICategory missionUiCategory = null)
    {
        if (missionBundleData == null)
        {
            return;
        }

        // Reference comparison: only a different bundle resets the Claimed flag and re-enables the
        // claim button below, so refreshing the same bundle keeps an ongoing claim intact.
        bool isNewMission = m_missionBundleData != missionBundleData;
        m_missionBundleData = missionBundleData;
        // A null category keeps the one from an earlier call, which is how RefreshCategory can
        // call Initialize without passing it.
        if (missionUiCategory != null)
        {
            m_missionUiCategory = missionUiCategory;
        }

        // Stopping the previous countdown keeps repeated calls from leaving two coroutines writing
        // the timer text.
        if (m_timerCountdownCoroutine != null)
        {
            StopCoroutine(m_timerCountdownCoroutine);
        }

        int currentMissionProgress = ControllerContainer.MissionDataController.GetProgressAmount(m_missionBundleData);
        // Displayed progress is capped at the objective: progress 7 with objective 5 shows 5 and
        // 5, while the fill ratio below uses the uncapped 7.
        var progressText = string.Format(DIContainer.LocaService.Tr("ui_menu_missions_progress_bar_text"), Math.Min(currentMissionProgress, m_missionBundleData.m_MissionBalancingData.ObjectiveAmount), m_missionBundleData.m_MissionBalancingData.ObjectiveAmount);
        m_progressBarForegroundText.text = progressText;
        m_progressBarBackgroundText.text = progressText;

        m_progressBar.fillAmount = (float)currentMissionProgress / m_missionBundleData.m_MissionBalancingData.ObjectiveAmount;

        // Resolves the reward chest against the character and inventory to get concrete loot; when
        // none comes back, the reward text and icon keep their earlier values.
        m_missionRewardLootBalancingData = DIContainer.LootService.GetLootFromChest(
            m_missionBundleData.m_MissionBalancingData.RewardChestId,
            m_root.Character.GetFullCharacterData(),
            m_root.Inventory.GetAllDataUnsorted(),
            -1,
            -1,
            null);

        if (m_missionRewardLootBalancingData != null)
        {
            m_rewardValueText.text = m_missionRewardLootBalancingData.Value.ToString();
            ControllerContainer.ShopData.SetCurrencySprite(m_rewardImage, m_missionRewardLootBalancingData.InventorySubType);
        }

        if (m_missionBundleData.m_MissionUiType == MissionUiType.Quest)
        {
            m_remainingTimeText.text = DIContainer.LocaService.Tr("ui_menu_missions_txt_questingbonus");
        }
        else if (m_missionBundleData.m_MissionUiType == MissionUiType.Daily)
        {
            // Adding one day and then dropping the time of day gives midnight at the start of
            // tomorrow: 15:30 on one day becomes 00:00 on the next.
            var midnightTonight = DIContainer.TimingService.GetPresentTime();
            midnightTonight = midnightTonight.AddDays(1);
            var midghtnightToday = new DateTime(midnightTonight.Year, midnightTonight.Month, midnightTonight.Day);

            // StartCoroutine cannot run on an inactive GameObject, so starting the countdown is
            // passed to m_root.WaitForGameObjectEnabled as a callback.
            m_root.WaitForGameObjectEnabled(gameObject, () => 
                {
                    m_timerCountdownCoroutine = StartCoroutine(CountdownRemainingTime(DIContainer.TimingService.GetTimestamp(midghtnightToday)));
                });
        }

        m_root.WaitForGameObjectEnabled(gameObject, () =>
            {
                if (m_missionBundleData.IsClaimed)
                {
                    m_animator.SetBool("Claimed", true);
                }
                else
                {
                    if (isNewMission)
                    {
                        m_animator.SetBool("Claimed", false);
                        m_claimButton.interactable = true;
                    }
                    m_animator.SetBool("Complete", m_missionBundleData.IsFulfilled);
                }
            });
    }

    private IEnumerator CountdownRemainingTime(long midnightTimestamp)
    {
        while (true)
        {
            // The difference is used as seconds in the TimeSpan below, and the text is rewritten
            // every frame because the loop yields null.
            var timeUntilMidnight = midnightTimestamp - DIContainer.TimingService.GetCurrentTimestamp();
            m_remainingTimeText.text = string.Format(DIContainer.LocaService.Tr("menu_missions_txt_remainingtime"), DIContainer.FormattingHelper.FormatTimeSpanToString(new TimeSpan(0, 0, 0, (int)timeUntilMidnight)));
            
            // Refresh slots if there are no seconds left
            if (timeUntilMidnight <= 0)
            {
                RefreshCategory();
                yield break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Nothing happens without a category. Otherwise the list is rebuilt from daily-valid missions
    /// only, and this bar is re-initialized with the progress mission for its own UI type.
    /// </summary>
    private void RefreshCategory()
    {
        if (m_missionUiCategory != null)
        {
            ControllerContainer.MissionDataController.MissionDataCache.SendLocalChangesToServer(() =>
            {
                ControllerContainer.MissionDataController.GetCurrentMissionData((currentMissionDataList) =>
                    {
                        m_missionUiCategory.InitializeMissionListElements(
                            currentMissionDataList.FindAll(ControllerContainer.MissionDataController.IsMissionValidDailyToDisplay));

                        Initialize(ControllerContainer.MissionDataController.GetProgressMission(m_missionBundleData.m_MissionUiType, currentMissionDataList));
                    });
            });
        }
    }

    public void OnClaimButtonPressed()
    {
        // Disabled first so a second press cannot record the claim twice.
        m_claimButton.interactable = false;

        m_animator.SetTrigger("Claim");
        m_animator.SetBool("Complete", false);
        m_animator.SetBool("Claimed", true);

        // The claim is only queued in the local mission cache until SendLocalChangesToServer runs,
        // as in RefreshCategory.
        ControllerContainer.MissionDataController.MissionDataCache.AddMissionChange(m_missionBundleData.m_MissionBalancingData, MissionResult.Claimed);

        m_missionUiScene.UpdateAttentionMarker(m_missionBundleData.m_MissionUiType);
    }

    public void OnClaimAnimationFinished()
    {
        if (m_missionRewardLootBalancingData != null)
        {
            m_resourcesUiElement.DisplayLocalInventoryChange(m_missionRewardLootBalancingData.InventorySubType, m_missionRewardLootBalancingData.Value);
        }
    }
}
