using System;
using System.Collections;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BattlePreparationTests
{
	[Fact]
	public void ChosenAllyShowsInThePreparationAndFightsBesideTheHero()
	{
		BattlePreparationUIScene preparation = OpenPreparation(ChapterDifficulty.Normal);
		Assert.Equal("-" + DIContainer.BalancingProvider.GetBalancingData<StageBalancingData>("Stage_c1_1_m_normal").StaminaCost, CampTests.Text(preparation, "m_costText"));
		FriendlistBlind brann = ShowAllySelection(preparation);
		brann.OnSelectButtonPressed();
		Root.Instance.Registry.GetMonoBehaviour<AllySelectionUIScene>().OnConfirmPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_BattlePreparation" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Brann", ((Text[])SceneData.GetField(preparation.CharacterSelection, "m_allyNameText"))[0].text);
		preparation.StartBattle();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Combat" && !Game.UiRoot.IsInTransition(), 2000);
		GEUnit ally = Root.Instance.Registry.GetMonoBehaviour<CoreGameplay>().FriendA;
		Assert.True(ally.IsInitialized);
		Assert.Equal("Warrior", ally.Stats.UnitType);
		Root.Instance.Registry.GetMonoBehaviour<BattleUIScene>().ToggleAutoBattle(true);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_BattleResult" && !Game.UiRoot.IsInTransition(), 3000);
		object allyResult = ((IList)SceneData.GetField(Root.Instance.Registry.GetMonoBehaviour<BattleResultUIScene>(), "m_friendSetups"))[0];
		FriendReputationDisplay reputation = (FriendReputationDisplay)SceneData.GetField(allyResult, "m_FriendReputationDisplay");
		Image reputationBar = (Image)SceneData.GetField(reputation, "m_reputationXpImage");
		Game.RunUntil(() => reputationBar.fillAmount > 0, 1500);
		Assert.True(((GameObject)SceneData.GetField(allyResult, "m_FriendRoot")).activeSelf);
		Assert.Equal("Brann", CampTests.Text(allyResult, "m_TxtPlayerName"));
		Assert.Equal(DIContainer.LocaService.Tr("friendship_level_0"), CampTests.Text(reputation, "m_reputationStateNameText"));
		Assert.Equal(DIContainer.BalancingProvider.GetBalancingData<FriendsBalancingData>("0").ReputationBattleIncrease / (float)DIContainer.BalancingProvider.GetBalancingData<FriendsBalancingData>("1").RequiredReputation, reputationBar.fillAmount);
		Root.Instance.Registry.GetMonoBehaviour<BattleResultUIScene>().GoBackToCamp();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 2000);
		FriendBundleData brannOnServer = TestServer.Server.State.Friend("standin-friend-1");
		Assert.True(brannOnServer.LastUsedCharacterTimestamp > 0);
		Assert.Equal(DIContainer.BalancingProvider.GetBalancingData<FriendsBalancingData>("0").ReputationBattleIncrease, brannOnServer.Reputation);
		preparation = OpenPreparation(ChapterDifficulty.Normal);
		ShopOfferBalancingData refresh = DIContainer.BalancingProvider.GetBalancingData<ShopOfferBalancingData>("RefreshFriendCharacter");
		int diamonds = ServerAmount(InventorySubType.Diamond);
		string log = Game.CaptureLog(() => brann = ShowAllySelection(preparation));
		Assert.DoesNotContain("Exception", log);
		Assert.True(((GameObject)SceneData.GetField(brann, "m_refreshButtonGameObject")).activeSelf);
		Assert.False(brann.SelectButton.gameObject.activeSelf);
		Assert.Equal(refresh.Price.Value.ToString(), CampTests.Text(brann, "m_refreshButtonCurrencyAmount"));
		brann.OnRefreshButtonPressed();
		Game.RunUntil(() => brann.SelectButton.gameObject.activeSelf && !Game.UiRoot.GetUIElementForState("Element_LoadingSpinner").isActiveAndEnabled, 600);
		Assert.Equal(diamonds - (int)refresh.Price.Value, ServerAmount(InventorySubType.Diamond));
		Assert.Equal(0, brannOnServer.LastUsedCharacterTimestamp);
		Assert.False(((GameObject)SceneData.GetField(brann, "m_refreshButtonGameObject")).activeSelf);
		Root.Instance.Registry.GetMonoBehaviour<AllySelectionUIScene>().OnConfirmPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_BattlePreparation" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Menu_BattlePreparation", Game.UiRoot.CurrentState);
		WorldMapTests.BackToCamp(preparation);
	}

	[Fact]
	public void AutoSelectFillsBothAllySlotsWhenTwoAlliesAreOnOffer()
	{
		BattlePreparationUIScene preparation = OpenPreparation(ChapterDifficulty.Normal);
		Text[] names = (Text[])SceneData.GetField(preparation.CharacterSelection, "m_allyNameText");
		preparation.CharacterSelection.AutoSelectFriends();
		Game.RunUntil(() => names[0].text != DIContainer.LocaService.Tr("txt_empty"), 600);
		Game.RunUntil(() => false, 30);
		Assert.Equal(new[] { "Brann", "Odo" }, new[] { names[0].text, names[1].text });
		WorldMapTests.BackToCamp(preparation);
	}

	[Fact]
	public void TooLittleStaminaOpensTheRefreshPopupWithItsTitleWhoseAdBundleRefillsOnTheServerAndWhosePaidBundleWaitsForVip()
	{
		Game.PlayWarrior();
		BattlePreparationUIScene preparation = OpenPreparation(ChapterDifficulty.Elite);
		int stamina = ServerStamina();
		Assert.Equal("Stage_c1_1_m_elite", Root.Instance.Gamestate.CurrentStageId);
		Assert.True(preparation.StaminaCost > stamina);
		preparation.StartBattle();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_Refresh" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal(stamina, ServerStamina());
		RefreshPopupUIScene popup = Root.Instance.Registry.GetMonoBehaviour<RefreshPopupUIScene>();
		Assert.Equal("Refill stamina", CampTests.Text(popup, "m_headerNameText"));
		Assert.Equal(DIContainer.LocaService.Tr("refresh_offer_stamina_desc"), CampTests.Text(popup, "m_headerDescriptionText"));
		RefreshOfferBlind adOffer = (RefreshOfferBlind)SceneData.GetField(popup, "m_leftRefreshOfferBlind");
		RefreshOfferBlind paidOffer = (RefreshOfferBlind)SceneData.GetField(popup, "m_rightRefreshOfferBlind");
		Assert.Equal(string.Format(DIContainer.LocaService.Tr("txt_refills_left"), 1), CampTests.Text(adOffer, "m_refillsText"));
		Assert.Equal(string.Format(DIContainer.LocaService.Tr("txt_refills_left"), ControllerContainer.Account.GetCurrentVipBalancingData().StaminaRefill), CampTests.Text(paidOffer, "m_refillsText"));
		Assert.Equal("+ " + DIContainer.BalancingProvider.GetBalancingData<LootBalancingData>("Loot_Stamina_Refill").Value, CampTests.Text(paidOffer, "m_refillAmountText"));
		((AnimatedButton)SceneData.GetField(paidOffer, "m_buyButton")).OnPointerClick(null);
		Game.RunUntil(() => false, 120);
		Assert.Equal("Popup_Refresh", Game.UiRoot.CurrentState);
		Assert.Equal(stamina, ServerStamina());
		((AnimatedButton)SceneData.GetField(adOffer, "m_buyButton")).OnPointerClick(null);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_BattlePreparation" && !Game.UiRoot.IsInTransition() && !Game.UiRoot.GetUIElementForState("Element_LoadingSpinner").isActiveAndEnabled, 600);
		Assert.Equal(stamina + DIContainer.BalancingProvider.GetBalancingData<LootBalancingData>("Loot_Stamina_Small").Value, ServerStamina());
		Assert.Equal(ServerStamina(), Root.Instance.Stamina.GetCurrentCurrencyValue());
		preparation.OnBackButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_WorldMap" && !Game.UiRoot.IsInTransition(), 1500);
		Game.RunUntil(() => false, 60);
		WorldMapTests.PressStageMarker(Root.Instance.Registry.GetMonoBehaviour<WorldMapUIScene>().GetComponentInChildren<ChapterMapStagesGenerator>());
		Game.RunUntil(() => false, 60);
		Assert.Equal("Menu_BattlePreparation", Game.UiRoot.CurrentState);
		WorldMapTests.BackToCamp(preparation);
	}

	private static int ServerStamina()
	{
		return ServerAmount(InventorySubType.Stamina);
	}

	private static int ServerAmount(InventorySubType currency)
	{
		return BattleTests.ServerItem(i => i.Subtype == (int)currency).Value;
	}

	private static FriendlistBlind ShowAllySelection(BattlePreparationUIScene preparation)
	{
		preparation.CharacterSelection.ShowAllySelection();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_AllySelection" && !Game.UiRoot.IsInTransition(), 600);
		AllySelectionUIScene allySelection = Root.Instance.Registry.GetMonoBehaviour<AllySelectionUIScene>();
		Game.RunUntil(() => allySelection.GetComponentsInChildren<FriendlistBlind>().Length > 1, 300);
		Game.RunUntil(() => false, 30);
		return Array.Find(allySelection.GetComponentsInChildren<FriendlistBlind>(), b => ((Text)SceneData.GetField(b, "m_txtPlayerName")).text == "Brann");
	}

	private static BattlePreparationUIScene OpenPreparation(ChapterDifficulty difficulty)
	{
		WorldMapUIScene map = WorldMapTests.OpenWorldMap(difficulty);
		return WorldMapTests.PressStageMarker(WorldMapTests.PressChapter(map, 1));
	}
}
