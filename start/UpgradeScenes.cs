// The start's upgrade scenes: the parts that their prefabs hold (the three categories with their tab, item selection and item lists; the item, material and stat prefabs).
using System;
using System.Collections.Generic;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;
using static SceneData;

public static class UpgradeScenes
{
	public const string NotEnoughResourceColor = "FF0000";

	public static void SetUp(GameObject sceneRoot)
	{
		if (sceneRoot.name == "Menu_Upgrade")
		{
			GameObject prefabs = NewChild(sceneRoot, "Prefabs");
			prefabs.SetActive(false);
			List<UpgradeUIScene.CategorySetup> setups = new List<UpgradeUIScene.CategorySetup>
			{
				Category(sceneRoot, prefabs, UpgradeUIScene.Category.Enhance, FeatureType.Upgrade, typeof(UpgradeUIItemSelectionEnhance), typeof(UpgradeUICategoryEnhance)),
				Category(sceneRoot, prefabs, UpgradeUIScene.Category.Evolve, FeatureType.Evolve, typeof(UpgradeUIItemSelectionEvolve), typeof(UpgradeUICategoryEvolve)),
				Category(sceneRoot, prefabs, UpgradeUIScene.Category.Forge, FeatureType.Forge, typeof(UpgradeUIItemSelectionForge), typeof(UpgradeUICategoryForge))
			};
			SetField(setups[0].m_CategoryScript, "m_selectedItemPrefab", MaterialPrefab(prefabs).gameObject);
			SetField(setups[1].m_CategoryScript, "m_statChangePrefab", Prefab<AttributeStatChangeBlind>(prefabs).gameObject);
			SetField(setups[1].m_CategoryScript, "m_materialPrefab", EvolveMaterialPrefab(prefabs).gameObject);
			SetField(setups[2].m_CategoryScript, "m_itemsPrefab", MaterialPrefab(prefabs).gameObject);
			SetField(setups[2].m_CategoryScript, "m_materialPrefab", EvolveMaterialPrefab(prefabs).gameObject);
			SetField(sceneRoot.GetComponent<UpgradeUIScene>(), "m_categorySetups", setups);
		}
		else if (sceneRoot.name == "Popup_Evolve")
		{
			GameObject prefabs = NewChild(sceneRoot, "Prefabs");
			prefabs.SetActive(false);
			SetField(sceneRoot.GetComponent<UpgradeUIPopupEvolve>(), "m_inventoryPrefab", BlindPrefab(prefabs).gameObject);
			SetField(sceneRoot.GetComponent<UpgradeUIPopupEvolve>(), "m_statPrefab", Prefab<AttributeStatChangeBlind>(prefabs).transform);
		}
		else if (sceneRoot.name == "Popup_Enhance")
		{
			GameObject prefabs = NewChild(sceneRoot, "Prefabs");
			prefabs.SetActive(false);
			SetField(GetField(sceneRoot.GetComponent<UpgradeUIPopupEnhanced>(), "m_infoBox"), "m_inventoryBlindPrefab", BlindPrefab(prefabs).gameObject);
			Component progress = (Component)GetField(sceneRoot.GetComponent<UpgradeUIPopupEnhanced>(), "m_lvlProgress");
			SetField(progress, "m_txtPrevLevel", NewChild(progress.gameObject, "PrevLevel").AddComponent<TextMeshProUGUI>());
			SetField(progress, "m_txtNextLevel", NewChild(progress.gameObject, "NextLevel").AddComponent<TextMeshProUGUI>());
		}
		else if (sceneRoot.name == "Popup_Forge")
		{
			GameObject prefabs = NewChild(sceneRoot, "Prefabs");
			prefabs.SetActive(false);
			SetField(sceneRoot.GetComponent<UpgradeUIPopupForge>(), "m_materialPrefab", EvolveMaterialPrefab(prefabs).gameObject);
		}
	}

	private static UpgradeUIScene.CategorySetup Category(GameObject sceneRoot, GameObject prefabs, UpgradeUIScene.Category category, FeatureType feature, Type selectionType, Type categoryType)
	{
		GameObject selection = NewChild(sceneRoot, category + "Selection");
		GameObject content = NewChild(sceneRoot, category.ToString());
		GameObject tab = NewChild(sceneRoot, category + "Tab");
		UpgradeUIItemSelection selectionScript = (UpgradeUIItemSelection)selection.AddComponent(selectionType);
		selectionScript.m_itemList = ItemList(selection, prefabs);
		UpgradeUICategory categoryScript = (UpgradeUICategory)content.AddComponent(categoryType);
		categoryScript.m_itemList = ItemList(content, prefabs);
		categoryScript.m_itemListRoot = categoryScript.m_itemList.gameObject;
		return new UpgradeUIScene.CategorySetup
		{
			m_Category = category,
			m_ItemSelectionScript = selectionScript,
			m_ItemSelectionAnimator = VisibilityAnimator(selection),
			m_CategoryScript = categoryScript,
			m_CategoryAnimator = VisibilityAnimator(content),
			m_featureType = feature,
			m_featureUnlockLevelText = NewChild(tab, "UnlockLevel").AddComponent<TextMeshProUGUI>(),
			m_CategoryTabToggle = tab.AddComponent<AnimatedToggle>(),
			m_CategoryTabNotification = NewChild(tab, "Notification"),
			m_AvailableAmountInSelectionLocaIdent = "ui_menu_upgrade_txt_available_items",
			m_AvailableAmountInCategoryLocaIdent = "ui_menu_upgrade_txt_available_items"
		};
	}

	private static UpgradeUIItemList ItemList(GameObject parent, GameObject prefabs)
	{
		UpgradeUIItemList list = NewChild(parent, "ItemList").AddComponent<UpgradeUIItemList>();
		SetField(list, "m_inventoryBlindPrefab", BlindPrefab(prefabs).gameObject);
		return list;
	}

	private static InventoryBlind BlindPrefab(GameObject prefabs)
	{
		InventoryBlind blind = Prefab<InventoryBlind>(prefabs);
		SetField(blind, "m_fusionLevelText", NewChild(NewChild(blind.gameObject, "FusionLevel"), "FusionLevelText").AddComponent<TextMeshProUGUI>());
		SetField(blind, "m_lvlRequirementLabel", NewChild(NewChild(blind.gameObject, "LvlRequirement"), "LvlRequirementLabel"));
		return blind;
	}

	private static UpgradeUIEnhancementMaterial MaterialPrefab(GameObject prefabs)
	{
		UpgradeUIEnhancementMaterial material = Prefab<UpgradeUIEnhancementMaterial>(prefabs);
		GameObject multiplier = NewChild(material.gameObject, "Multiplier");
		NewChild(multiplier, "MultiplierText").AddComponent<TextMeshProUGUI>();
		multiplier.SetActive(false);
		SetField(material, "m_multiplier", multiplier);
		return material;
	}

	private static UpgradeUIEvolveMaterial EvolveMaterialPrefab(GameObject prefabs)
	{
		UpgradeUIEvolveMaterial material = Prefab<UpgradeUIEvolveMaterial>(prefabs);
		SetField(material, "m_notEnoughResourceHexColorCode", NotEnoughResourceColor);
		return material;
	}

	private static T Prefab<T>(GameObject prefabs) where T : Component
	{
		return NewPart<T>(prefabs, typeof(T).Name);
	}
}
