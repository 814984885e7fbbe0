// The start's special offer parts: the resource bar's offer shortcuts and the offer popup's item slots.
using System;
using System.Collections;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static SceneData;

public static class SpecialOfferScenes
{
	private const int Shortcuts = 2;
	private const int ItemSlots = 3;

	public static void SetUp(GameObject sceneRoot)
	{
		if (sceneRoot.name == "Element_Resources")
		{
			SpecialOfferShortcuts shortcuts = sceneRoot.GetComponent<ResourcesUIElement>().SpecialOfferShortcuts;
			IList list = (IList)Field(typeof(SpecialOfferShortcuts), "m_specialOfferShortcuts").GetValue(shortcuts);
			for (int i = 0; i < Shortcuts; i++)
			{
				list.Add(NewPart<SpecialOfferShortcut>(shortcuts.gameObject, "SpecialOfferShortcut" + i));
			}
		}
		else if (sceneRoot.name == "Popup_SpecialOffer")
		{
			FieldInfo slotsField = Field(typeof(SpecialOfferPopupUIScene), "m_specialOfferItemSlots");
			IList slots = (IList)slotsField.GetValue(sceneRoot.GetComponent<SpecialOfferPopupUIScene>());
			Type slotType = slotsField.FieldType.GetGenericArguments()[0];
			for (int i = 1; i <= ItemSlots; i++)
			{
				GameObject slotRoot = NewPart<Transform>(sceneRoot, "ItemSlot" + i).gameObject;
				object slot = Activator.CreateInstance(slotType, true);
				slotType.GetField("m_SlotId").SetValue(slot, i);
				slotType.GetField("m_ItemSlotRoot").SetValue(slot, slotRoot);
				slotType.GetField("m_AmountText").SetValue(slot, NewPart<TextMeshProUGUI>(slotRoot, "Amount"));
				slotType.GetField("m_InventoryBlind").SetValue(slot, NewPart<InventoryBlind>(slotRoot, "InventoryBlind"));
				slotType.GetField("m_ItemCustomImage").SetValue(slot, NewPart<Image>(slotRoot, "CustomImage"));
				slots.Add(slot);
			}
		}
	}

	private static FieldInfo Field(Type type, string name)
	{
		return type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
	}
}
