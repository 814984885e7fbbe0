using System.Collections.Generic;
using System.Linq;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using Xunit;

public class InventoryTests
{
	[Fact]
	public void TheCampsInventoryListsTheItemsShowsMaxLevelStatAndSkillAndSavesTheEquippedWeaponOnClose()
	{
		OpenInventory();
		UIElementAttributes attributes = Root.Instance.Registry.GetMonoBehaviour<UIElementAttributes>();
		ToggleAttributes(attributes, "Visible");
		Assert.True(int.Parse(CampTests.Text(attributes, "m_txtCombatPowerValue")) > 0);
		List<InventoryBlind> blinds = ShownBlinds();
		Assert.Equal(Root.Instance.Inventory.GetDisplayedInventoryCount(), blinds.Select(b => DataOf(b).Id).Distinct().Count());
		InventoryInfoPopup popup = Select(blinds.First(b => DataOf(b).Id == "Warrior_15"));
		Assert.Equal(DIContainer.LocaService.Tr("txt_fusion_level") + " 1/10", ((TMPro.TMP_Text)SceneData.GetField(SceneData.GetField(popup, "m_itemInfoBox"), "m_txtFusionLevel")).text);
		Assert.Equal(DIContainer.LocaService.Tr("attribute_attackpowerflat"), ((TMPro.TMP_Text)SceneData.GetField(SceneData.GetField(popup, "m_itemInfoBox"), "m_txtPrimaryStatType")).text);
		Assert.Equal(DIContainer.LocaService.Tr("SkillHeroWarriorDeadlyStrike_name"), ((TMPro.TMP_Text)SceneData.GetField(popup, "m_txtSkillName")).text);
		popup.OnEquipButtonPressed();
		Assert.Equal("Warrior_15", Root.Instance.Character.GetEquippedInventory(InventorySubType.MainHand).Id);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Inventory" && !Game.UiRoot.IsInTransition(), 300);
		Assert.Equal(DIContainer.LocaService.Tr("txt_bag") + " " + Root.Instance.Inventory.GetDisplayedInventoryCount() + " / " + Root.Instance.Character.GetInventoryCapacity(), CampTests.Text(Root.Instance.Registry.GetMonoBehaviour<CharacterUIScene>().GetComponentInChildren<CharacterUIInventory>(), "m_txtInventoryCount"));
		ToggleAttributes(attributes, "Hidden");
		InventoryInfoPopup potion = Select(ShownBlinds().First(b => DataOf(b).Id == "Warrior_8"));
		Assert.Equal(new[] { "Common - Potion", "Use it in battle." }, new[] { "m_txtItemDesc", "m_txtFusionLevel" }.Select(f => ((TMPro.TMP_Text)SceneData.GetField(SceneData.GetField(potion, "m_itemInfoBox"), f)).text));
		potion.ClosePopup();
		CloseInventory();
		Assert.Equal("Warrior_15", ServerCharacter().EquippedItems[InventorySubType.MainHand]);
	}

	[Fact]
	public void TheCharacterScreenNamesTheHeroAndItsCombatPowerAndEachBoughtBagExpansionShowsItsSlotsAtOnceAndCostsWhatTheButtonShowed()
	{
		OpenInventory();
		CharacterUIScene screen = Root.Instance.Registry.GetMonoBehaviour<CharacterUIScene>();
		Assert.Equal("Warrior", CampTests.Text(screen, "m_txtName"));
		Assert.Equal("CP " + Root.Instance.Character.GetCombatPower(), CampTests.Text(screen, "m_txtCombatPower"));
		CharacterUIInventory inventory = screen.InventoryUI;
		AnimatedButton button = inventory.transform.Find("ExpansionButton").GetComponent<AnimatedButton>();
		int price = (int)DIContainer.BalancingProvider.GetBalancingData<ShopOfferBalancingData>("ExpandInventorySlots").Price.Value;
		for (int bought = 1; bought <= 2; bought++)
		{
			int diamonds = BattleTests.ServerItem(i => i.Subtype == (int)InventorySubType.Diamond).Value;
			int capacity = Root.Instance.Character.GetInventoryCapacity();
			Assert.Equal((bought * price).ToString(), CampTests.Text(inventory, "m_txtInventoryExpansionPrice"));
			button.onClick.Invoke();
			string bag = DIContainer.LocaService.Tr("txt_bag") + " " + Root.Instance.Inventory.GetDisplayedInventoryCount() + " / ";
			Game.RunUntil(() => Root.Instance.Character.GetInventoryCapacity() > capacity && CampTests.Text(inventory, "m_txtInventoryCount") == bag + Root.Instance.Character.GetInventoryCapacity(), 300);
			Assert.Equal(bag + Root.Instance.Character.GetInventoryCapacity(), CampTests.Text(inventory, "m_txtInventoryCount"));
			Assert.True(button.interactable);
			Assert.Equal(Root.Instance.Character.GetFreeInventoryCapacity(), ((List<GameObject>)SceneData.GetField(inventory, "m_emptySlotInstances")).Count(s => s.activeInHierarchy));
			Assert.Equal(((bought + 1) * price).ToString(), CampTests.Text(inventory, "m_txtInventoryExpansionPrice"));
			Assert.Equal(diamonds - bought * price, BattleTests.ServerItem(i => i.Subtype == (int)InventorySubType.Diamond).Value);
		}
		CloseInventory();
	}

