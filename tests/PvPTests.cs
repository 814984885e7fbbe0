using System;
using System.Collections;
using System.Reflection;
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
	public void OpeningTheArenaListsTheThreeEnemiesFromTheServer()
	{
		Game.ReachCamp();
		using (new Unlocked(FeatureType.Pvp))
		{
			CampFeature pvp = Array.Find(UnityEngine.Object.FindObjectsOfType<CampFeature>(), f => f.name == "CampFeature_Pvp");
			pvp.OnFeatureButtonPressed();
			RunUntilShown("Menu_PvP", 1500);
			Assert.Equal("Menu_PvP", Game.UiRoot.CurrentState);
			PvPUIScene scene = Root.Instance.Registry.GetMonoBehaviour<PvPUIScene>();
			PvPEnemySelection selection = scene.m_categoryArena.GetComponentInChildren<PvPEnemySelection>();
			IList displays = (IList)Get(selection, "m_enemyDisplays");
			string[] shown = displays.Cast<object>().Select(d => (CharacterBundleData)Get(d, "CharacterBundleData")).Select(b => b.AccountId).ToArray();
			Assert.Equal(TestServer.Server.State.Data.PvpEnemies.Select(e => e.AccountId), shown);
			Assert.Equal(displays.Cast<object>().Select(d => ((CharacterBundleData)Get(d, "CharacterBundleData")).Character.Level.ToString()), displays.Cast<object>().Select(d => ((TMPro.TMP_Text)Get(d, "LevelText")).text));
			Assert.Equal(TestServer.Server.State.Data.PvpEnemies[0].AccountId, selection.GetCurrentlySelectedEnemy().AccountId);
		}
	}

	[Fact]
	public void AReachedRewardIsClaimedOnTheServerWhenLeavingTheRewardsAndOneNotReachedStaysLocked()
	{
		using (OpenArena())
		{
			PvPUIScene scene = Root.Instance.Registry.GetMonoBehaviour<PvPUIScene>();
			CharacterData client = Root.Instance.Character.GetFullCharacterData();
			CharacterData server = TestServer.Server.State.Character(client.CharacterId);
			PvpRewardBalancingData[] rewards = TestServer.Server.State.Balancing.All<PvpRewardBalancingData>().OrderBy(r => int.Parse(r.NameId)).ToArray();
			PvpRewardBalancingData reward = rewards.First(r => !server.CharacterStatsData.PvpRewardsClaimed.Contains(r.NameId));
			int next = Array.IndexOf(rewards, reward) + 1;
			client.CharacterStatsData.PvpRewardPoints = server.CharacterStatsData.PvpRewardPoints = int.Parse(rewards[next].NameId) - 1;
			int gold = server.Inventory.First(i => i.Subtype == (int)InventorySubType.Gold).Value;
			scene.UpdateNotifcationMarkers();
			GameObject marker = Marker(scene, PvPUiState.Reward);
			Assert.True(marker.activeSelf);

			scene.GoToPvPCategory((int)PvPUiState.Reward);
			Game.RunUntil(() => Animator(scene, PvPUiState.Reward).GetCurrentAnimatorStateInfo(0).IsName("Visible"), 300);
			PvPRewardUIElement[] elements = scene.m_categoryRewards.GetComponentsInChildren<PvPRewardUIElement>().Where(e => e.gameObject.name.EndsWith("(Clone)")).ToArray();
			Assert.Equal(rewards.Length, elements.Length);
			Game.RunUntil(() => Claim(elements[next]).GetBool("Locked"), 100);
			Assert.True(Claim(elements[next]).GetBool("Locked"));
			PvPRewardUIElement element = elements[next - 1];
			Assert.False(Claim(element).GetBool("Locked"));
			element.OnClaimButtonPressed();
			Game.RunUntil(() => !marker.activeSelf, 100);
			Assert.False(marker.activeSelf);
			Assert.DoesNotContain(reward.NameId, server.CharacterStatsData.PvpRewardsClaimed);

			scene.GoToPvPCategory((int)PvPUiState.Arena);
			Game.RunUntil(() => Root.Instance.Character.GetFullCharacterData().CharacterStatsData.PvpRewardsClaimed.Contains(reward.NameId), 600);
			Assert.Contains(reward.NameId, server.CharacterStatsData.PvpRewardsClaimed);
			Assert.Contains(reward.NameId, Root.Instance.Character.GetFullCharacterData().CharacterStatsData.PvpRewardsClaimed);
			Assert.Equal(gold + reward.GoldReward, server.Inventory.First(i => i.Subtype == (int)InventorySubType.Gold).Value);
			Assert.Equal(gold + reward.GoldReward, Root.Instance.Inventory.GetStackableInventoryValueBySubType(InventorySubType.Gold));
			Assert.False(marker.activeSelf);
		}
	}

	[Fact]
	public void TheBattleReportsShowTheResultsFromTheServer()
	{
		using (OpenArena())
		{
			TestServer.Server.State.Data.PvpResults.Insert(0, new PvpResultData { EnemyCharacterId = "Archer", PlayerName = "Mira", Level = 6, PvpTime = GameServerStub.AccountState.Now - 7200, RankChange = -4, Win = false });
			TestServer.Server.State.Data.PvpResults.Insert(0, new PvpResultData { EnemyCharacterId = "Warrior", PlayerName = "Grub", Level = 4, PvpTime = GameServerStub.AccountState.Now - 120, RankChange = 12, Win = true });
			ControllerContainer.PvPData.ShowBattleReportPopup();
			RunUntilShown("Popup_BattleReport", 600);
			Assert.Equal("Popup_BattleReport", Game.UiRoot.CurrentState);
			PvPBattleReportPopupUIScene popup = Root.Instance.Registry.GetMonoBehaviour<PvPBattleReportPopupUIScene>();
			PvPBattleReportListElement[] shown = ((IList)Get(popup, "m_battleReportListElements")).Cast<PvPBattleReportListElement>().Where(e => e.gameObject.activeSelf).ToArray();
			string[] expected = TestServer.Server.State.Data.PvpResults.Select(r => r.PlayerName).Reverse().ToArray();
			Assert.Equal(expected, shown.Select(e => ((UnityEngine.UI.Text)Get(e, "m_playerNameText")).text));
			PvPBattleReportListElement won = shown.Last();
			Assert.Equal(DIContainer.LocaService.Tr("pvp_battle_report_result_victory"), ((TMP_Text)Get(won, "m_resultText")).text);
			Assert.True(((TMP_Text)Get(won, "m_rankIncreaseText")).enabled);
			Assert.Equal(string.Format(DIContainer.LocaService.Tr("pvp_battle_report_result_match_time_minutes"), 2), ((TMP_Text)Get(won, "m_matchTimeText")).text);
			PvPBattleReportListElement lost = shown[shown.Length - 2];
			Assert.Equal(DIContainer.LocaService.Tr("pvp_battle_report_result_defeat"), ((TMP_Text)Get(lost, "m_resultText")).text);
			Assert.True(((TMP_Text)Get(lost, "m_rankDecreaseText")).enabled);
			Assert.Equal(string.Format(DIContainer.LocaService.Tr("pvp_battle_report_result_match_time_hours"), 2), ((TMP_Text)Get(lost, "m_matchTimeText")).text);
			popup.OnCloseButtonPressed();
			RunUntilShown("Menu_PvP", 600);
			Assert.Equal("Menu_PvP", Game.UiRoot.CurrentState);
		}
	}

	[Fact]
	public void TheRulesPopupListsTheDailyRankRewards()
	{
		using (OpenArena())
		{
			PvPUIScene scene = Root.Instance.Registry.GetMonoBehaviour<PvPUIScene>();
			scene.m_categoryArena.DisplayPvPRules();
			RunUntilShown("Popup_PvPRules", 600);
			Assert.Equal("Popup_PvPRules", Game.UiRoot.CurrentState);
			PvPRulesPopupUIScene popup = Root.Instance.Registry.GetMonoBehaviour<PvPRulesPopupUIScene>();
			DailyRankRewardBalancingData[] ranks = TestServer.Server.State.Balancing.All<DailyRankRewardBalancingData>().ToArray();
			PvPRankRewardListElement[] shown = ((IList)Get(popup, "m_pvpRankRewardList")).Cast<PvPRankRewardListElement>().Where(e => e.gameObject.activeSelf).ToArray();
			Func<long, string> number = n => DIContainer.FormattingHelper.FormatNumberToDK((int)n);
			Assert.Equal(ranks.Select(r => r.HighestRank == r.LowestRank ? number(r.HighestRank) : number(r.HighestRank) + " - " + number(r.LowestRank)), shown.Select(e => ((TMP_Text)Get(e, "m_rankRangeText")).text));
			Assert.Equal(ranks.Select(r => number(r.GoldReward)), shown.Select(e => ((TMP_Text)Get(e, "m_goldRewardText")).text));
			popup.OnCloseButtonPressed();
			RunUntilShown("Menu_PvP", 600);
			Assert.Equal("Menu_PvP", Game.UiRoot.CurrentState);
		}
	}

	private static Unlocked OpenArena()
	{
		Game.ReachCamp();
		Unlocked unlocked = new Unlocked(FeatureType.Pvp);
		PvPUIScene scene = Root.Instance.Registry.GetMonoBehaviour<PvPUIScene>();
		bool initialized = false;
		ControllerContainer.PvPData.UpdatePlayerPvPRank(() => scene.Initialize(PvPUiState.Arena, () => initialized = true, "Menu_Camp"));
		Game.RunUntil(() => initialized, 600);
		ControllerContainer.UiStack.AddUiStateToStack("Menu_PvP", scene.ClosePvPui);
		Game.UiRoot.SwitchUiState("Menu_PvP");
		RunUntilShown("Menu_PvP", 1500);
		Game.RunUntil(() => (bool)Get(scene, "m_togglesActivated"), 100);
		return unlocked;
	}

	private static object Category(PvPUIScene scene, PvPUiState state)
	{
		return ((IList)Get(scene, "m_pvpUiCategories")).Cast<object>().First(c => (PvPUiState)Get(c, "PvPUiState") == state);
	}

	private static GameObject Marker(PvPUIScene scene, PvPUiState state)
	{
		return (GameObject)Get(Category(scene, state), "NotificationMarker");
	}

	private static Animator Animator(PvPUIScene scene, PvPUiState state)
	{
		return (Animator)Get(Category(scene, state), "CategoryAnimator");
	}

	private static Animator Claim(PvPRewardUIElement element)
	{
		return (Animator)Get(element, "m_claimAnimator");
	}

	internal static void RunUntilShown(string state, int maxFrames)
	{
		Game.RunUntil(() => Game.UiRoot.CurrentState == state && !Game.UiRoot.IsInTransition() && !Game.UiRoot.GetUIElementForState("Element_LoadingSpinner").isActiveAndEnabled, maxFrames);
	}

	internal static object Get(object target, string field)
	{
		for (Type type = target.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (info != null)
			{
				return info.GetValue(target);
			}
		}
		throw new MissingFieldException(field);
	}

	internal sealed class Unlocked : IDisposable
	{
		private readonly FeatureType m_feature;
		private readonly int m_clientLevel;
		private readonly int m_serverLevel;

		public Unlocked(FeatureType feature)
		{
			m_feature = feature;
			int level = DIContainer.BalancingProvider.GetFeatureUnlockLevel(feature);
			m_clientLevel = Client.Level;
			m_serverLevel = Server.Level;
			Client.Level = Math.Max(level, m_clientLevel);
			Server.Level = Math.Max(level, m_serverLevel);
			Client.UnlockedFeatures.Add(feature);
			Server.UnlockedFeatures.Add(feature);
		}

		private static CharacterData Client
		{
			get { return Root.Instance.Character.GetFullCharacterData(); }
		}

		private static CharacterData Server
		{
			get { return TestServer.Server.State.Character(Root.Instance.Character.GetCharacterName()); }
		}

		public void Dispose()
		{
			Client.Level = m_clientLevel;
			Server.Level = m_serverLevel;
			Client.UnlockedFeatures.Remove(m_feature);
			Server.UnlockedFeatures.Remove(m_feature);
		}
	}
}

