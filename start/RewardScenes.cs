// The start's missions, daily login reward, events and expeditions scenes: the parts that their prefabs hold (categories, list element prefabs, the 28 reward days, expedition blinds).
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

public static class RewardScenes
{
	private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	private const int DailyRewardDays = 28;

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
				AddToPrefab<HarvestUIExpeditionBlind>(GetField(sceneRoot.GetComponent<HarvestUIScene>(), "m_expeditionBlindPrefab"));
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

	private static void SetUpDailyRewards(GameObject sceneRoot)
	{
		DailyLoginRewardPopupUIScene scene = sceneRoot.GetComponent<DailyLoginRewardPopupUIScene>();
		((GameObject)GetField(scene, "m_claimButton")).AddComponent<AnimatedButton>();
		IList days = (IList)GetField(scene, "m_dailyRewardsListElements");
		for (int day = 0; day < DailyRewardDays; day++)
		{
			DailyRewardListElement element = NewPart<DailyRewardListElement>(sceneRoot, "Day" + day);
			((GameObject)GetField(element, "m_vipMarker")).SetActive(false);
			days.Add(element);
		}
	}

	private static T NewPart<T>(GameObject parent, string name) where T : Component
	{
		GameObject part = new GameObject(name);
		part.SetActive(false);
		T component = part.AddComponent<T>();
		part.transform.SetParent(parent.transform, false);
		part.SetActive(true);
		return component;
	}

	private static GameObject NewChild(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	private static void AddToPrefab<T>(object prefab) where T : Component
	{
		Transform transform = ((GameObject)prefab).transform;
		Transform parent = transform.parent;
		transform.SetParent(null, false);
		transform.gameObject.AddComponent<T>();
		transform.SetParent(parent, false);
	}

	private static void AddEntry(object target, string listField, params object[] fieldsAndValues)
	{
		IList list = (IList)GetField(target, listField);
		object entry = Activator.CreateInstance(list.GetType().GetGenericArguments()[0], true);
		for (int i = 0; i < fieldsAndValues.Length; i += 2)
		{
			SetField(entry, (string)fieldsAndValues[i], fieldsAndValues[i + 1]);
		}
		list.Add(entry);
	}

	private static FieldInfo Field(object target, string name)
	{
		for (Type type = target.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo field = type.GetField(name, AnyInstance | BindingFlags.DeclaredOnly);
			if (field != null)
			{
				return field;
			}
		}
		throw new MissingFieldException(target.GetType().Name, name);
	}

	private static object GetField(object target, string name)
	{
		return Field(target, name).GetValue(target);
	}

	private static void SetField(object target, string name, object value)
	{
		Field(target, name).SetValue(target, value);
	}
}
