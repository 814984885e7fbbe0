// The start's inventory scenes: the parts that their prefabs hold (the inventory slot prefab, the equipment slots, the attribute window, the two item info popups).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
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
			unlock.AddLayer("Unlock", "Idle");
			unlock.AddState("Unlock", "Unlock", 1f);
			unlock.AddTransition("Unlock", "Idle", "Unlock", "Unlock");
			unlock.AddTransition("Unlock", "Unlock", "Idle", null);
			unlock.AddEvent("Unlock", "Unlock", 0.5f, "AddInventoryExpansionSlots");
			Animator expansion = inventory.gameObject.AddComponent<Animator>();
			expansion.runtimeAnimatorController = unlock;
			SetField(inventory, "m_expansionAnimator", expansion);
			GiveTextsOwnObjects(sceneRoot, false);
			SetField(sceneRoot.GetComponentInChildren<CharacterUIEquipment>(true), "m_sortedEquipBlinds", Children<InventoryCharacterEquipBlind>(sceneRoot, "EquipSlot", EquipmentSlots));
			UIElementAttributes attributes = NewPart<UIElementAttributes>(sceneRoot, "Attributes");
			GiveTextsOwnObjects(attributes.gameObject, false);
			SetField(attributes, "m_attributeUIAnimator", ShopScenes.NewPanelAnimator(attributes.gameObject, "AttributeWindow", "Hidden"));
			SetField(attributes, "m_shortInfoAnimator", ShopScenes.NewPanelAnimator(attributes.gameObject, "ShortInfo", "Visible"));
		}
		else if (sceneRoot.name == "Popup_Inventory")
		{
			List<InventoryInfoPopup> popups = Children<InventoryInfoPopup>(sceneRoot, "InfoPopup", 2);
			foreach (InventoryInfoPopup popup in popups)
			{
				AddAssignmentForAllSubtypes(popup);
				AddStatRows(popup);
			}
			SetField(sceneRoot.GetComponent<InventoryPopupUIScene>(), "m_infoPopups", popups);
		}
		else if (sceneRoot.name == "Element_ItemPreview")
		{
			AddStatRows(sceneRoot.GetComponentInChildren<InventoryInfoPopup>(true));
		}
	}

	private static void AddAssignmentForAllSubtypes(InventoryInfoPopup popup)
	{
		Type type = typeof(InventoryInfoPopup).GetNestedType("InventoryTypeAssignment", BindingFlags.NonPublic);
		object assignment = Activator.CreateInstance(type);
		type.GetField("m_InventoryTypes").SetValue(assignment, new List<InventorySubType>((InventorySubType[])Enum.GetValues(typeof(InventorySubType))));
		type.GetField("m_ObjectsToEnable").SetValue(assignment, new List<GameObject>());
		IList assignments = (IList)typeof(InventoryInfoPopup).GetField("m_inventoryTypeAssignments", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(popup);
		assignments.Add(assignment);
	}

	private static void AddStatRows(InventoryInfoPopup popup)
	{
		for (int i = 0; i < StatRows; i++)
		{
			GameObject row = NewChild(popup.gameObject, "StatRow" + i);
			((List<TextMeshProUGUI>)GetField(popup, "m_txtStatNames")).Add(NewChild(row, "Name").AddComponent<TextMeshProUGUI>());
			((List<TextMeshProUGUI>)GetField(popup, "m_txtStatValues")).Add(NewChild(row, "Value").AddComponent<TextMeshProUGUI>());
		}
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
