using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SAC.Shared.Enums;
using UnityEngine;
using Xunit;

public class TutorialTests
{
	private static TutorialController Tutorials
	{
		get { return Root.Instance.Registry.GetMonoBehaviour<TutorialController>(); }
	}

	private static TutorialController.TutorialSequence Sequence(string name, string requiredItem)
	{
		TutorialController.TutorialStep step = (TutorialController.TutorialStep)RuntimeHelpers.GetUninitializedObject(typeof(TutorialController.TutorialStep));
		step.m_StateName = "Menu_Camp";
		step.m_ButtonIdent = "CampFeature_Worldmap";
		TutorialController.RequiredItems items = new TutorialController.RequiredItems { m_RequiredItems = new List<TutorialController.RequiredItem>() };
		if (requiredItem != null)
		{
			items.m_RequiredItems.Add(new TutorialController.RequiredItem { m_NameId = requiredItem });
		}
		return new TutorialController.TutorialSequence
		{
			m_SequenceName = name,
			m_FeatureType = FeatureType.Worldmap,
			m_RequiredItemsList = requiredItem == null ? new List<TutorialController.RequiredItems>() : new List<TutorialController.RequiredItems> { items },
			m_TutorialSteps = new List<TutorialController.TutorialStep> { step }
		};
	}

	private static void EnterCampWith(TutorialController.TutorialSequence sequence)
	{
		Game.ReachCamp();
		SceneData.SetField(Tutorials, "m_tutorialSequences", new List<TutorialController.TutorialSequence> { sequence });
		Game.UiRoot.SwitchUiState("Menu_Settings");
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Settings" && !Game.UiRoot.IsInTransition(), 1000);
		Game.UiRoot.SwitchUiState("Menu_Camp");
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 1000);
	}

	[Fact]
	public void SequenceStartsInItsStatePointsAtItsButtonAndIsSavedWhenTheButtonIsPressed()
	{
		EnterCampWith(Sequence("TestWorldmap", null));
		AnimatedButton button = Object.FindObjectOfType<CampUIScene>().GetComponentInChildren<CampFeature>().GetComponent<AnimatedButton>();
		Game.RunUntil(() => button.GetComponent<TutorialInteractionElement>() != null, 300);
		Assert.True(Tutorials.IsTutorialActive);
		Assert.Contains("Element_Tutorial", Game.UiRoot.ActiveUiElements);
		Assert.Same(Object.FindObjectOfType<CampUIScene>().TutorialRoot, button.transform.parent);
		button.onClick.Invoke();
		Game.RunUntil(() => TestServer.Server.State.Data.TutorialProgress.Contains("TestWorldmap"), 300);
		Assert.False(Tutorials.IsTutorialActive);
		Assert.Contains("TestWorldmap", ControllerContainer.Account.m_SolvedTutorials);
		Assert.Contains("TestWorldmap", TestServer.Server.State.Data.TutorialProgress);
		Assert.NotSame(Object.FindObjectOfType<CampUIScene>().TutorialRoot, button.transform.parent);
	}

	[Fact]
	public void SequenceDoesNotStartWithoutItsRequiredItem()
	{
		EnterCampWith(Sequence("TestWorldmapWithItem", "OffHand_11_L11_R2"));
		Game.RunUntil(() => Tutorials.IsTutorialActive, 30);
		Assert.False(Tutorials.IsTutorialActive);
	}

	[Fact]
	public void StoryDialogShowsItsLinesInOrderAdvancesOnPressSavesAndIsNotReplayed()
	{
		Game.ReachCamp();
		StoryDialogPopupUIScene story = Root.Instance.Registry.GetMonoBehaviour<StoryDialogPopupUIScene>();
		bool finished = false;
		Assert.True(story.StartDialog("Story_Intro", () => finished = true, false));
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Popup_StoryDialog" && !Game.UiRoot.IsInTransition(), 300);
		TMPro.TextMeshProUGUI text = (TMPro.TextMeshProUGUI)typeof(StoryDialogPopupUIScene).GetField("m_LeftText", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(story);
		Game.RunUntil(() => text.text == DIContainer.LocaService.Tr("story_intro_1"), 60);
		Assert.Equal(DIContainer.LocaService.Tr("story_intro_1"), text.text);
		story.TriggerNextDialogLine();
		Game.RunUntil(() => text.text == DIContainer.LocaService.Tr("story_intro_2"), 60);
		Assert.Equal(DIContainer.LocaService.Tr("story_intro_2"), text.text);
		Assert.False(finished);
		story.TriggerNextDialogLine();
		Game.RunUntil(() => finished, 300);
		Assert.True(finished);
		Assert.Equal("Story_Intro", TestServer.Server.State.Character(Root.Instance.Character.GetCharacterName()).CharacterStatsData.LastStoryStepFinished);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 300);
		bool skipped = false;
		Assert.False(story.StartDialog("Story_Intro", () => skipped = true, false));
		Assert.True(skipped);
	}
}
