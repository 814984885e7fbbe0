/*
 * Fills a progress bar and its texts for the controller's current expedition. Initialize stores
 * the balancing data and controller and writes the duration once. From then on, Update recomputes
 * progress each frame from the expedition's start timestamp and the timing service's current time.
 * It does nothing while there is no current expedition.
 */
using System;
using Chimera.UI;
using SAC.Shared.BalancingData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HarvestUIExpeditionProgressBar : MonoBehaviour
{
    [UnityEngine.SerializeField]
    private TextMeshProUGUI m_txtDuration;

    [UnityEngine.SerializeField]
    private TextMeshProUGUI m_txtProgress;

    [UnityEngine.SerializeField]
    private TextMeshProUGUI m_txtExpiredTime;

    [UnityEngine.SerializeField]
    private Image m_imgProgress;

    private bool m_isInitialized;
    private ExpeditionBalancingData m_expeditionBalancing;
    private HarvestController m_harvestController;


    //---Unity---------------------------------------------------------------------
    void Update()
    {
        if (this.m_isInitialized)
        {
            this.UpdateState();
        }
    }


    //---public--------------------------------------------------------------------
    public void Initialize(ExpeditionBalancingData expeditionBalancing, HarvestController harvestController)
    {
        this.m_harvestController = harvestController;
        this.m_expeditionBalancing = expeditionBalancing;
        if (this.m_txtDuration != null)
        {
            // Whole hours, truncated: a duration of 5400 seconds displays as 1 followed by the
            // hours abbreviation.
            int hours = (int) (expeditionBalancing.Duration / 3600);
            this.m_txtDuration.text = hours + DIContainer.LocaService.Tr("txt_abbr_hours");
        }
        this.m_isInitialized = true;
    }


    //---private-------------------------------------------------------------------
    private void UpdateState()
    {
        if (this.m_harvestController.CurrentExpedition == null)
        {
            return;
        }

        DateTime startTime = DIContainer.TimingService.GetDateTimeFromTimestamp(this.m_harvestController.CurrentExpedition.StartTime);
        DateTime currentTime = DIContainer.TimingService.GetDateTimeFromTimestamp(DIContainer.TimingService.GetCurrentTimestamp());

        TimeSpan timespan = currentTime - startTime;
        // Elapsed seconds are truncated to whole seconds and clamped to 0..Duration, so a future
        // start time gives 0 and an overrun gives 1. Example: Duration 7200 with 1800 seconds
        // elapsed gives 0.25, a quarter-filled bar and 25%.
        float secondsDuration = (int) timespan.TotalSeconds;
        float cappedSecondsDuration = Mathf.Clamp(secondsDuration, 0, this.m_expeditionBalancing.Duration);
        float progress = cappedSecondsDuration / this.m_expeditionBalancing.Duration;

        if (this.m_imgProgress != null)
        {
            this.m_imgProgress.fillAmount = progress;
        }

        string txtProgress = DIContainer.LocaService.Tr("expedition_progress_info");
        string txtCompleted = DIContainer.LocaService.Tr("expedition_completed_info");

        if (this.m_txtProgress != null)
        {
            // The percentage is truncated, so 0.999 shows 99% and the completed text appears only
            // at exactly 1.
            if (progress < 1)
            {
                this.m_txtProgress.text = txtProgress + (int) (progress * 100) + "%";
            }
            else
            {
                this.m_txtProgress.text = txtCompleted;
            }
        }

        if (this.m_txtExpiredTime != null)
        {
            if (progress >= 1)
            {
                this.m_txtExpiredTime.text = DIContainer.LocaService.Tr("txt_harvest_finished");
            }
            else
            {
                // Shows elapsed time, not remaining time, from the unclamped timespan. Hours is
                // only the hours component, so whole days are not included.
                this.m_txtExpiredTime.text = String.Format("{0:D}:{1:D2}:{2:D2}", timespan.Hours, timespan.Minutes, timespan.Seconds);
            }
        }
    }

}
