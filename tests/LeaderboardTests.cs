using System.Collections.Generic;
using System.Linq;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using Xunit;

public class LeaderboardTests
{
	[Fact]
	public void TheLeaderboardShowsTheTopRanksOfThePowerBoardFromTheServer()
	{
		Game.ReachCamp();
		LeaderboardUIScene scene = Root.Instance.Registry.GetMonoBehaviour<LeaderboardUIScene>();
		bool initialized = false;
		scene.Initialize(LeaderboardUiState.Power, () => initialized = true, "Menu_Camp");
		Game.RunUntil(() => initialized, 600);
		Game.UiRoot.SwitchUiState("Menu_Leaderboards");
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Leaderboards" && !Game.UiRoot.IsInTransition(), 600);
		Assert.True(initialized);
		string[] expected = TestServer.Server.State.OtherBundles().Where(b => b.Character.CharacterId == Root.Instance.Character.GetCharacterName()).GroupBy(b => b.AccountId).Select(g => g.First().PlayerName)
			.Concat(new[] { ControllerContainer.Account.PlayerName }).ToArray();
		List<LeaderboardRankData> shown = scene.m_powerRankings.GetComponentsInChildren<PvPRankUIElement>().Where(e => e.gameObject.name.EndsWith("(Clone)"))
			.Select(e => (LeaderboardRankData)typeof(PvPRankUIElement).GetField("m_pvpRankData", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(e)).ToList();
		Assert.Equal(expected.OrderBy(n => n), shown.Select(r => r.Playername).OrderBy(n => n));
		Assert.Equal(Enumerable.Range(1, shown.Count), shown.Select(r => r.Rank));
		Assert.True(shown.Zip(shown.Skip(1), (a, b) => a.Combatpower >= b.Combatpower).All(x => x));
		scene.CloseLeaderboardUI();
	}
}
