using System;
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;

public class EventHelper
{
	private const long SecondsPerDay = 86400;

	public bool IsEventActive(EventBalancingData eventBalancingData)
	{
		return IsEventActiveOnDay(eventBalancingData, GetCurrentDay());
	}

	public long GetEventStartTimestamp(EventBalancingData eventBalancingData, bool nextOccurrence)
	{
		long today = GetCurrentDay();
		long startDay = GetCurrentOrNextStartDay(eventBalancingData, today);
		if (!nextOccurrence && startDay > today)
		{
			startDay -= GetCycleLength(eventBalancingData.EventType);
		}
		return startDay * SecondsPerDay;
	}

	public long GetEventEndTimestamp(EventBalancingData eventBalancingData, bool nextOccurrence)
	{
		return GetEventStartTimestamp(eventBalancingData, nextOccurrence) + GetRunningDays(eventBalancingData) * SecondsPerDay;
	}

	public bool IsEventFulfilled(EventBalancingData eventBalancingData, Dictionary<string, PurchaseEventData> purchaseEvents)
	{
		PurchaseEventData purchaseEventData = GetCurrentPurchaseEventData(eventBalancingData, purchaseEvents);
		return purchaseEventData != null && !purchaseEventData.IsClaimed;
	}

	public bool IsEventClaimed(EventBalancingData eventBalancingData, Dictionary<string, PurchaseEventData> purchaseEvents)
	{
		PurchaseEventData purchaseEventData = GetCurrentPurchaseEventData(eventBalancingData, purchaseEvents);
		return purchaseEventData != null && purchaseEventData.IsClaimed;
	}

	public List<EventBalancingData> GetActiveEventBalancingDataForADay(CharacterData characterData, List<InventoryData> inventory, EventType eventType, int dayOffset)
	{
		long day = GetCurrentDay() + dayOffset;
		List<EventBalancingData> events = eventType == EventType.UserDefined ? new List<EventBalancingData>(DIContainer.BalancingProvider.GetBalancingDataProvider<EventBalancingData>().GetBalancingDataList()) : GetEventsOfType(eventType);
		return events.FindAll(eventBalancingData => IsEventActiveOnDay(eventBalancingData, day));
	}

	public List<EventBalancingData> GetAllActiveEventBalancingDataForTheNextDays(EventType eventType, int days, CharacterData characterData, List<InventoryData> inventory)
	{
		List<EventBalancingData> activeEvents = new List<EventBalancingData>();
		for (int dayOffset = 0; dayOffset <= days; dayOffset++)
		{
			foreach (EventBalancingData eventBalancingData in GetActiveEventBalancingDataForADay(characterData, inventory, eventType, dayOffset))
			{
				if (!activeEvents.Contains(eventBalancingData))
				{
					activeEvents.Add(eventBalancingData);
				}
			}
		}
		return activeEvents;
	}

	public bool TryGetActivePurchaseEventForShopOffer(string shopOfferNameId, CharacterData characterData, List<InventoryData> inventory, ref Dictionary<string, PurchaseEventData> purchaseEvents, out EventBalancingData purchaseEvent)
	{
		purchaseEvent = null;
		if (purchaseEvents != null)
		{
			List<string> outdatedEvents = new List<string>();
			foreach (KeyValuePair<string, PurchaseEventData> entry in purchaseEvents)
			{
				EventBalancingData eventBalancingData;
				if (!DIContainer.BalancingProvider.TryGetBalancingData(entry.Key, out eventBalancingData) || entry.Value == null || entry.Value.EventStartTimestamp != GetEventStartTimestamp(eventBalancingData, false))
				{
					outdatedEvents.Add(entry.Key);
				}
			}
			foreach (string nameId in outdatedEvents)
			{
				purchaseEvents.Remove(nameId);
			}
		}
		ShopOfferBalancingData shopOfferBalancingData;
		DIContainer.BalancingProvider.TryGetBalancingData(shopOfferNameId, out shopOfferBalancingData);
		foreach (EventBalancingData eventBalancingData in GetActiveEventBalancingDataForADay(characterData, inventory, EventType.Shop, 0))
		{
			bool isOfferInEvent = (eventBalancingData.ActiveInShopOffers != null && eventBalancingData.ActiveInShopOffers.Contains(shopOfferNameId))
				|| (shopOfferBalancingData != null && !string.IsNullOrEmpty(eventBalancingData.ActiveInShopCategory) && eventBalancingData.ActiveInShopCategory == shopOfferBalancingData.CategoryId);
			if (isOfferInEvent && (purchaseEvents == null || !purchaseEvents.ContainsKey(eventBalancingData.NameId)))
			{
				purchaseEvent = eventBalancingData;
				return true;
			}
		}
		return false;
	}

	private PurchaseEventData GetCurrentPurchaseEventData(EventBalancingData eventBalancingData, Dictionary<string, PurchaseEventData> purchaseEvents)
	{
		PurchaseEventData purchaseEventData;
		if (purchaseEvents == null || !purchaseEvents.TryGetValue(eventBalancingData.NameId, out purchaseEventData) || purchaseEventData == null)
		{
			return null;
		}
		return purchaseEventData.EventStartTimestamp == GetEventStartTimestamp(eventBalancingData, false) ? purchaseEventData : null;
	}

	private bool IsEventActiveOnDay(EventBalancingData eventBalancingData, long day)
	{
		long cycleLength = GetCycleLength(eventBalancingData.EventType);
		long dayInCycle = day % cycleLength;
		long offset = GetOffsetInCycle(eventBalancingData);
		return dayInCycle >= offset && dayInCycle < offset + GetRunningDays(eventBalancingData);
	}

	private long GetCurrentOrNextStartDay(EventBalancingData eventBalancingData, long day)
	{
		long cycleLength = GetCycleLength(eventBalancingData.EventType);
		long dayInCycle = day % cycleLength;
		long offset = GetOffsetInCycle(eventBalancingData);
		if (IsEventActiveOnDay(eventBalancingData, day))
		{
			return day - (dayInCycle - offset);
		}
		return day + ((offset - dayInCycle) % cycleLength + cycleLength) % cycleLength;
	}

	private long GetOffsetInCycle(EventBalancingData eventBalancingData)
	{
		long offset = 0;
		foreach (EventBalancingData other in GetEventsOfType(eventBalancingData.EventType))
		{
			if (other.NameId == eventBalancingData.NameId)
			{
				break;
			}
			offset += GetRunningDays(other);
		}
		return offset;
	}

	private long GetCycleLength(EventType eventType)
	{
		long cycleLength = 0;
		foreach (EventBalancingData eventBalancingData in GetEventsOfType(eventType))
		{
			cycleLength += GetRunningDays(eventBalancingData);
		}
		return Math.Max(cycleLength, 1);
	}

	private List<EventBalancingData> GetEventsOfType(EventType eventType)
	{
		List<EventBalancingData> events = new List<EventBalancingData>();
		foreach (EventBalancingData eventBalancingData in DIContainer.BalancingProvider.GetBalancingDataProvider<EventBalancingData>().GetBalancingDataList())
		{
			if (eventBalancingData.EventType == eventType)
			{
				events.Add(eventBalancingData);
			}
		}
		events.Sort((first, second) => string.CompareOrdinal(first.NameId, second.NameId));
		return events;
	}

	private long GetRunningDays(EventBalancingData eventBalancingData)
	{
		return Math.Max(eventBalancingData.RunningDays, 1);
	}

	private long GetCurrentDay()
	{
		return DIContainer.TimingService.GetCurrentTimestamp() / SecondsPerDay;
	}
}
