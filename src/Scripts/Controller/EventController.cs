/*
 * Picks which user-defined events to show or announce within a configured number of forecast days,
 * gives each one a status, and opens the event popup. Event balancing entries from the event
 * helper are paired with a status worked out from the account's purchase event data. They are then
 * turned into event data that carries their next start timestamp. The popup, the notification
 * scheduler and the new-event check all reuse this same two-step pipeline. A timestamp stored
 * under one storage key records when the popup was last opened, and the daily-shown check compares
 * it with today.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using UnityEngine;

public class EventController
{
    /// <summary>
    /// Resolves the singleton on every access instead of holding a reference, so the controller
    /// always reads the current Root instance.
    /// </summary>
    private Root m_root { get { return Root.Instance; } }

    public void ShowEventUI()
    {
        // The shown-today timestamp is written before the list is built, so it is recorded even if
        // building or showing the popup fails afterwards.
        SetDailyEventsShown();
        var eventBalancingToDisplay = GetEventBalancingDataToDisplay(ControllerContainer.Account.m_PurchaseEventData, GetEventForecastDays());
        var fullEventsToDisplay = GetEventDataToDisplay(eventBalancingToDisplay);
        DisplayEventPopup(fullEventsToDisplay);
    }

    public int GetEventForecastDays(bool getForecastForNotitications = false)
    {
        // Falls back to one day when the balancing entry is missing. The value is floored, so 2.9
        // gives 2, and anything above 6, such as 8, is logged and clamped to 6; values below 1 are
        // not clamped.
        var days = 1; //default value

        // The flag only selects which global balancing ident is read, so the notification forecast
        // and the popup forecast can differ.
        var balancingData = DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>(getForecastForNotitications ? "EventNotificationForecastDays" : "EventForecastDays");
        if(balancingData != null)
            days = Mathf.FloorToInt(balancingData.NumberValue);

        if(days > 6)
        {
            DebugLog.Error(GetType(), "Max Forcast Days in GlobalBalancingData is 6");
            days = 6;
        }
        return days;
    }

    private int GetEventNotificationForecastDays()
    {
        return GetEventForecastDays(true);
    }
    
    public List<KeyValuePair<EventBalancingData, EventStatusType>> GetEventBalancingDataToDisplay(Dictionary<string, SAC.Shared.Models.PurchaseEventData> currentPurchaseEventDataList, int daysToForecast)
    {
        // Only user-defined events are requested, filtered by the helper against the full
        // character data and the unsorted inventory; the result keeps the helper's order, one pair
        // per event.
        var eventBalancingList = DIContainer.EventHelper.GetAllActiveEventBalancingDataForTheNextDays(EventType.UserDefined, daysToForecast, m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted());
        
        var statedEventBalancingList = new List<KeyValuePair<EventBalancingData, EventStatusType>>();
        
        for (int i = 0; i < eventBalancingList.Count; i++)
        {
            var eventStatus = GetEventStatusTypeForEvent(eventBalancingList[i], currentPurchaseEventDataList);

            statedEventBalancingList.Add(new KeyValuePair<EventBalancingData, EventStatusType>(eventBalancingList[i], eventStatus));
        }

        return statedEventBalancingList;
    }

    private EventStatusType GetEventStatusTypeForEvent(EventBalancingData eventBalancingData, Dictionary<string, SAC.Shared.Models.PurchaseEventData> currentPurchaseEventDataList)
    {
        // Checks run in a fixed order. An inactive event is reported as Inactive without looking
        // at purchase data, and an event that is both fulfilled and claimed is reported as
        // Fulfilled, because fulfilment is tested first.
        if(!DIContainer.EventHelper.IsEventActive(eventBalancingData))
            return EventStatusType.Inactive;

        if(DIContainer.EventHelper.IsEventFulfilled(eventBalancingData, currentPurchaseEventDataList))
            return EventStatusType.Fulfilled;
        
        return DIContainer.EventHelper.IsEventClaimed(eventBalancingData, currentPurchaseEventDataList) ? EventStatusType.Claimed : EventStatusType.Active;
    }

    public List<KeyValuePair<EventData,EventStatusType>> GetEventDataToDisplay(List<KeyValuePair<EventBalancingData, EventStatusType>> eventBalancingToDisplay)
    {
        var eventDataToDisplay = new List<KeyValuePair<EventData, EventStatusType>>();
        for (int i = 0; i < eventBalancingToDisplay.Count; i++)
        {
            var balancingData = eventBalancingToDisplay[i].Key;
            // The status from each input pair is carried over unchanged and the order is
            // preserved, so the result lines up index for index with the input.
            var nextEventStart = DIContainer.EventHelper.GetEventStartTimestamp(balancingData, true);
            var eventData = new EventData(eventBalancingToDisplay[i].Key, nextEventStart, balancingData.RunningDays);

            eventDataToDisplay.Add(new KeyValuePair<EventData, EventStatusType>(eventData, eventBalancingToDisplay[i].Value));
        }
        return eventDataToDisplay;
    }

    private void DisplayEventPopup(List<KeyValuePair<EventData, EventStatusType>> eventsToDisplay)
    {
        // The scene is loaded with the event list as its parameters. A close callback is pushed
        // onto the UI stack, and it looks up the live scene in the registry when the stack
        // dismisses the popup.
        m_root.SACUiLoader.AddUiScene<EventPopupUIScene>(new EventPopupUIScene.EventUiSceneParameters { NextUiScene = "Popup_Events", Events = eventsToDisplay}, false);
        ControllerContainer.UiStack.AddUiStateToStack("Popup_Event", () => m_root.Registry.GetMonoBehaviour<EventPopupUIScene>().CloseUi());
    }

    public void ScheduleSpecialEventNotifications()
    {
        // All previously scheduled special-event notifications are cancelled first, so calling
        // this again replaces the schedule instead of adding duplicates.
        DIContainer.GetLocalNotificationService().CancelAllNotificationsOfType(SacLocalNotificationType.SpecialEvent);

        var eventList = GetEventDataToDisplay(GetEventBalancingDataToDisplay(ControllerContainer.Account.m_PurchaseEventData, GetEventNotificationForecastDays()));

        for (int i = 0; i < eventList.Count; i++)
        {
            // Only events that have not started yet are scheduled, each firing at its next start
            // time. Events with no notification type are skipped, and so are any types other than
            // the PurchaseAndEvent and Event types handled below.
            if(eventList[i].Value != EventStatusType.Inactive || eventList[i].Key.EventBalancingData.NotificationType == EventNotificationType.None)
                continue;

            // Both branches fill the same fields and differ only in the notification class;
            // PurchaseAndEvent uses the purchase variant.
            if(eventList[i].Key.EventBalancingData.NotificationType == EventNotificationType.PurchaseAndEvent)
            {
                var purchaseEventNotification = new LocalPurchaseEventNotificationPlatformIndependent
                                               {
                                                   AlertAction = DIContainer.LocaService.Tr("ui_menu_messages_sender_system"),
                                                   AlertSubheader = string.Format(DIContainer.LocaService.Tr("ui_local_notification_event_subheader"), DIContainer.LocaService.Tr(eventList[i].Key.EventBalancingData.Headline)),
                                                   AlertBody = DIContainer.LocaService.Tr(eventList[i].Key.EventBalancingData.NotificationLocaIdent),
                                                   FireDate = DIContainer.TimingService.GetDateTimeFromTimestamp(eventList[i].Key.NextStartTimestamp)
                                               };
                DIContainer.GetLocalNotificationService().ScheduleLocalNotification(purchaseEventNotification);
            }
            else
            {
                if(eventList[i].Key.EventBalancingData.NotificationType == EventNotificationType.Event)
                {
                    var specialEventNotification = new LocalSpecialEventNotificationPlatformIndependent
                    {
                        AlertAction = DIContainer.LocaService.Tr("ui_menu_messages_sender_system"),
                        AlertSubheader = string.Format(DIContainer.LocaService.Tr("ui_local_notification_event_subheader"), DIContainer.LocaService.Tr(eventList[i].Key.EventBalancingData.Headline)),
                        AlertBody = DIContainer.LocaService.Tr(eventList[i].Key.EventBalancingData.NotificationLocaIdent),
                        FireDate = DIContainer.TimingService.GetDateTimeFromTimestamp(eventList[i].Key.NextStartTimestamp)
                    };

                    DIContainer.GetLocalNotificationService().ScheduleLocalNotification(specialEventNotification);
                }
            }
        }
    }

    public bool IsNewEventAvailable()
    {
        // Any event in the forecast window whose NameId is missing from the witnessed idents
        // counts as new, and an empty forecast gives false. This goes through the shared
        // controller instance rather than this one.
        var eventsForNextDay = ControllerContainer.Event.GetEventDataToDisplay(ControllerContainer.Event.GetEventBalancingDataToDisplay(ControllerContainer.Account.m_PurchaseEventData, ControllerContainer.Event.GetEventForecastDays()));
        var lastWitnessedIdents = ControllerContainer.AttentionData.GetWitnessedIdentsForScreenType(AttentionDataType.LastWitnessedEvents);
        for (int i = 0; i < eventsForNextDay.Count; i++)
        {
            if(!lastWitnessedIdents.Contains(eventsForNextDay[i].Key.EventBalancingData.NameId))
                return true;
        }
        return false;
    }

    public bool HaveEventsBeenShownToday()
    {
        // The stored value is a JSON-serialized timestamp written by SetDailyEventsShown. A
        // missing or empty value means the popup was never recorded as shown, so the result is
        // false.
        var unwitnessedEventUpdateString = DIContainer.StorageService.GetString("unwitnessedeventupdate", string.Empty);
        if(!string.IsNullOrEmpty(unwitnessedEventUpdateString))
        {
            var lastWitnessedTimestamp = JsonConvert.DeserializeObject<long>(unwitnessedEventUpdateString);
            var updateLastWitnessedEvents = DIContainer.TimingService.GetDateTimeFromTimestamp(lastWitnessedTimestamp);
            // Compares the stored moment with the present time by calendar day, so a popup opened
            // late yesterday does not count for today.
            var lastWitnessedEventUpdateOnSameDay = DIContainer.TimingService.IsSameDay(DIContainer.TimingService.GetPresentTime(), updateLastWitnessedEvents);
            return lastWitnessedEventUpdateOnSameDay;
        }
        return false;
    }

    private void SetDailyEventsShown()
    {
        // Stores the current timestamp as JSON so that HaveEventsBeenShownToday can deserialize it
        // back into a long.
        var unwitnessedEventUpdateString = JsonConvert.SerializeObject(DIContainer.TimingService.GetCurrentTimestamp());
        DIContainer.StorageService.SetString("unwitnessedeventupdate", unwitnessedEventUpdateString);
    }

    /// <summary>
    /// Status attached to each displayed event; only Inactive events get start notifications
    /// scheduled.
    /// </summary>
    public enum EventStatusType
    {
        Inactive,
        Active,
        Fulfilled,
        Claimed
    }
}
