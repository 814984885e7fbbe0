// The start's inventory scenes: the parts that their prefabs hold (the inventory slot prefab, the equipment slots, the attribute window, the item info popups with their sections).
using System;
using System.Collections;
using System.Collections.Generic;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;
using static SceneData;

public static class InventoryScenes
{
	private const int EquipmentSlots = 8;
	private const int StatRows = 4;

	public static void SetUp(GameObject sceneRoot)
	{
		if (sceneRoot.name == "Menu_Inventory")
		{
			CharacterUIInventory inventory = sceneRoot.GetComponentInChildren<CharacterUIInventory>(true);
			GameObject slot = new GameObject("InventorySlot");
			slot.SetActive(false);
			slot.AddComponent<InventoryBlind>();
			slot.transform.SetParent(sceneRoot.transform, false);
			SetField(inventory, "m_inventorySlotPrefab", slot);
			AnimatedButton expansionButton = NewPart<AnimatedButton>(inventory.gameObject, "ExpansionButton");
			expansionButton.onClick.AddListener(inventory.BuyInventoryExpansion);
			SetField(inventory, "m_expansionButton", expansionButton);
			RuntimeAnimatorController unlock = new RuntimeAnimatorController();
			AddTriggeredState(unlock, "Unlock", "Unlock", "Unlock");
			unlock.AddEvent("Unlock", "Unlock", 0.5f, "AddInventoryExpansionSlots");
			Animator expansion = inventory.gameObject.AddComponent<Animator>();
			expansion.runtimeAnimatorController = unlock;
			SetField(inventory, "m_expansionAnimator", expansion);
			GiveTextsOwnObjects(sceneRoot, false);
			SetField(sceneRoot.GetComponentInChildren<CharacterUIEquipment>(true), "m_sortedEquipBlinds", Children<InventoryCharacterEquipBlind>(sceneRoot, "EquipSlot", EquipmentSlots));
			UIElementAttributes attributes = NewPart<UIElementAttributes>(sceneRoot, "Attributes");
			GiveTextsOwnObjects(attributes.gameObject, false);
			SetField(attributes, "m_attributeUIAnimator", NewPanelAnimator(attributes.gameObject, "AttributeWindow", "Hidden"));
			SetField(attributes, "m_shortInfoAnimator", NewPanelAnimator(attributes.gameObject, "ShortInfo", "Visible"));
		}
		else if (sceneRoot.name == "Popup_Inventory")
		{
			List<InventoryInfoPopup> popups = Children<InventoryInfoPopup>(sceneRoot, "InfoPopup", 2);
			foreach (InventoryInfoPopup popup in popups)
			{
				AddSections(popup);
			}
			SetField(sceneRoot.GetComponent<InventoryPopupUIScene>(), "m_infoPopups", popups);
		}
		else if (sceneRoot.name == "Element_ItemPreview")
		{
			AddSections(sceneRoot.GetComponentInChildren<InventoryInfoPopup>(true));
		}
	}

