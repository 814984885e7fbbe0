using System;
using System.Collections;
using System.Linq;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using Xunit;

public class PvPTests
{
	[Fact]
	public void AFightWonInTheArenaRaisesTheRankAndGrantsHonorAndBackReturnsToTheCamp()
	{
		PvPUIScene scene = OpenArena();
		object player = Get(scene.m_categoryArena, "m_playerCharacterDisplay");
		Assert.Equal(TestServer.Server.State.Data.PlayerName, CampTests.Text(player, "NameText"));
		Assert.Equal("CP " + Root.Instance.Character.GetCombatPower(), CampTests.Text(player, "CombatPowerText"));
		Assert.Equal("Rank " + TestServer.Server.State.Character("Warrior").PvpRank, CampTests.Text(player, "RankText"));
		PvPEnemySelection selection = scene.m_categoryArena.GetComponentInChildren<PvPEnemySelection>();
		IList displays = (IList)Get(selection, "m_enemyDisplays");
		string[] shown = displays.Cast<object>().Select(d => ((CharacterBundleData)Get(d, "CharacterBundleData")).AccountId).ToArray();
		Assert.Equal(TestServer.Server.State.Data.PvpEnemies.Where(e => shown.Contains(e.AccountId)).OrderByDescending(e => e.Character.PvpRank).Select(e => e.AccountId), shown);
		selection.OnSelectEnemy(1);
		CharacterBundleData enemy = selection.GetCurrentlySelectedEnemy();
		CharacterData server = TestServer.Server.State.Character("Warrior");
		int honor = Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.HonorTokens);
		scene.m_categoryArena.OnStartBattleButtonPressed();
		RunUntilShown("Menu_Combat", 3000);
		Root.Instance.Registry.GetMonoBehaviour<BattleUIScene>().ToggleAutoBattle(true);
		RunUntilShown("Menu_PvPResult", 6000);
		Assert.Equal("Menu_PvPResult", Game.UiRoot.CurrentState);
		Assert.Equal(enemy.PlayerName, TestServer.Server.State.Data.PvpResults.Last().PlayerName);
		Assert.True(TestServer.Server.State.Data.PvpResults.Last().Win);
		Assert.Equal(honor + TestServer.Server.State.Data.PvpWinHonor, Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.HonorTokens));
		Assert.Equal(server.PvpRank, Root.Instance.Character.GetFullCharacterData().PvpRank);
		Root.Instance.Registry.GetMonoBehaviour<PvPResultUi>().OnConfirmButtonPressed();
		RunUntilShown("Menu_PvP", 3000);
		Assert.Equal("Menu_PvP", Game.UiRoot.CurrentState);
		ReportsShowTheNewestFirst(Root.Instance.Registry.GetMonoBehaviour<PvPUIScene>());
		Screens.Back("Menu_Camp");
	}

	[Fact]
	public void RerollingTheOpponentsPaysTheRerollOfferOnTheServerAndShowsOtherOpponents()
	{
		PvPUIScene scene = OpenArena();
		IList displays = (IList)Get(scene.m_categoryArena.GetComponentInChildren<PvPEnemySelection>(), "m_enemyDisplays");
		Func<string[]> shown = () => displays.Cast<object>().Where(d => ((GameObject)Get(d, "DisplayRoot")).activeSelf).Select(d => ((CharacterBundleData)Get(d, "CharacterBundleData")).AccountId).ToArray();
		string[] opponents = shown();
		Func<int> gold = () => TestServer.Server.State.Character("Warrior").Inventory.First(i => i.Subtype == (int)InventorySubType.Gold).Value;
		int before = gold();
		scene.m_categoryArena.RerollEnemies();
		Game.RunUntil(() => gold() != before, 600);
		RunUntilShown("Menu_PvP", 600);
		Assert.Equal(before - (int)DIContainer.BalancingProvider.GetBalancingData<ShopOfferBalancingData>("RerollPvPEnemies").Price.Value, gold());
		Assert.Equal(3, shown().Length);
		Assert.Empty(shown().Intersect(opponents));
		Screens.Back("Menu_Camp");
	}

	[Fact]
	public void AReachedRewardIsClaimedOnTheServerWhenLeavingTheRewardsAndOneNotReachedStaysLocked()
	{
		PvPUIScene scene = OpenArena();
		CharacterData server = TestServer.Server.State.Character("Warrior");
		PvpRewardBalancingData[] rewards = TestServer.Server.State.Balancing.All<PvpRewardBalancingData>().OrderBy(r => int.Parse(r.NameId)).ToArray();
		int reached = rewards.Count(r => int.Parse(r.NameId) <= server.CharacterStatsData.PvpRewardPoints);
		int gold = Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.Gold);
		scene.GoToPvPCategory((int)PvPUiState.Reward);
		Game.RunUntil(() => false, 60);
		PvPRewardUIElement[] elements = scene.m_categoryRewards.GetComponentsInChildren<PvPRewardUIElement>().Where(e => e.gameObject.name.EndsWith("(Clone)")).ToArray();
		Assert.Equal(rewards.Length, elements.Length);
		Assert.True(Claim(elements[reached]).GetBool("Locked"));
		Assert.False(Claim(elements[0]).GetBool("Locked"));
		elements[0].OnClaimButtonPressed();
		scene.GoToPvPCategory((int)PvPUiState.Arena);
		Game.RunUntil(() => server.CharacterStatsData.PvpRewardsClaimed.Contains(rewards[0].NameId), 600);
		Assert.Contains(rewards[0].NameId, server.CharacterStatsData.PvpRewardsClaimed);
		Assert.Equal(gold + rewards[0].GoldReward, Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.Gold));
		Screens.Back("Menu_Camp");
	}

	[Fact]
	public void TheBattleReportsShowTheResultsFromTheServer()
	{
		ReportsShowTheNewestFirst(OpenArena());
		Screens.Back("Menu_Camp");
	}

	[Fact]
	public void TheRulesPopupListsTheDailyRankRewards()
	{
		PvPUIScene scene = OpenArena();
		scene.m_categoryArena.DisplayPvPRules();
		RunUntilShown("Popup_PvPRules", 600);
		PvPRulesPopupUIScene popup = Root.Instance.Registry.GetMonoBehaviour<PvPRulesPopupUIScene>();
		DailyRankRewardBalancingData[] ranks = TestServer.Server.State.Balancing.All<DailyRankRewardBalancingData>().ToArray();
		PvPRankRewardListElement[] shown = ((IList)Get(popup, "m_pvpRankRewardList")).Cast<PvPRankRewardListElement>().Where(e => e.gameObject.activeSelf).ToArray();
		Assert.Equal(ranks.Select(r => DIContainer.FormattingHelper.FormatNumberToDK(r.GoldReward)), shown.Select(e => ((TMP_Text)Get(e, "m_goldRewardText")).text));
		popup.OnCloseButtonPressed();
		RunUntilShown("Menu_PvP", 600);
		Screens.Back("Menu_Camp");
	}

	[Fact]
	public void ABlitzBattleOnAThreeStarStageSpendsATicketAndPaysItsLoot()
	{
		Game.PlayWarrior();
		Screens.Press(FeatureType.Worldmap, "Menu_WorldMap");
		BattlePreparationUIScene preparation = WorldMapTests.PressStageMarker(WorldMapTests.PressChapter(Root.Instance.Registry.GetMonoBehaviour<WorldMapUIScene>(), 1));
		Assert.Equal("Stage_c1_1_m_normal", Root.Instance.Gamestate.CurrentStageId);
		BlitzBattleButtonUiElement blitz = ((BlitzBattleButtonUiElement[])Get(preparation, "m_blitzBattleButtonUiElements"))[0];
		Assert.True(blitz.gameObject.activeSelf);
		Assert.True(((AnimatedButton)Get(blitz, "m_blitzButton")).interactable);
		int tickets = Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.BlitzbattleTicket);
		int gold = Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.Gold);
		Func<int> experience = () => TestServer.Server.State.Character("Warrior").Inventory.Where(i => i.Subtype == (int)InventorySubType.Experience).Sum(i => i.Value);
		int before = experience();
		blitz.StartBlitzBattle();
		RunUntilShown("Popup_Blitz", 600);
		Assert.Equal("Popup_Blitz", Game.UiRoot.CurrentState);
		Assert.Equal(tickets - 1, Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.BlitzbattleTicket));
		Assert.True(Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.Gold) > gold);
		object shownExperience = ((IList)Get(Root.Instance.Registry.GetMonoBehaviour<BlitzBattleRewardPopupUIScene>(), "m_currencyRewardDisplay")).Cast<object>().Single(d => (InventorySubType)Get(d, "InventorySubType") == InventorySubType.Experience);
		Assert.True(((GameObject)Get(shownExperience, "CurrencyRewardRoot")).activeSelf);
		Assert.Equal(DIContainer.FormattingHelper.FormatNumberToDK(experience() - before), ((TMP_Text)Get(shownExperience, "CurrencyRewardText")).text);
		Root.Instance.Registry.GetMonoBehaviour<BlitzBattleRewardPopupUIScene>().OnClaimButtonPressed();
		RunUntilShown("Menu_BattlePreparation", 600);
		Assert.Equal("Menu_BattlePreparation", Game.UiRoot.CurrentState);
		Screens.Back("Menu_WorldMap");
		Screens.Back("Menu_WorldMap");
		Screens.Back("Menu_Camp");
	}

	private static PvPUIScene OpenArena()
	{
		Game.PlayWarrior();
		Screens.Press(FeatureType.Pvp, "Menu_PvP");
		PvPUIScene scene = Root.Instance.Registry.GetMonoBehaviour<PvPUIScene>();
		Game.RunUntil(() => (bool)Get(scene, "m_togglesActivated"), 100);
		return scene;
	}

	private static void ReportsShowTheNewestFirst(PvPUIScene scene)
	{
		scene.GoToPvPCategory((int)PvPUiState.Rankings);
		scene.m_categoryRankings.DisplayBattleReportPopup();
		RunUntilShown("Popup_BattleReport", 600);
		PvPBattleReportPopupUIScene popup = Root.Instance.Registry.GetMonoBehaviour<PvPBattleReportPopupUIScene>();
		PvPBattleReportListElement[] shown = ((IList)Get(popup, "m_battleReportListElements")).Cast<PvPBattleReportListElement>().Where(e => e.gameObject.activeSelf).ToArray();
		PvpResultData[] results = TestServer.Server.State.Data.PvpResults.OrderByDescending(r => r.PvpTime).ToArray();
		Assert.Equal(results.Select(r => r.PlayerName), shown.Select(e => ((UnityEngine.UI.Text)Get(e, "m_playerNameText")).text));
		Assert.Equal(results.Select(r => DIContainer.LocaService.Tr(r.Win ? "pvp_battle_report_result_victory" : "pvp_battle_report_result_defeat")), shown.Select(e => ((TMP_Text)Get(e, "m_resultText")).text));
		Assert.All(shown, e => Assert.DoesNotContain("match_time", ((TMP_Text)Get(e, "m_matchTimeText")).text));
		popup.OnCloseButtonPressed();
		RunUntilShown("Menu_PvP", 600);
	}

	private static Animator Claim(PvPRewardUIElement element)
	{
		return (Animator)Get(element, "m_claimAnimator");
	}

	internal static void RunUntilShown(string state, int maxFrames)
	{
		Game.RunUntil(() => Game.UiRoot.CurrentState == state && !Game.UiRoot.IsInTransition() && !Game.UiRoot.GetUIElementForState("Element_LoadingSpinner").isActiveAndEnabled && !Game.UiRoot.GetUIElementForState("Element_Loading").IsElementVisibleByAnimation(), maxFrames);
	}

	internal static object Get(object target, string field)
	{
		return SceneData.GetField(target, field);
	}
}

static class Screens
{
	public static void Back(string state)
	{
		Game.RunUntil(() => !Game.UiRoot.IsInTransition() && !Game.UiRoot.GetUIElementForState("Element_LoadingSpinner").isActiveAndEnabled, 600);
		ControllerContainer.UiStack.Back();
		PvPTests.RunUntilShown(state, 1500);
		Assert.Equal(state, Game.UiRoot.CurrentState);
	}

	public static void Escape(string state)
	{
		Game.RunUntil(() => !Game.UiRoot.IsInTransition() && !Game.UiRoot.GetUIElementForState("Element_LoadingSpinner").isActiveAndEnabled, 600);
		UnityEngine.Input.SetKey(UnityEngine.KeyCode.Escape, true);
		Game.RunUntil(() => false, 1);
		UnityEngine.Input.SetKey(UnityEngine.KeyCode.Escape, false);
		PvPTests.RunUntilShown(state, 1500);
		Assert.Equal(state, Game.UiRoot.CurrentState);
	}

	public static void Press(FeatureType feature, string state)
	{
		Game.ReachCamp();
		Game.PressCampFeature(feature);
		PvPTests.RunUntilShown(state, 1500);
		Assert.Equal(state, Game.UiRoot.CurrentState);
	}
}