public class PvPStartTests
{
	[Fact]
	public void StartingABattleSendsTheSelectedEnemyToTheServerAndCountsATry()
	{
		Game.ReachCamp();
		using (new PvPTests.Unlocked(FeatureType.Pvp))
		{
			CampFeature pvp = Array.Find(UnityEngine.Object.FindObjectsOfType<CampFeature>(), f => f.name == "CampFeature_Pvp");
			pvp.OnFeatureButtonPressed();
			PvPTests.RunUntilShown("Menu_PvP", 1500);
			PvPUIScene scene = Root.Instance.Registry.GetMonoBehaviour<PvPUIScene>();
			PvPEnemySelection selection = scene.m_categoryArena.GetComponentInChildren<PvPEnemySelection>();
			selection.OnSelectEnemy(1);
			CharacterBundleData enemy = selection.GetCurrentlySelectedEnemy();
			Assert.Equal(TestServer.Server.State.Data.PvpEnemies[1].AccountId, enemy.AccountId);
			CharacterData server = TestServer.Server.State.Character(Root.Instance.Character.GetCharacterName());
			int tries = server.CharacterStatsData.NumberOfPvpTriesToday;
			scene.m_categoryArena.OnStartBattleButtonPressed();
			Game.RunUntil(() => server.CharacterStatsData.NumberOfPvpTriesToday > tries && Root.Instance.Gamestate.CurrentBattleType == BattleType.PvP, 600);
			Assert.Equal(tries + 1, server.CharacterStatsData.NumberOfPvpTriesToday);
			Assert.Equal(BattleType.PvP, Root.Instance.Gamestate.CurrentBattleType);
			Assert.Same(enemy, ControllerContainer.PvPData.GetCurrentEnemyBundleData());
		}
	}
}
