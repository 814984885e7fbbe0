using System;
using UnityEngine;
using Xunit;

public class FreshInstallTests
{
	[Fact]
	public void AfterTheIntroBattleNoBattleIsLeftAndBackWorksInTheCamp()
	{
		GameServerStub.GameServer server = TestServer.Server;
		PlayerPrefs.filePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sac-tests-" + Guid.NewGuid() + ".json");
		Boot.RegisterScenes();
		Boot.BuildBootScene();
		Game.RunUntil(() => Game.UiRoot != null && Game.UiRoot.CurrentState == "Menu_CharacterSelection" && !Game.UiRoot.IsInTransition(), 5000);
		Assert.Equal(1, PlayerPrefs.GetInt("TutorialIntroSequenceCompleted"));
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<Battlefield>());
		CharacterSelectionUIScene selection = Root.Instance.Registry.GetMonoBehaviour<CharacterSelectionUIScene>();
		selection.GuestLogin();
		Game.RunUntil(() => !string.IsNullOrEmpty(ControllerContainer.Account.GetAccountId()) && !Game.UiRoot.ActiveUiElements.Contains("Element_LoadingSpinner"), 1000);
		selection.StartWithCurrentCharacter();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 2000);
		Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>().GoToAccountSettings();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Account" && !Game.UiRoot.IsInTransition() && !Game.UiRoot.GetUIElementForState("Element_LoadingSpinner").isActiveAndEnabled, 600);
		ControllerContainer.UiStack.Back();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Menu_Camp", Game.UiRoot.CurrentState);
	}
}
