using System;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using Xunit;

public class CampTests
{
	[Fact]
	public void ResourceBarShowsTheInventoryCurrenciesAndFollowsAChange()
	{
		Game.ReachCamp();
		ResourcesUIElement bar = Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>();
		InventoryController inventory = Root.Instance.Inventory;
		int gold = inventory.GetStackableInventoryValueBySubType(InventorySubType.Gold);
		Assert.Equal(DIContainer.FormattingHelper.FormatNumberToDK(inventory.GetStackableInventoryValueBySubType(InventorySubType.Diamond)), Text(bar, "m_diamondText"));
		Assert.Equal(DIContainer.FormattingHelper.FormatNumberToDK(gold), Text(bar, "m_goldText"));
		Assert.Equal(Root.Instance.Stamina.GetCurrentCurrencyValue() + " / " + Root.Instance.Stamina.ValueMaxCap, Text(bar, "m_staminaText"));
		bar.DisplayLocalInventoryChange(InventorySubType.Gold, 25);
		string changed = Text(bar, "m_goldText");
		bar.DisplayLocalInventoryChange(InventorySubType.Gold, -25);
		Assert.Equal(DIContainer.FormattingHelper.FormatNumberToDK(gold + 25), changed);
	}

	[Fact]
	public void StaminaStartsFromTheServerAndRefillsFromTheRegenerationTimestamp()
	{
		Game.ReachCamp();
		CurrencyTimer stamina = Root.Instance.Stamina;
		CharacterData character = Root.Instance.Character.GetFullCharacterData();
		InventoryData gain = Root.Instance.Inventory.GetInventoryByType(InventoryType.Timer).Find(i => i.Subtype == (int)InventorySubType.StaminaGain);
		Assert.Equal(TestServer.Server.State.Character(character.CharacterId).Inventory.Find(i => i.Subtype == (int)InventorySubType.Stamina).Value, stamina.GetCurrentCurrencyValue());
		long timer = character.Timers[TimerType.StaminaRegeneration];
		int value = gain.Value;
		int refill = (int)DIContainer.BalancingProvider.GetBalancingData<SAC.Shared.BalancingData.GlobalBalancingData>("StaminaRefillTime").NumberValue;
		try
		{
			gain.Value = stamina.ValueMaxCap - 5;
			character.Timers[TimerType.StaminaRegeneration] = DIContainer.TimingService.GetCurrentTimestamp() - 2 * refill - 10;
			stamina.FetchUpdateFromCharacter();
			stamina.UpdateClientCurrencyValue();
			Assert.Equal(stamina.ValueMaxCap - 3, stamina.GetCurrentCurrencyValue());
			Assert.Equal(stamina.ValueMaxCap - 3, Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.Stamina));
		}
		finally
		{
			gain.Value = value;
			character.Timers[TimerType.StaminaRegeneration] = timer;
			stamina.FetchUpdateFromCharacter();
		}
	}

	[Fact]
	public void WorldmapFeatureOpensTheWorldMap()
	{
		Game.ReachCamp();
		CampFeature worldmap = Array.Find(UnityEngine.Object.FindObjectsOfType<CampFeature>(), f => f.name == "CampFeature_Worldmap");
		worldmap.OnFeatureButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_WorldMap" && !Game.UiRoot.IsInTransition(), 1500);
		Assert.Equal("Menu_WorldMap", Game.UiRoot.CurrentState);
	}

	internal static string Text(object target, string field)
	{
		object text = SceneData.GetField(target, field);
		return text is UnityEngine.UI.Text ? ((UnityEngine.UI.Text)text).text : ((TMP_Text)text).text;
	}
}
