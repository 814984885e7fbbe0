using TMPro;
using UnityEngine;
using Xunit;

public class TutorialTests
{
	private static TutorialController Tutorials
	{
		get { return Root.Instance.Registry.GetMonoBehaviour<TutorialController>(); }
	}

	[Fact]
	public void NewPlayersFirstCampTutorialPointsAtTheWorldMapExplainsItAndIsStoredAsDone()
	{
		Game.ReachCamp(false);
		Game.RunUntil(() => Tutorials.IsTutorialActive, 300);
		Assert.Equal("CampWorldmap", Tutorials.CurrentTutorialSequence.m_SequenceName);
		Assert.Contains("Element_Tutorial", Game.UiRoot.ActiveUiElements);
		Game.PressPointedCampFeature("CampFeature_Worldmap");
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_WorldMap" && !Game.UiRoot.IsInTransition(), 2000);
		TutorialUiElement tutorialUi = Root.Instance.Registry.GetMonoBehaviour<TutorialUiElement>();
		GameObject dialog = (GameObject)SceneData.GetField(tutorialUi, "m_dialogRoot");
		Game.RunUntil(() => dialog.activeSelf, 300);
		Assert.Equal(DIContainer.LocaService.Tr("tutorial_worldmap_01"), ((TextMeshProUGUI)SceneData.GetField(tutorialUi, "m_dialogText")).text);
		Assert.True(Tutorials.IsTutorialActive);
		Assert.DoesNotContain("CampWorldmap", TestServer.Server.State.Data.TutorialProgress);
		tutorialUi.OnDialogContinuePressed();
		Game.RunUntil(() => TestServer.Server.State.Data.TutorialProgress.Contains("CampWorldmap"), 300);
		Assert.False(Tutorials.IsTutorialActive);
		Assert.Contains("CampWorldmap", ControllerContainer.Account.m_SolvedTutorials);
		Assert.Contains("CampWorldmap", TestServer.Server.State.Data.TutorialProgress);
		Game.RunUntil(() => false, 200);
		Game.RunUntil(() => !Game.UiRoot.IsInTransition() && !Game.UiRoot.ActiveUiElements.Contains("Element_LoadingSpinner"), 600);
		ControllerContainer.UiStack.Back();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && Tutorials.IsTutorialActive, 2000);
		Assert.Equal("CampInventory", Tutorials.CurrentTutorialSequence.m_SequenceName);
	}
}
