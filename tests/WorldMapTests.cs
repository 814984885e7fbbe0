using System;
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
		ChapterMapStagesGenerator generator = PressChapter(map, 1);
		Assert.Equal("Stage: Stage_c1_1_m_normal", generator.StageMarkers.Single().name);
		BattlePreparationUIScene preparation = PressStageMarker(generator);
		Assert.Equal("Stage_c1_1_m_normal", Root.Instance.Gamestate.CurrentStageId);
		preparation.OnBackButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_WorldMap" && !Game.UiRoot.IsInTransition(), 1500);
		Game.RunUntil(() => false, 100);
 		foreach (Chimera.UI.BaseUIScene sc in UnityEngine.Object.FindObjectsOfType<Chimera.UI.BaseUIScene>()) { Animator an = sc.GetComponent<Animator>(); Console.WriteLine("DBG scene " + sc.name + " " + sc.GetType().Name + " " + an.GetCurrentAnimatorStateInfo(0).IsName("Visible") + " hidden=" + an.GetCurrentAnimatorStateInfo(0).IsName("Hidden")); }
 		Console.WriteLine("DBG root next=" + SceneData.GetField(Game.UiRoot, "m_nextState") + " prev=" + SceneData.GetField(Game.UiRoot, "m_previousState") + " queue=" + Game.UiRoot.m_TransitionQueue.Count + " switch=" + Game.UiRoot.SwitchRunning);
		Console.WriteLine("DBG after prep back: " + Game.UiRoot.CurrentState + " stack=" + ((System.Collections.Stack)typeof(UiStackController).GetField("m_uiStack", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(ControllerContainer.UiStack)).Count + " blocked=" + ControllerContainer.UiStack.BlockBackBehaviour);
		map.OnBackButtonPressed();
		Game.RunUntil(() => false, 200);
		Console.WriteLine("DBG after map back 1: " + Game.UiRoot.CurrentState + " visible=" + Root.Instance.Gamestate.m_WorldChapterMapIsVisible);
		map.OnBackButtonPressed();
		Game.RunUntil(() => false, 200);
		Console.WriteLine("DBG after map back 2: " + Game.UiRoot.CurrentState);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 1500);
		Assert.Equal("Menu_Camp", Game.UiRoot.CurrentState);
	}

	internal static WorldMapUIScene OpenWorldMap(ChapterDifficulty difficulty = ChapterDifficulty.Normal)
	{
		Game.ReachCamp();
		Array.Find(UnityEngine.Object.FindObjectsOfType<CampFeature>(), f => f.name == "CampFeature_Worldmap").OnFeatureButtonPressed();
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
		generator.StageMarkers.Last().GetComponent<ForceTouchButton>().OnPointerClick(null);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_BattlePreparation" && !Game.UiRoot.IsInTransition(), 1500);
		Game.RunUntil(() => false, 30);
		return Root.Instance.Registry.GetMonoBehaviour<BattlePreparationUIScene>();
	}
}
