using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using Xunit;

public class UpgradeTests
{
	[Fact]
	public void EnhancingAWeaponWithAnotherSendsFusionEnhanceRaisesItsLevelAndUsesUpTheMaterial()
	{
		OpenUpgradeFromInventory("Warrior_14");
		InventoryData before = Copy(ServerItem("Warrior_14"));
		UpgradeUICategoryEnhance enhance = Object.FindObjectOfType<UpgradeUICategoryEnhance>();
		InventoryBlind material = Blinds(enhance).First(b => DataOf(b).Id == "Warrior_17");
		material.ShowInfo();
		enhance.StartEnhance();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_Enhance" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Popup_Enhance", Game.UiRoot.CurrentState);
		Assert.True(ServerItem("Warrior_14").Value > before.Value);
		Assert.True(ServerItem("Warrior_14").FusionXp > before.FusionXp);
		Assert.DoesNotContain(ServerCharacter().Inventory, i => i.Id == "Warrior_17");
		Assert.Equal(ServerItem("Warrior_14").Value, Root.Instance.Inventory.GetAllDataUnsorted().First(i => i.Id == "Warrior_14").Value);
	}

	private static InventoryData OpenUpgradeFromInventory(string itemId)
	{
		Game.PlayWarrior();
		Object.FindObjectOfType<ShortcutsUIElement>().OpenInventory();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Inventory" && !Game.UiRoot.IsInTransition(), 600);
		Game.RunUntil(() => InventoryBlindOf(itemId) != null, 300);
		InventoryBlind blind = InventoryBlindOf(itemId);
		blind.ShowInfo();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_Inventory" && !Game.UiRoot.IsInTransition(), 300);
		InventoryPopupUIScene popups = Root.Instance.Registry.GetMonoBehaviour<InventoryPopupUIScene>();
		((List<InventoryInfoPopup>)typeof(InventoryPopupUIScene).GetField("m_infoPopups", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(popups))[1].OnEnhanceButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Upgrade" && !Game.UiRoot.IsInTransition(), 1200);
		Game.RunUntil(() => false, 10);
		Assert.Equal("Menu_Upgrade", Game.UiRoot.CurrentState);
		return DataOf(blind);
	}

	private static InventoryBlind InventoryBlindOf(string itemId)
	{
		return Object.FindObjectsOfType<InventoryBlind>().FirstOrDefault(b => b.gameObject.activeInHierarchy && b.GetComponentInParent<CharacterUIInventory>() != null && DataOf(b) != null && DataOf(b).Id == itemId);
	}

	private static List<InventoryBlind> Blinds(UpgradeUICategory category)
	{
		return category.m_itemList.GetComponentsInChildren<InventoryBlind>().ToList();
	}

	private static InventoryData DataOf(InventoryBlind blind)
	{
		object package = typeof(InventoryBlind).GetField("m_inventoryDataPackage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(blind);
		return ((InventoryDataPackage)package).m_InventoryData;
	}

	private static InventoryData Copy(InventoryData item)
	{
		return new InventoryData { Id = item.Id, Name = item.Name, Type = item.Type, Subtype = item.Subtype, Value = item.Value, FusionXp = item.FusionXp };
	}

	private static InventoryData ServerItem(string id)
	{
		return ServerCharacter().Inventory.First(i => i.Id == id);
	}

	private static CharacterData ServerCharacter()
	{
		return TestServer.Server.State.Character("Warrior");
	}
}
