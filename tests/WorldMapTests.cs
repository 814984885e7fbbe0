using System.Linq;
using SAC.Shared.Enums;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WorldMapTests
{
	[Fact]
	public void StageMarkerOfTheChapterOpensItsBattlePreparationAndBackLeadsToTheCamp()
	{
		WorldMapUIScene map = OpenWorldMap();
		Toggle normal = map.DifficultyToggles.GetComponentsInChildren<Toggle>()[(int)ChapterDifficulty.Normal];
		normal.OnPointerClick(null);
		Assert.True(normal.isOn);
		Assert.Equal(ChapterDifficulty.Normal, Root.Instance.Gamestate.CurrentDifficulty);
		ChapterMapStagesGenerator generator = PressChapter(map, 1);
		Assert.False(map.transform.Find("Chapter2").gameObject.activeSelf);
		Assert.Equal("Stage: Stage_c1_1_m_normal", generator.StageMarkers.Single().name);
		BattlePreparationUIScene preparation = PressStageMarker(generator);
		Assert.Equal("Stage_c1_1_m_normal", Root.Instance.Gamestate.CurrentStageId);
		Assert.Equal(preparation.GetPreviewEnemyList("Stage_c1_1_m_normal").Count, preparation.GetComponentsInChildren<EnemyBlind>().Length);
		BackToCamp(preparation);
		Assert.Equal("Menu_Camp", Game.UiRoot.CurrentState);
		EffectTests.StartStageBattle();
		EffectTests.FinishBattle(true);
		map = OpenWorldMap();
		Assert.False(Root.Instance.Gamestate.m_WorldChapterMapIsVisible);
		Game.RunUntil(() => false, 150);
		Screens.Escape("Menu_WorldMap");
		Assert.True(Root.Instance.Gamestate.m_WorldChapterMapIsVisible);
		PressChapter(map, 1);
		MapBackToCamp();
		Assert.Equal("Menu_Camp", Game.UiRoot.CurrentState);
	}

	internal static WorldMapUIScene OpenWorldMap(ChapterDifficulty difficulty = ChapterDifficulty.Normal)
	{
		Game.ReachCamp();
		Game.PressCampFeature(FeatureType.Worldmap);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_WorldMap" && !Game.UiRoot.IsInTransition(), 1500);
		Game.RunUntil(() => false, 100);
		WorldMapUIScene map = Root.Instance.Registry.GetMonoBehaviour<WorldMapUIScene>();
		Toggle toggle = map.DifficultyToggles.GetComponentsInChildren<Toggle>()[(int)difficulty];
		if (!toggle.isOn)
		{
			toggle.OnPointerClick(null);
			Game.RunUntil(() => false, 100);
		}
		return map;
	}

	internal static ChapterMapStagesGenerator PressChapter(WorldMapUIScene map, int chapterId)
	{
		Transform marker = map.transform.Find("Chapter" + chapterId);
		Game.RunUntil(() => marker.gameObject.activeInHierarchy, 300);
		marker.GetComponent<Button>().OnPointerClick(null);
		Game.RunUntil(() => false, 200);
		return map.GetComponentInChildren<ChapterMapStagesGenerator>();
	}

	internal static BattlePreparationUIScene PressStageMarker(ChapterMapStagesGenerator generator)
	{
		generator.StageMarkers.First().GetComponent<ForceTouchButton>().OnPointerClick(null);
		Game.RunUntil(() => (Game.UiRoot.CurrentState == "Menu_BattlePreparation" || Game.UiRoot.CurrentState == "Popup_StoryDialog") && !Game.UiRoot.IsInTransition(), 1500);
		StoryDialogTests.ContinueStoryDialog();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_BattlePreparation" && !Game.UiRoot.IsInTransition(), 1500);
		Game.RunUntil(() => false, 30);
		return Root.Instance.Registry.GetMonoBehaviour<BattlePreparationUIScene>();
	}

	internal static void BackToCamp(BattlePreparationUIScene preparation)
	{
		preparation.OnBackButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_WorldMap" && !Game.UiRoot.IsInTransition(), 1500);
		Game.RunUntil(() => false, 60);
		MapBackToCamp();
	}

	internal static void MapBackToCamp()
	{
		WorldMapUIScene map = Root.Instance.Registry.GetMonoBehaviour<WorldMapUIScene>();
		map.OnBackButtonPressed();
		Game.RunUntil(() => false, 200);
		map.OnBackButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 1500);
	}
}
