using System;
using System.Collections.Generic;
using System.Linq;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using Xunit;

public class LeaderboardTests
{
	[Fact]
	public void TheCampButtonOpensTheBoardsAndEachListsItsRanksFromTheServer()
	{
		Game.PlayWarrior();
		Screens.Press(FeatureType.Leaderboard, "Menu_Leaderboards");
		LeaderboardUIScene scene = Root.Instance.Registry.GetMonoBehaviour<LeaderboardUIScene>();
		Game.RunUntil(() => (bool)SceneData.GetField(scene, "m_togglesActivated"), 100);
		string[] expected = TestServer.Server.State.OtherBundles().Where(b => b.Character.CharacterId == "Warrior").GroupBy(b => b.AccountId).Select(g => g.First().PlayerName)
			.Concat(new[] { ControllerContainer.Account.PlayerName }).OrderBy(n => n).ToArray();
		List<LeaderboardRankData> power = Ranks(scene.m_powerRankings);
		Assert.Equal(expected, power.Select(r => r.Playername).OrderBy(n => n));
		Assert.Equal(Enumerable.Range(1, power.Count), power.Select(r => r.Rank));
		Assert.True(power.Zip(power.Skip(1), (a, b) => a.Combatpower >= b.Combatpower).All(x => x));
		foreach (LeaderboardUiState state in new[] { LeaderboardUiState.PvP, LeaderboardUiState.Master })
		{
			scene.GoToLeaderboardCategory((int)state);
			PvPCategoryRankings rankings = (PvPCategoryRankings)SceneData.GetField(scene, "m_" + state.ToString().ToLowerInvariant() + "Rankings");
			Game.RunUntil(() => Ranks(rankings).Count > 0, 600);
			Assert.Contains(ControllerContainer.Account.PlayerName, Ranks(rankings).Select(r => r.Playername));
			PvPRankUIElement ownRow = rankings.GetComponentsInChildren<PvPRankUIElement>().First(e => e.gameObject.name.EndsWith("(Clone)") && ((LeaderboardRankData)SceneData.GetField(e, "m_pvpRankData"))?.Playername == ControllerContainer.Account.PlayerName);
			TMPro.TextMeshProUGUI wins = (TMPro.TextMeshProUGUI)SceneData.GetField(ownRow, "m_secondDataText");
			Assert.Equal(state == LeaderboardUiState.PvP ? "Wins " + ((LeaderboardRankData)SceneData.GetField(ownRow, "m_pvpRankData")).PvpWins : null, wins.gameObject.activeSelf ? wins.text : null);
		}
		Screens.Back("Menu_Camp");
	}

	private static List<LeaderboardRankData> Ranks(PvPCategoryRankings rankings)
	{
		return rankings.GetComponentsInChildren<PvPRankUIElement>().Where(e => e.gameObject.name.EndsWith("(Clone)")).Select(e => (LeaderboardRankData)SceneData.GetField(e, "m_pvpRankData")).Where(r => r != null).ToList();
	}
}
