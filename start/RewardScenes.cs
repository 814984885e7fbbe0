// The start's missions, daily login reward, events and expeditions scenes: the parts that their prefabs hold (categories, list element prefabs, the 28 reward days, expedition blinds).
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using static SceneData;

public static class RewardScenes
{
	private const int DailyRewardDays = 28;
	private const int RewardPreviews = 2;

	public static void SetUp(GameObject sceneRoot)
	{
		switch (sceneRoot.name)
		{
			case "Menu_Missions":
				SetUpMissions(sceneRoot);
				break;
			case "Popup_DailyReward":
				SetUpDailyRewards(sceneRoot);
				break;
			case "Popup_Events":
				AddToPrefab<EventListElement>(GetField(sceneRoot.GetComponent<EventPopupUIScene>(), "m_eventListElementPrefab"));
				break;
			case "Menu_Expedition":
				SetUpExpeditionBlind((GameObject)GetField(sceneRoot.GetComponent<HarvestUIScene>(), "m_expeditionBlindPrefab"));
				break;
		}
	}

	private static void SetUpMissions(GameObject sceneRoot)
	{
		MissionUIScene scene = sceneRoot.GetComponent<MissionUIScene>();
		foreach (string name in new[] { "Dailies", "Quests" })
		{
			MissionUICategory category = NewPart<MissionUICategory>(sceneRoot, name);
			AddToPrefab<MissionListElement>(GetField(category, "m_missionListElementPrefab"));
			AddEntry(scene, "m_categories", "m_CategoryName", name, "m_CategoryTab", category, "m_NotificationMarker", NewChild(sceneRoot, name + "Notification"));
		}
	}

	private static void SetUpExpeditionBlind(GameObject prefab)
	{
		AddToPrefab<HarvestUIExpeditionBlind>(prefab);
		GiveTextsOwnObjects(prefab, true);
		HarvestUIExpeditionBlind blind = prefab.GetComponent<HarvestUIExpeditionBlind>();
		for (int i = 0; i < RewardPreviews; i++)
		{
			AddEntry(((Transform)GetField(blind, "m_rewardContainer")).gameObject, blind, "m_rewardPreviewElements", "RewardPreview" + i);
		}
		((IList)GetField(blind, "m_activateOnStartEx")).Add(((Component)GetField(blind, "m_progressBar")).gameObject);
		((IList)GetField(blind, "m_deactivateOnStartEx")).Add(((Component)GetField(blind, "m_txtTimer")).gameObject);
	}

	private static void SetUpDailyRewards(GameObject sceneRoot)
	{
		DailyLoginRewardPopupUIScene scene = sceneRoot.GetComponent<DailyLoginRewardPopupUIScene>();
		((GameObject)GetField(scene, "m_claimButton")).AddComponent<AnimatedButton>();
		IList days = (IList)GetField(scene, "m_dailyRewardsListElements");
		for (int day = 0; day < DailyRewardDays; day++)
		{
			DailyRewardListElement element = NewPart<DailyRewardListElement>(sceneRoot, "Day" + day);
			((GameObject)GetField(element, "m_vipMarker")).SetActive(false);
			((GameObject)GetField(element, "m_highLight")).SetActive(false);
			days.Add(element);
		}
	}
}
