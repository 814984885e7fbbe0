using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StoryDialogTests
{
	[Fact]
	public void FirstChaptersStoryDialogShowsOnceBeforeItsStagesPreparationAndIsContinuedThroughItsButton()
	{
		ChapterMapStagesGenerator generator = WorldMapTests.PressChapter(WorldMapTests.OpenWorldMap(), 1);
		generator.StageMarkers.First().GetComponent<ForceTouchButton>().OnPointerClick(null);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_StoryDialog" && !Game.UiRoot.IsInTransition(), 1500);
		StoryDialogPopupUIScene story = Root.Instance.Registry.GetMonoBehaviour<StoryDialogPopupUIScene>();
		TextMeshProUGUI text = (TextMeshProUGUI)SceneData.GetField(story, "m_LeftText");
		Button button = ((GameObject)SceneData.GetField(story, "m_LeftBtn")).GetComponent<Button>();
		Game.RunUntil(() => text.text == DIContainer.LocaService.Tr("story_intro_1"), 60);
		Assert.Equal(DIContainer.LocaService.Tr("story_intro_1"), text.text);
		Assert.Equal(DIContainer.LocaService.Tr("class_name_seraphim"), ((TextMeshProUGUI)SceneData.GetField(story, "m_LeftName")).text);
		button.OnPointerClick(null);
		Game.RunUntil(() => text.text == DIContainer.LocaService.Tr("story_intro_2"), 60);
		Assert.Equal(DIContainer.LocaService.Tr("story_intro_2"), text.text);
		Assert.Equal("Popup_StoryDialog", Game.UiRoot.CurrentState);
		button.OnPointerClick(null);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_BattlePreparation" && !Game.UiRoot.IsInTransition(), 1500);
		Assert.Equal("Menu_BattlePreparation", Game.UiRoot.CurrentState);
		Assert.Equal("Stage_c1_1_m_normal", Root.Instance.Gamestate.CurrentStageId);
		Assert.Equal("Story_Intro", TestServer.Server.State.Character(Root.Instance.Character.GetCharacterName()).CharacterStatsData.LastStoryStepFinished);
		Game.RunUntil(() => false, 30);
		WorldMapTests.BackToCamp(Root.Instance.Registry.GetMonoBehaviour<BattlePreparationUIScene>());
		generator = WorldMapTests.PressChapter(WorldMapTests.OpenWorldMap(), 1);
		bool shown = false;
		generator.StageMarkers.First().GetComponent<ForceTouchButton>().OnPointerClick(null);
		Game.RunUntil(() => (shown |= Game.UiRoot.CurrentState == "Popup_StoryDialog") || Game.UiRoot.CurrentState == "Menu_BattlePreparation" && !Game.UiRoot.IsInTransition(), 1500);
		Assert.False(shown);
		Assert.Equal("Menu_BattlePreparation", Game.UiRoot.CurrentState);
	}

	internal static void ContinueStoryDialog()
	{
		StoryDialogPopupUIScene story = Root.Instance.Registry.GetMonoBehaviour<StoryDialogPopupUIScene>();
		for (int press = 0; press < 20 && Game.UiRoot.CurrentState == "Popup_StoryDialog"; press++)
		{
			foreach (string side in new[] { "m_LeftBtn", "m_RightBtn" })
			{
				((GameObject)SceneData.GetField(story, side)).GetComponent<Button>().OnPointerClick(null);
			}
			Game.RunUntil(() => Game.UiRoot.CurrentState != "Popup_StoryDialog", 30);
		}
	}
}
