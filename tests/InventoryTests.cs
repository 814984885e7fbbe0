using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using Xunit;

public class InventoryTests
{
	[Fact]
	public void OpeningTheInventoryListsTheItemsAndEquippingAWeaponIsSavedOnClose()
	{
		OpenInventory();
		List<InventoryBlind> blinds = ShownBlinds();
		Assert.Equal(Root.Instance.Inventory.GetDisplayedInventoryCount(), blinds.Count);
		Assert.Equal(Root.Instance.Inventory.GetDisplayedInventoryCount(), blinds.Select(b => DataOf(b).Id).Distinct().Count());
		InventoryData equipped = Root.Instance.Character.GetEquippedInventory(InventorySubType.MainHand);
		InventoryBlind other = blinds.First(b => DataOf(b).Subtype == (int)InventorySubType.MainHand && DataOf(b).Id != equipped.Id);
		InventoryInfoPopup popup = Select(other);
		popup.OnEquipButtonPressed();
		Assert.Equal(DataOf(other).Id, Root.Instance.Character.GetEquippedInventory(InventorySubType.MainHand).Id);
		CloseInventory();
		Assert.Equal(DataOf(other).Id, ServerCharacter().EquippedItems[InventorySubType.MainHand]);
	}

	[Fact]
	public void SellingAnUnequippedWeaponPaysItsSellValueAndTheServerRemovesItOnClose()
	{
		OpenInventory();
		InventoryData equipped = Root.Instance.Character.GetEquippedInventory(InventorySubType.MainHand);
		InventoryBlind spare = ShownBlinds().First(b => DataOf(b).Subtype == (int)InventorySubType.MainHand && DataOf(b).Id != equipped.Id);
		string soldId = DataOf(spare).Id;
		int gold = Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.Gold);
		int serverGold = ServerCharacter().Inventory.First(i => i.Subtype == (int)InventorySubType.Gold).Value;
		Select(spare).OnSellButtonPressed();
		Assert.Equal(gold + 10, Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.Gold));
		CloseInventory();
		Assert.Equal(serverGold + 10, ServerCharacter().Inventory.First(i => i.Subtype == (int)InventorySubType.Gold).Value);
		Assert.DoesNotContain(ServerCharacter().Inventory, i => i.Id == soldId);
	}

	private static void OpenInventory()
	{
		Game.ReachCamp();
		Object.FindObjectOfType<ShortcutsUIElement>().OpenInventory();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Inventory" && !Game.UiRoot.IsInTransition() && ShownBlinds().Count == Root.Instance.Inventory.GetDisplayedInventoryCount(), 600);
	}

	private static InventoryInfoPopup Select(InventoryBlind blind)
	{
		blind.ShowInfo();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_Inventory" && !Game.UiRoot.IsInTransition(), 300);
		Assert.Equal("Popup_Inventory", Game.UiRoot.CurrentState);
		InventoryPopupUIScene popups = Root.Instance.Registry.GetMonoBehaviour<InventoryPopupUIScene>();
		return ((List<InventoryInfoPopup>)typeof(InventoryPopupUIScene).GetField("m_infoPopups", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(popups))[1];
	}

	private static void CloseInventory()
	{
		Root.Instance.Registry.GetMonoBehaviour<CharacterUIScene>().CloseInventory();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 600);
	}

	private static List<InventoryBlind> ShownBlinds()
	{
		return Object.FindObjectsOfType<InventoryBlind>().Where(b => b.gameObject.activeInHierarchy && b.GetComponentInParent<CharacterUIInventory>() != null).ToList();
	}

	private static InventoryData DataOf(InventoryBlind blind)
	{
		object package = typeof(InventoryBlind).GetField("m_inventoryDataPackage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(blind);
		return ((InventoryDataPackage)package).m_InventoryData;
	}

	private static CharacterData ServerCharacter()
	{
		return TestServer.Server.State.Data.Characters.First(c => c.CharacterId == Root.Instance.Character.GetCharacterName());
	}
}
