// The start's gacha scenes: the parts that their prefabs hold (the camp's gacha button, timer elements, front buttons, panel animators, item prefab and parents, the chests' animators).
using System.Collections.Generic;
using SAC.Shared.Enums;
using UnityEngine;
using static SceneData;

public static class GachaScenes
{
	private const int Chests = 3;

	public static void SetUp(GameObject sceneRoot)
	{
		if (sceneRoot.name == "Menu_Camp")
		{
			CampScenes.AddFeatureButton(sceneRoot, FeatureType.Gacha);
		}
		else if (sceneRoot.name == "Menu_Gacha")
		{
			SetUpGachaUi(sceneRoot);
		}
	}

	public static void SetUpChests(GameObject sceneRoot)
	{
		Animator[] chests = new Animator[Chests];
		for (int i = 0; i < Chests; i++)
		{
			RuntimeAnimatorController controller = new RuntimeAnimatorController();
			controller.AddLayer("Base Layer", "Closed");
			controller.AddState("Base Layer", "Open", 0.5f);
			controller.AddTransition("Base Layer", "Closed", "Open", "OpenGacha");
			controller.AddTransition("Base Layer", "Open", "Closed", "!OpenGacha");
			chests[i] = NewPart<Animator>(sceneRoot, "Chest" + (GachaChestType)i);
			chests[i].runtimeAnimatorController = controller;
		}
		SetField(sceneRoot.GetComponent<GachaScene>(), "m_gachaChestAnimator", chests);
		SetField(sceneRoot.GetComponent<GachaChestRotator>(), "m_chestAnimators", new List<Animator>(chests));
	}

	private static void SetUpGachaUi(GameObject sceneRoot)
	{
		GachaUIScene gacha = sceneRoot.GetComponent<GachaUIScene>();
		GachaTimerUIElement[] timers = new GachaTimerUIElement[Chests];
		for (int i = 0; i < Chests; i++)
		{
			timers[i] = NewPart<GachaTimerUIElement>(sceneRoot, "Timer" + i);
		}
		SetField(gacha, "m_timerUIElements", timers);
		SetField(gacha, "m_TryOnceButton", NewPart<GachaFrontUIElement>(sceneRoot, "TryOnce"));
		SetField(gacha, "m_TryTenButton", NewPart<GachaFrontUIElement>(sceneRoot, "TryTen"));
		GachaFrontUIElement again = NewPart<GachaFrontUIElement>(sceneRoot, "TryAgain");
		SetField(again, "m_isAgainButton", true);
		SetField(gacha, "m_TryAgainButton", again);
		SetField(gacha, "m_switchAnimator", NewPart<Animator>(sceneRoot, "Switch"));
		SetField(gacha, "m_beforeGachaAnimator", NewPanelAnimator(sceneRoot, "BeforeGacha", "Visible"));
		SetField(gacha, "m_afterGachaAnimator", NewPanelAnimator(sceneRoot, "AfterGacha", "Hidden"));
		SetField(gacha, "m_gachaItemAnimator", NewPanelAnimator(sceneRoot, "GachaItems", "Hidden"));
		SetField(gacha, "m_gachaItemParents", new[] { NewPart<Transform>(sceneRoot, "ItemsRow"), NewPart<Transform>(sceneRoot, "ItemsGrid") });
		GameObject prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		prefabs.transform.SetParent(sceneRoot.transform, false);
		GachaItemUIElement item = NewPart<GachaItemUIElement>(prefabs, "GachaItem");
		SetField(item, "m_inventoryItemSlot", NewPart<InventoryBlind>(item.gameObject, "InventoryBlind"));
		SetField(gacha, "m_gachaItemPrefab", item.gameObject);
	}
}