	[Fact]
	public void SellingAnUnequippedWeaponPaysItsSellValueAndTheServerRemovesItOnClose()
	{
		OpenInventory();
		InventoryBlind spare = ShownBlinds().First(b => DataOf(b).Id == "Warrior_17");
		string soldId = DataOf(spare).Id;
		int gold = Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.Gold);
		int serverGold = ServerCharacter().Inventory.First(i => i.Subtype == (int)InventorySubType.Gold).Value;
		Select(spare).OnSellButtonPressed();
		Assert.Equal(gold + 10, Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.Gold));
		CloseInventory();
		Assert.Equal(serverGold + 10, ServerCharacter().Inventory.First(i => i.Subtype == (int)InventorySubType.Gold).Value);
		Assert.DoesNotContain(ServerCharacter().Inventory, i => i.Id == soldId);
	}

	[Fact]
	public void TheEnhanceButtonOfAnItemLeavesTheInventoryForTheUpgradeScreenWithThatItem()
	{
		OpenInventory();
		Select(ShownBlinds().First(b => DataOf(b).Id == "Warrior_14")).OnEnhanceButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Upgrade" && !Game.UiRoot.IsInTransition(), 1200);
		Assert.Equal("Menu_Upgrade", Game.UiRoot.CurrentState);
		Root.Instance.Registry.GetMonoBehaviour<UpgradeUIScene>().CloseUpgradeUi();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Inventory" && !Game.UiRoot.IsInTransition(), 1200);
		Assert.Equal("Menu_Inventory", Game.UiRoot.CurrentState);
		Game.RunUntil(() => false, 60);
		CloseInventory();
	}

	[Fact]
	public void AnItemsInfoPopupShowsOnlyItsOwnSectionsAndAMaterialsWhereToGetListOpensThatFeature()
	{
		OpenInventory();
		InventoryInfoPopup potion = Select(ShownBlinds().First(b => DataOf(b).Id == "Warrior_8"));
		Assert.False(((Component)SceneData.GetField(potion, "m_equipButton")).gameObject.activeInHierarchy);
		Assert.False(((Component)SceneData.GetField(potion, "m_txtRequiredLevelHeader")).gameObject.activeInHierarchy);
		Assert.DoesNotContain((List<TMPro.TextMeshProUGUI>)SceneData.GetField(potion, "m_txtStatNames"), t => t.gameObject.activeInHierarchy);
		ClosePopup(potion);
		InventoryInfoPopup sword = Select(ShownBlinds().First(b => DataOf(b).Id == "Warrior_15"));
		Assert.False(((Component)SceneData.GetField(sword, "m_txtNonEquipmentDescription")).gameObject.activeInHierarchy);
		ClosePopup(sword);
		InventoryInfoPopup iron = Select(ShownBlinds().First(b => DataOf(b).Id == "Warrior_10"));
		Game.RunUntil(() => false, 30);
		List<LootLocationGoToListElement> sources = iron.GetComponentsInChildren<LootLocationGoToListElement>().ToList();
		Assert.Equal(new[] { "Dungeons Low", "Expeditions High" }, sources.Select(s => CampTests.Text(s, "m_lootFeatureNameText") + " " + CampTests.Text(s, "m_lootChanceText")));
		sources[0].GetComponentInChildren<AnimatedButton>().onClick.Invoke();
		PvPTests.RunUntilShown("Menu_Dungeon", 1500);
		Assert.Equal("Menu_Dungeon", Game.UiRoot.CurrentState);
		Game.RunUntil(() => false, 60);
		Screens.Escape("Menu_Inventory");
		CloseInventory();
	}

	private static void OpenInventory()
	{
		Game.PlayWarrior();
		Game.PressCampFeature(FeatureType.Inventory);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Inventory" && !Game.UiRoot.IsInTransition() && ShownBlinds().Count == Root.Instance.Inventory.GetDisplayedInventoryCount(), 1200);
		Game.RunUntil(() => false, 60);
	}

	private static void ToggleAttributes(UIElementAttributes attributes, string state)
	{
		attributes.ToggleAttributeWindow();
		Animator window = (Animator)SceneData.GetField(attributes, "m_attributeUIAnimator");
		Game.RunUntil(() => window.GetCurrentAnimatorStateInfo(0).IsName(state), 120);
		Assert.True(window.GetCurrentAnimatorStateInfo(0).IsName(state));
		Assert.Equal(state == "Visible", attributes.IsAttributeWindowOpen);
	}

	private static InventoryInfoPopup Select(InventoryBlind blind)
	{
		blind.ShowInfo();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_Inventory" && !Game.UiRoot.IsInTransition(), 300);
		Assert.Equal("Popup_Inventory", Game.UiRoot.CurrentState);
		return ((List<InventoryInfoPopup>)SceneData.GetField(Root.Instance.Registry.GetMonoBehaviour<InventoryPopupUIScene>(), "m_infoPopups"))[1];
	}

	private static void ClosePopup(InventoryInfoPopup popup)
	{
		popup.ClosePopup();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Inventory" && !Game.UiRoot.IsInTransition(), 300);
	}

	private static void CloseInventory()
	{
		Root.Instance.Registry.GetMonoBehaviour<CharacterUIScene>().CloseInventory();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 600);
		Game.RunUntil(() => false, 60);
	}

	private static List<InventoryBlind> ShownBlinds()
	{
		return UnityEngine.Object.FindObjectsOfType<InventoryBlind>().Where(b => b.gameObject.activeInHierarchy && b.GetComponentInParent<CharacterUIInventory>() != null).ToList();
	}

	private static InventoryData DataOf(InventoryBlind blind)
	{
		return ((InventoryDataPackage)SceneData.GetField(blind, "m_inventoryDataPackage")).m_InventoryData;
	}

	private static CharacterData ServerCharacter()
	{
		return TestServer.Server.State.Character("Warrior");
	}
}