	private static void AddSections(InventoryInfoPopup popup)
	{
		GiveTextsOwnObjects(popup.gameObject, false);
		((Component)GetField(popup, "m_txtRequiredLevelHeader")).transform.SetParent(((GameObject)GetField(popup, "m_requiredLevelHeaderRoot")).transform, false);
		((GameObject)GetField(popup, "m_noSkillsIndicator")).AddComponent<TextMeshProUGUI>();
		GameObject stats = Section(popup, "Stats", "m_noAttributesIndicator");
		for (int i = 0; i < StatRows; i++)
		{
			GameObject row = NewChild(stats, "StatRow" + i);
			((List<TextMeshProUGUI>)GetField(popup, "m_txtStatNames")).Add(NewChild(row, "Name").AddComponent<TextMeshProUGUI>());
			((List<TextMeshProUGUI>)GetField(popup, "m_txtStatValues")).Add(NewChild(row, "Value").AddComponent<TextMeshProUGUI>());
		}
		GameObject skill = Section(popup, "WeaponSkill", "m_skillIcon", "m_skillIconBorder", "m_txtSkillName", "m_txtSkillDescription", "m_noSkillsIndicator");
		GameObject buttons = Section(popup, "EquipButtons", "m_equipButton", "m_txtEquipButton", "m_enhanceButton", "m_txtEnhanceButton");
		GameObject description = Section(popup, "Description", "m_txtNonEquipmentDescription");
		GameObject whereToGet = NewChild(popup.gameObject, "WhereToGet");
		SetField(popup, "m_whereToGetPrefabRoot", NewChild(whereToGet, "List").transform);
		GameObject recipe = Section(popup, "RuneRecipe", "m_runeRecipeTooltipRoot", "m_createInForgeButton");
		AddWhereToGet(popup);
		AddToPrefab<UpgradeUIEvolveMaterial>(GetField(popup, "m_runeRecipePrefab"));
		SetField(((GameObject)GetField(popup, "m_runeRecipePrefab")).GetComponent<UpgradeUIEvolveMaterial>(), "m_notEnoughResourceHexColorCode", UpgradeScenes.NotEnoughResourceColor);
		AddAssignment(popup, new List<InventorySubType> { InventorySubType.None }, NestedTooltipState.CrystalLocation, null, stats, skill, buttons, description, whereToGet, recipe);
		AddAssignment(popup, Subtypes(InventoryType.Hands, InventoryType.Armor, InventoryType.Jewelry), NestedTooltipState.CrystalLocation, null, stats, skill, buttons);
		AddAssignment(popup, Subtypes(InventoryType.Consumable), NestedTooltipState.CrystalLocation, null, description);
		AddAssignment(popup, Subtypes(InventoryType.Currency, InventoryType.Skill, InventoryType.Spirit, InventoryType.CustomTypes), NestedTooltipState.CrystalLocation, null, description);
		AddAssignment(popup, Subtypes(InventoryType.Material), NestedTooltipState.CrystalLocation, null, description, whereToGet);
		AddAssignment(popup, new List<InventorySubType> { InventorySubType.Material_Ingredient }, NestedTooltipState.RuneRecipe, "Menu_Upgrade", description, recipe);
	}

	private static GameObject Section(InventoryInfoPopup popup, string name, params string[] fields)
	{
		GameObject section = NewChild(popup.gameObject, name);
		foreach (string field in fields)
		{
			object part = GetField(popup, field);
			(part as GameObject ?? ((Component)part).gameObject).transform.SetParent(section.transform, false);
		}
		return section;
	}

	private static void AddWhereToGet(InventoryInfoPopup popup)
	{
		GameObject prefab = (GameObject)GetField(popup, "m_whereToGetPrefab");
		AddToPrefab<LootLocationGoToListElement>(prefab);
		LootLocationGoToListElement element = prefab.GetComponent<LootLocationGoToListElement>();
		SetField(element, "featureLocaIdentPrefix", "ui_popup_inventory_txt_wheretoget_");
		SetField(element, "lootChanceLocaIdentPrefix", "txt_");
		NewPart<AnimatedButton>(prefab, "GoToButton").onClick.AddListener(element.OnGoToButtonPressed);
		AddEntry(popup, "m_lootChancePerSubTypes", "m_InventorySubType", InventorySubType.Material_Ingredient);
		object materials = ((IList)GetField(popup, "m_lootChancePerSubTypes"))[0];
		SetField(materials, "m_LootChanceAssignments", Activator.CreateInstance(materials.GetType().GetField("m_LootChanceAssignments").FieldType));
		AddEntry(materials, "m_LootChanceAssignments", "m_FeatureType", FeatureType.Dungeon, "m_FeatureLootChance", FeatureLootChance.Low);
		AddEntry(materials, "m_LootChanceAssignments", "m_FeatureType", FeatureType.Harvest, "m_FeatureLootChance", FeatureLootChance.High);
	}

	private static void AddAssignment(InventoryInfoPopup popup, List<InventorySubType> subtypes, NestedTooltipState state, string menu, params GameObject[] sections)
	{
		AddEntry(popup, "m_inventoryTypeAssignments", "m_InventoryTypes", subtypes, "m_ObjectsToEnable", new List<GameObject>(sections), "m_NestedTooltipState", state, "m_OnlyActiveInMenu", menu);
	}

	private static List<InventorySubType> Subtypes(params InventoryType[] types)
	{
		InventoryHelper helper = new InventoryHelper();
		List<InventorySubType> subtypes = new List<InventorySubType>((InventorySubType[])Enum.GetValues(typeof(InventorySubType)));
		return subtypes.FindAll(subtype => subtype != InventorySubType.None && Array.IndexOf(types, helper.GetInventoryTypeFromInventorySubType(subtype)) >= 0);
	}

	private static List<T> Children<T>(GameObject parent, string name, int count) where T : Component
	{
		List<T> children = new List<T>();
		for (int i = 0; i < count; i++)
		{
			children.Add(NewPart<T>(parent, name + i));
		}
		return children;
	}
}
