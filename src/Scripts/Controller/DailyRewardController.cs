/*
 * Loads the daily login reward calendar from the web client, decides whether today's reward is
 * still claimable, shows the daily login popup and schedules a reminder notification.
 * LoadAndSaveDailyRewardData must finish before the other methods have data; until then they
 * return false or do nothing. The calendar maps the day keys "0" to "27" to claim times, and a
 * ClaimTime of zero marks an unclaimed day. SaveLocalDailyRewardClaim stamps the first such day in
 * the local copy only.
 */
using System;
using System.Collections;
using Chimera.UI;
using Newtonsoft.Json;
using SAC.Shared.DTO;
using SAC.Shared.Models;
using UnityEngine;

public class DailyRewardController
{
    private UIRoot m_uiRoot;
    private DailyLoginRewardData m_dailyLoginRewardData;
    /// <summary>
    /// Set by ShowRewardUi; when true the popup shows even if today's reward was already claimed.
    /// </summary>
    private bool m_always;

    private Root m_root
    {
        get { return Root.Instance; }
    }

    public bool ShowRewardUi(bool always)
    {
        m_always = always;
        return PrepareAndDisplayDailyLoginPopup(m_dailyLoginRewardData);
    }

    public bool IsDailyRewardClaimAvailable()
    {
        if(m_dailyLoginRewardData == null || m_dailyLoginRewardData.Days == null || m_dailyLoginRewardData.Days.Count == 0)
        {
            return false;
        }

        var dailyRewardDays = new System.Collections.Generic.List<DailyLoginRewardDayData>(m_dailyLoginRewardData.Days.Values);
        // Descending by ClaimTime puts the latest claim at index 0; if nothing is claimed, the
        // check sees timestamp 0 and reports a claim as available.
        dailyRewardDays.Sort((left, right) => right.ClaimTime.CompareTo(left.ClaimTime));

        return !IsRewardClaimedToday(dailyRewardDays[0]);
    }
    
    public IEnumerator LoadAndSaveDailyRewardData()
    {
        var finishedLoading = false;

        DIContainer.SACWebClient.GetDailyLoginRewards((response) =>
        {
            if (response != null && response.DailyLoginRewards != null)
            {
                m_dailyLoginRewardData = response.DailyLoginRewards;
            }
            finishedLoading = true;
        });

        // Polls once per frame until the callback runs; a null response keeps the earlier data.
        while (!finishedLoading)
            yield return null;
    }

    private bool PrepareAndDisplayDailyLoginPopup(DailyLoginRewardData dailyLoginRewardData)
    {
        if (dailyLoginRewardData == null)
        {
            return false;
        }

        var language = dailyLoginRewardData.NameId;

        var startDay = DIContainer.TimingService.GetDateTimeFromTimestamp(dailyLoginRewardData.StartDay);
        var elapsedTimeDuring28Days = DIContainer.TimingService.GetPresentTime() - startDay;
        // Days left in the 28-day period; for example, a start 10 whole days ago gives 18.
        var leftDays = 28 - elapsedTimeDuring28Days.Days;
        // Stays 1000 when no day from 0 to 27 is unclaimed.
        var currentDayNumber = 1000;
        var isCurrentRewardClaimed = false;

        for (int i = 0; i < 28; i++)
        {
            DailyLoginRewardDayData rewardDayData;

            if (dailyLoginRewardData.Days.TryGetValue(i.ToString(), out rewardDayData))
            {
                if (rewardDayData.ClaimTime == 0)
                {
                    currentDayNumber = i;
                    break;
                }
                else
                {
                    // Ends up reflecting the claimed day just before the first unclaimed one, so
                    // the flag tells whether the latest claim was made today.
                    isCurrentRewardClaimed = IsRewardClaimedToday(rewardDayData);
                }
            }
        }

        // An active tutorial blocks the popup even when m_always is set.
        var popupWillActivate = (m_always || !isCurrentRewardClaimed) && !m_root.Registry.GetMonoBehaviour<TutorialController>().IsTutorialActive;
        if (popupWillActivate)
        {
            DIContainer.PopupService.DisplayDailyLoginPopup(
                    language,
                    currentDayNumber,
                    leftDays,
                    isCurrentRewardClaimed);
        }

        return popupWillActivate;
    }

    private bool IsRewardClaimedToday(DailyLoginRewardDayData dailyLoginRewardDayData)
    {
        var lastClaimed = DIContainer.TimingService.GetDateTimeFromTimestamp(dailyLoginRewardDayData.ClaimTime);
        var date = DIContainer.TimingService.GetPresentTime();

        // Compares the calendar day and year of the claim with the present time, not a 24-hour
        // window.
        return lastClaimed.DayOfYear == date.DayOfYear && lastClaimed.Year == date.Year;
    }

    public void SaveLocalDailyRewardClaim()
    {
        if (m_dailyLoginRewardData == null)
        {
            return;
        }

        var currentDayNumber = 1000;

        for (int i = 0; i < 28; i++)
        {
            DailyLoginRewardDayData rewardDayData;

            if (m_dailyLoginRewardData.Days.TryGetValue(i.ToString(), out rewardDayData) && rewardDayData.ClaimTime == 0)
            {
                currentDayNumber = i;
                break;
            }
        }

        // When every day is claimed, the key "1000" is absent and nothing changes.
        if (m_dailyLoginRewardData.Days.ContainsKey(currentDayNumber.ToString()))
        {
            m_dailyLoginRewardData.Days[currentDayNumber.ToString()].ClaimTime = DIContainer.TimingService.GetCurrentTimestamp();
        }
    }

    public void ScheduleNextDailyRewardNotification() {
        DIContainer.GetLocalNotificationService().CancelAllNotificationsOfType(SacLocalNotificationType.DailyReward);
        // Cancelling first leaves at most one pending reminder of this type; the new one fires at
        // 09:00 local time on the next calendar day.
        DIContainer.GetLocalNotificationService().ScheduleLocalNotification(
            new LocalDailyRewardNotificationPlatformIndependent {
                AlertAction = DIContainer.LocaService.Tr("ui_menu_messages_sender_system"),
                AlertSubheader = DIContainer.LocaService.Tr("ui_local_notification_dailyReward_subheader"),
                AlertBody = DIContainer.LocaService.Tr("ui_local_notification_dailyReward_body"),
                FireDate = DateTime.Now.Date.AddDays(1).AddHours(9)
            });
    }
}
