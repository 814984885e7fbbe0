using System;
using Chimera.UI;
using UnityEngine;
using Xunit;

static class Game
{
	private static bool s_booted;

	public static UIRoot UiRoot
	{
		get { return Root.Instance.Registry.GetMonoBehaviour<UIRoot>(); }
	}

	public static void BootReturningPlayer()
	{
		if (s_booted)
		{
			return;
		}
		s_booted = true;
		GameServerStub.GameServer server = TestServer.Server;
		PlayerPrefs.filePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sac-tests-" + Guid.NewGuid() + ".json");
		Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sac-tests-" + Guid.NewGuid());
		PlayerPrefs.SetInt("TutorialIntroSequenceCompleted", 1);
		Boot.RegisterScenes();
		Boot.BuildBootScene();
		RunUntil(() => UiRoot != null && UiRoot.CurrentState == "Menu_CharacterSelection", 3000);
	}

	public static void ReachCamp()
	{
		if (Root.Instance == null)
		{
			BootReturningPlayer();
			CharacterSelectionUIScene selection = Root.Instance.Registry.GetMonoBehaviour<CharacterSelectionUIScene>();
			selection.GuestLogin();
			RunUntil(() => !string.IsNullOrEmpty(ControllerContainer.Account.GetAccountId()), 1000);
			RunUntil(() => !UiRoot.ActiveUiElements.Contains("Element_LoadingSpinner"), 1000);
			selection.StartWithCurrentCharacter();
			RunUntil(() => UiRoot.CurrentState == "Menu_Camp" && !UiRoot.IsInTransition(), 2000);
			RunUntil(() => false, 300);
		}
		else if (UiRoot.CurrentState != "Menu_Camp")
		{
			UiRoot.SwitchUiState("Menu_Camp");
		}
		RunUntil(() => UiRoot.CurrentState == "Menu_Camp" && !UiRoot.IsInTransition(), 2000);
	}

	public static void PlayWarrior()
	{
		PlayHero(ClassSelection.Warrior);
	}

	public static void PlayHero(ClassSelection hero)
	{
		ReachCamp();
		if (Root.Instance.Character.GetCharacterName() == hero.ToString())
		{
			return;
		}
		Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>().GoToAccountSettings();
		RunUntil(() => UiRoot.CurrentState == "Menu_Account" && !UiRoot.IsInTransition(), 600);
		Root.Instance.Registry.GetMonoBehaviour<AccountUIScene>().OnSwitchHeroButtonPressed();
		RunUntil(() => UiRoot.CurrentState == "Menu_CharacterSelection" && !UiRoot.IsInTransition(), 3000);
		CharacterSelectionUIScene selection = Root.Instance.Registry.GetMonoBehaviour<CharacterSelectionUIScene>();
		selection.ChangeSelectionTo((int)hero);
		RunUntil(() => false, 60);
		selection.StartWithCurrentCharacter();
		RunUntil(() => UiRoot.CurrentState == "Menu_Camp" && !UiRoot.IsInTransition() && Root.Instance.Character.GetCharacterName() == hero.ToString(), 3000);
		Assert.Equal(hero.ToString(), Root.Instance.Character.GetCharacterName());
	}

	public static void RunUntil(Func<bool> condition, int maxFrames)
	{
		for (int i = 0; i < maxFrames && !condition(); i++)
		{
			EngineLoop.RunFrames(1);
			System.Threading.Thread.Sleep(1);
		}
	}
}
