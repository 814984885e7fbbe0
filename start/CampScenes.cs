// The start's camp and battle preparation scenes: the parts that their prefabs hold (the camp's feature buttons, a text object of its own for each text field).
using System;
using System.Reflection;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static SceneData;

public static class CampScenes
{
	private static readonly string[] s_ownTexts = { "Element_Resources", "Menu_BattlePreparation" };

	private static readonly FeatureType[] s_campFeatures = { FeatureType.Worldmap, FeatureType.Upgrade, FeatureType.Shop, FeatureType.Inventory, FeatureType.Friends, FeatureType.Messages, FeatureType.Leaderboard, FeatureType.Expedition };

	public static void AddFeatureButton(GameObject sceneRoot, FeatureType feature)
	{
		GameObject button = new GameObject("CampFeature_" + feature);
		button.SetActive(false);
		button.AddComponent<AnimatedButton>();
		CampFeature campFeature = button.AddComponent<CampFeature>();
		button.transform.SetParent(sceneRoot.transform, false);
		SetField(campFeature, "m_featureType", feature);
		SetField(campFeature, "m_featureNameLocaIdent", "ui_menu_camp_feature_" + feature.ToString().ToLowerInvariant());
		button.SetActive(true);
	}

	public static void SetUp(GameObject sceneRoot)
	{
		if (sceneRoot.name == "Menu_Camp")
		{
			foreach (FeatureType feature in s_campFeatures)
			{
				AddFeatureButton(sceneRoot, feature);
			}
		}
		if (sceneRoot.name == "Element_Resources")
		{
			Animator[] displays = new Animator[(int)ResourcesUIElement.ResourceState.None];
			for (int i = 0; i < displays.Length; i++)
			{
				GameObject display = new GameObject(((ResourcesUIElement.ResourceState)i) + "Display");
				display.transform.SetParent(sceneRoot.transform, false);
				displays[i] = display.AddComponent<Animator>();
				displays[i].runtimeAnimatorController = VisibilityController("Hidden");
			}
			SetField(sceneRoot.GetComponent<ResourcesUIElement>(), "m_resourceDisplayAnimator", displays);
		}
		if (Array.IndexOf(s_ownTexts, sceneRoot.name) >= 0)
		{
			GiveTextsOwnObjects(sceneRoot, false);
		}
	}
}
