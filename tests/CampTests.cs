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
		Game.PressCampFeature(FeatureType.Worldmap);
		PvPTests.RunUntilShown("Menu_WorldMap", 1500);
		Assert.Equal("Menu_WorldMap", Game.UiRoot.CurrentState);
	}

	[Fact]
	public void EachCampButtonShowsItsOwnNameAndUnlockLevel()
	{
		Game.ReachCamp();
		CampFeature[] features = Root.Instance.Registry.GetMonoBehaviour<CampUIScene>().transform.Find("Features").GetComponentsInChildren<CampFeature>();
		Assert.Equal(11, features.Length);
		foreach (CampFeature feature in features)
		{
			FeatureType type = (FeatureType)SceneData.GetField(feature, "m_featureType");
			Assert.Equal(DIContainer.LocaService.Tr("ui_menu_camp_feature_" + type.ToString().ToLowerInvariant()), Text(feature, "m_featureLabelText"));
			Assert.Equal(string.Format(DIContainer.LocaService.Tr("generic_txt_levelnumber"), Root.Instance.Unlocks.GetFeatureUnlockLevel(type)), Text(feature, "m_featureLockedText"));
		}
	}

	[Fact]
	public void ALockedCampButtonTellsAtWhichLevelItsFeatureUnlocks()
	{
		Game.ReachCamp();
		Assert.False(Root.Instance.Unlocks.IsFeatureUnlocked(FeatureType.Dungeon));
		Game.PressCampFeature(FeatureType.Dungeon);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_Notification" && !Game.UiRoot.IsInTransition(), 600);
		NotificationPopupUIScene popup = UnityEngine.Object.FindObjectOfType<NotificationPopupUIScene>();
		string text = Text(popup, "m_notificationText");
		popup.OnAcceptButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Dungeons unlocks at level 8.", text);
		Assert.Equal("Menu_Camp", Game.UiRoot.CurrentState);
	}

	internal static float Drag()
	{
		Transform camera = Root.Instance.Registry.GetMonoBehaviour<Camp>().CameraScrollCamp.transform;
		float x = camera.localPosition.x;
		Input.mousePosition = new Vector3(300f, 300f, 0f);
		Input.SetMouseButton(0, true);
		Game.RunUntil(() => false, 1);
		Input.mousePosition = new Vector3(700f, 300f, 0f);
		Game.RunUntil(() => false, 1);
		Input.SetMouseButton(0, false);
		Game.RunUntil(() => false, 1);
		return camera.localPosition.x - x;
	}

	internal static string Text(object target, string field)
	{
		object text = SceneData.GetField(target, field);
		return text is UnityEngine.UI.Text ? ((UnityEngine.UI.Text)text).text : ((TMP_Text)text).text;
	}
}
