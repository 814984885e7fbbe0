using System.Linq;
using System.Reflection;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using Xunit;

public class SkillsTests
{
	[Fact]
	public void UpgradingTheEquippedSkillInMenuSkillsSpendsASkillPointAndRaisesItsRankOnClientAndServer()
	{
		Game.PlayWarrior();
		Object.FindObjectOfType<ShortcutsUIElement>().OpenSkills();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Skills" && !Game.UiRoot.IsInTransition(), 600);
		Game.RunUntil(() => false, 10);
		Assert.Equal("Menu_Skills", Game.UiRoot.CurrentState);
		SkillsUIScene scene = Root.Instance.Registry.GetMonoBehaviour<SkillsUIScene>();
		scene.OnSkillsTogglePressed((int)SkillUIState.Active);
		Game.RunUntil(() => false, 30);
		SkillSelectionUI slot = ((SkillSelectionUI[])Field(scene, "m_activeSkillSelections"))[(int)SkillSlot.Skill1];
		int rankBefore = ServerItem("Warrior_7").Value;
		int pointsBefore = ServerPoints();
		Assert.Contains(" " + rankBefore + " - ", ((TextMeshProUGUI)Field(slot, "m_skillText")).text);
		slot.ToggleUnfold();
		SkillDetailUI detail = slot.GetComponentsInChildren<SkillDetailUI>().First(d => Field(d, "m_inventoryData") != null && ((InventoryData)Field(d, "m_inventoryData")).Id == "Warrior_7");
		detail.UpgradeSkill();
		Assert.Equal(rankBefore + 1, Root.Instance.Inventory.GetAllDataUnsorted().First(i => i.Id == "Warrior_7").Value);
		ControllerContainer.UiStack.Back();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Menu_Camp", Game.UiRoot.CurrentState);
		Assert.Equal(rankBefore + 1, ServerItem("Warrior_7").Value);
		Assert.Equal(pointsBefore - 1, ServerPoints());
	}

	[Fact]
	public void UpgradingTheEquippedSpiritShowsItsDustCostSpendsTheDustShowsItsBonusAndRaisesTheHerosArmorInBattle()
	{
		Game.PlayWarrior();
		Object.FindObjectOfType<ShortcutsUIElement>().OpenSkills();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Skills" && !Game.UiRoot.IsInTransition(), 600);
		SkillsUIScene scene = Root.Instance.Registry.GetMonoBehaviour<SkillsUIScene>();
		scene.OnSkillsTogglePressed((int)SkillUIState.Spirits);
		Game.RunUntil(() => false, 30);
		scene.ToggleSpiritSelection(0);
		Game.RunUntil(() => false, 30);
		SkillDetailUI detail = scene.GetComponentsInChildren<SkillDetailUI>().First(d => Field(d, "m_inventoryData") != null && ((InventoryData)Field(d, "m_inventoryData")).Id == "Warrior_9");
		int dust = ServerItem("Warrior_18").Value;
		detail.DisplaySpiritPopup();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_Spirit" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Popup_Spirit", Game.UiRoot.CurrentState);
		Root.Instance.Registry.GetMonoBehaviour<SpiritInfoPopupUIScene>().OnCloseButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Skills" && !Game.UiRoot.IsInTransition(), 600);
		detail.UpgradeSkill();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_NewSpirit" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Popup_NewSpirit", Game.UiRoot.CurrentState);
		float bonus = 2 * DIContainer.BalancingProvider.GetBalancingData<PassiveSkillBalancingData>("SpiritArmorRating").BonusPerLevel;
		NewSpiritPopupUIScene popup = Root.Instance.Registry.GetMonoBehaviour<NewSpiritPopupUIScene>();
		Assert.Equal(DIContainer.LocaService.Tr("SpiritArmorRating_bonus").Replace("{value}", bonus.ToString()), ((TextMeshProUGUI)Field(popup, "m_spiritPassiveBonus")).text);
		popup.OnOkButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Skills" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal(DIContainer.LocaService.Tr("SpiritArmorRating_desc").Replace("{value}", bonus.ToString()), ((TextMeshProUGUI)Field(detail, "m_skillDescription")).text);
		for (int level = 3; level <= 4; level++)
		{
			detail.UpgradeSkill();
			Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_NewSpirit" && !Game.UiRoot.IsInTransition(), 600);
			Root.Instance.Registry.GetMonoBehaviour<NewSpiritPopupUIScene>().OnOkButtonPressed();
			Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Skills" && !Game.UiRoot.IsInTransition(), 600);
		}
		detail.UpgradeSkill();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_MissingCurrency" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Not enough Spirit dust", ((TextMeshProUGUI)Field(Root.Instance.Registry.GetMonoBehaviour<MissingCurrencyPopupUIScene>(), "m_headerText")).text);
		Root.Instance.Registry.GetMonoBehaviour<MissingCurrencyPopupUIScene>().CloseMissingCurrencyPopup();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Skills" && !Game.UiRoot.IsInTransition(), 600);
		ControllerContainer.UiStack.Back();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal(4, ServerItem("Warrior_9").Value);
		Assert.Equal(dust - 20 - 30 - 40, ServerItem("Warrior_18").Value);
		GEUnit hero = EffectTests.StartStageBattle();
		float armor = Global("HeroArmor") + Global("HeroArmorPerLevel") * (hero.Stats.Level - 1);
		Assert.Equal(armor + 2 * bonus, hero.Stats.Armor.GetAttributeValueWithoutCap());
		SkillBattleTests.LeaveBattle();
	}

	private static float Global(string nameId)
	{
		return DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>(nameId).NumberValue;
	}

	private static object Field(object target, string name)
	{
		return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
	}

	private static InventoryData ServerItem(string id)
	{
		return TestServer.Server.State.Character("Warrior").Inventory.First(i => i.Id == id);
	}

	private static int ServerPoints()
	{
		return TestServer.Server.State.Character("Warrior").Inventory.First(i => i.Subtype == (int)InventorySubType.SkillPoint).Value;
	}
}
