using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SacGame;
using TMPro;
using Xunit;

public class DungeonTests
{
	[Fact]
	public void AChosenDungeonAndDifficultyOpenTheBattlePreparationOfOneOfItsStages()
	{
		OpenDungeons();
		Screens.Escape("Menu_Camp");
		Assert.NotEqual(0f, CampTests.Drag());
		IList blinds = OpenDungeons();
		List<DungeonBalancingData> dungeons = TestServer.Server.State.Balancing.All<DungeonBalancingData>();
		Assert.Equal(dungeons.Select(d => d.NameId), blinds.Cast<object>().Take(dungeons.Count).Select(b => ((DungeonBalancingData)PvPTests.Get(b, "m_dungeonBalancing")).NameId));
		((DungeonUiSceneDungeonBlind)blinds[1]).OnExploreButtonPressed();
		PvPTests.RunUntilShown("Menu_DifficultySelection", 1500);
		Screens.Escape("Menu_Dungeon");
		((DungeonUiSceneDungeonBlind)blinds[1]).OnExploreButtonPressed();
		PvPTests.RunUntilShown("Menu_DifficultySelection", 1500);
		DungeonDifficultyUiScene difficulties = Root.Instance.Registry.GetMonoBehaviour<DungeonDifficultyUiScene>();
		IList difficultyBlinds = (IList)PvPTests.Get(difficulties, "m_difficultyBinds");
		Assert.Equal(dungeons[1].DifficultyStages.Count, difficultyBlinds.Cast<DungeonDifficultyUIDifficultyBlind>().Count(b => b.gameObject.activeSelf));
		((DungeonDifficultyUIDifficultyBlind)difficultyBlinds[0]).OnSelectButtonPressed();
		PvPTests.RunUntilShown("Menu_BattlePreparation", 1500);
		Assert.Equal("Menu_BattlePreparation", Game.UiRoot.CurrentState);
		Assert.Contains(Root.Instance.Gamestate.CurrentStageId, dungeons[1].DifficultyStages[1]);
		Close(Root.Instance.Registry.GetMonoBehaviour<BattlePreparationUIScene>(), "Menu_DifficultySelection");
		Close(difficulties, "Menu_Dungeon");
		Screens.Escape("Menu_Camp");
	}

	[Fact]
	public void ADungeonWithNoChancesLeftOffersARefreshInsteadOfItsDifficulties()
	{
		IList blinds = OpenDungeons();
		DungeonUiSceneDungeonBlind gold = blinds.Cast<DungeonUiSceneDungeonBlind>().First(b => ((DungeonBalancingData)PvPTests.Get(b, "m_dungeonBalancing")).NameId == "Dungeon_Gold");
		Assert.Equal("0/3", ((TMP_Text)PvPTests.Get(gold, "m_txtChances")).text);
		gold.OnExploreButtonPressed();
		PvPTests.RunUntilShown("Popup_Refresh", 600);
		Assert.Equal("Popup_Refresh", Game.UiRoot.CurrentState);
		Screens.Back("Menu_Dungeon");
		Close(Root.Instance.Registry.GetMonoBehaviour<DungeonUiScene>(), "Menu_Camp");
	}

	private static IList OpenDungeons()
	{
		Game.PlayWarrior();
		Screens.Press(FeatureType.Dungeon, "Menu_Dungeon");
		return (IList)PvPTests.Get(Root.Instance.Registry.GetMonoBehaviour<DungeonUiScene>(), "m_dungeonBlinds");
	}

	private static void Close(Chimera.UI.BaseUIScene scene, string state)
	{
		scene.OnBackButtonPressed();
		PvPTests.RunUntilShown(state, 1500);
		Assert.Equal(state, Game.UiRoot.CurrentState);
	}
}
