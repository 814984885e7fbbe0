using System;
using System.Linq;
using System.Reflection;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using Xunit;

public class UpgradeTests
{
	[Fact]
	public void EnhancingAnUncommonWeaponWithAnotherRaisesItsLevelUpToTheRarityMaxAndUsesUpTheMaterial()
	{
		UpgradeUICategoryEnhance enhance = Select<UpgradeUICategoryEnhance>(0, "Warrior_15");
		Blind(enhance.m_itemList, "Warrior_17").ShowInfo();
		enhance.StartEnhance();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_Enhance" && !Game.UiRoot.IsInTransition(), 600);
		Game.RunUntil(() => false, 300);
		Assert.Equal("Popup_Enhance", Game.UiRoot.CurrentState);
		int level = ServerItem("Warrior_15").Value;
		Assert.InRange(level, 2, 10);
		Assert.DoesNotContain(ServerCharacter().Inventory, i => i.Id == "Warrior_17");
		Assert.Equal("+" + (level - 1) + " " + DIContainer.LocaService.Tr("txt_level"), CampTests.Text(Root.Instance.Registry.GetMonoBehaviour<UpgradeUIPopupEnhanced>(), "m_txtLevelUps"));
		Root.Instance.Registry.GetMonoBehaviour<UpgradeUIPopupEnhanced>().OnOkPressed();
		Leave();
	}

	[Fact]
	public void EvolvingACommonWeaponShowsTheUncommonCostsAndTurnsItIntoTheUncommonWeapon()
	{
		UpgradeUICategoryEvolve evolve = Select<UpgradeUICategoryEvolve>(1, "Warrior_14");
		Assert.Equal("200", CampTests.Text(evolve, "m_txtGoldCost"));
		Assert.Equal(new[] { "2/1", "6/2" }, evolve.GetComponentsInChildren<UpgradeUIEvolveMaterial>().Select(m => CampTests.Text(m, "m_txtAmount")).OrderBy(t => t));
		int gold = ServerGold();
		evolve.StartEvolving();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_Evolve" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Popup_Evolve", Game.UiRoot.CurrentState);
		Assert.Equal("MainHand_Warrior_1_2", TestServer.Server.State.Balancing.NameOf(ServerItem("Warrior_14").Name));
		Assert.Equal(gold - 200, ServerGold());
		UpgradeUIPopupEvolve popup = Root.Instance.Registry.GetMonoBehaviour<UpgradeUIPopupEvolve>();
		Assert.Equal(new[] { "Common", "Uncommon" }, new[] { CampTests.Text(popup, "m_txtOldItemRarity"), CampTests.Text(popup, "m_txtNewItemRarity") });
		popup.OnOkPressed();
		Leave();
	}

	[Fact]
	public void ForgingTheBlueprintShowsItsGoldAndIronCostsAndAddsARune()
	{
		UpgradeUICategoryForge forge = Select<UpgradeUICategoryForge>(2, "Warrior_12");
		int iron = ServerItem("Warrior_10").Value;
		int runes = ServerItem("Warrior_11").Value;
		int gold = ServerGold();
		Assert.Equal("100", CampTests.Text(forge, "m_txtGoldCost"));
		Assert.Equal(iron + "/2", CampTests.Text(forge.GetComponentInChildren<UpgradeUIEvolveMaterial>(), "m_txtAmount"));
		forge.StartForging();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_Forge" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Popup_Forge", Game.UiRoot.CurrentState);
		Assert.Equal(new[] { iron - 2, runes + 1, gold - 100 }, new[] { ServerItem("Warrior_10").Value, ServerItem("Warrior_11").Value, ServerGold() });
		Root.Instance.Registry.GetMonoBehaviour<UpgradeUIPopupForge>().OnOkPressed();
		Leave();
	}

	private static T Select<T>(int category, string itemId) where T : UpgradeUICategory
	{
		Game.PlayWarrior();
		Game.PressCampFeature(FeatureType.Upgrade);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Upgrade" && !Game.UiRoot.IsInTransition(), 1200);
		UpgradeUIScene upgrade = Root.Instance.Registry.GetMonoBehaviour<UpgradeUIScene>();
		new Action[] { upgrade.OpenEnhanceCategory, upgrade.OpenEvolveCategory, upgrade.OpenForgeCategory }[category]();
		Game.RunUntil(() => false, 60);
		UpgradeUIItemSelection selection = upgrade.GetComponentsInChildren<UpgradeUIItemSelection>()[category];
		Blind(selection.m_itemList, itemId).ShowInfo();
		Game.RunUntil(() => false, 120);
		return upgrade.GetComponentInChildren<T>();
	}

	private static void Leave()
	{
		Game.RunUntil(() => !Game.UiRoot.IsInTransition() && Game.UiRoot.CurrentState == "Menu_Upgrade", 600);
		Root.Instance.Registry.GetMonoBehaviour<UpgradeUIScene>().CloseUpgradeUi();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 1200);
	}

	private static InventoryBlind Blind(UpgradeUIItemList list, string itemId)
	{
		return list.GetComponentsInChildren<InventoryBlind>().First(b => ((InventoryDataPackage)SceneData.GetField(b, "m_inventoryDataPackage"))?.m_InventoryData.Id == itemId);
	}

	private static InventoryData ServerItem(string id)
	{
		return ServerCharacter().Inventory.First(i => i.Id == id);
	}

	private static int ServerGold()
	{
		return ServerCharacter().Inventory.First(i => i.Subtype == (int)InventorySubType.Gold).Value;
	}

	private static CharacterData ServerCharacter()
	{
		return TestServer.Server.State.Character("Warrior");
	}
}
