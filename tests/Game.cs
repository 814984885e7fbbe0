using System;
using Chimera.UI;
using SAC.Shared.Enums;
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

	public static void ReachCamp(bool followTutorials = true)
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
			if (followTutorials)
			{
				FollowCampTutorials();
			}
			CloseEntryPopups();
		}
		else if (UiRoot.CurrentState != "Menu_Camp")
		{
			Root.Instance.SACUiLoader.LoadCamp();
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
		RunUntil(() => UiRoot.CurrentState == "Menu_CharacterSelection" && !UiRoot.IsInTransition() && Root.Instance.Registry.GetMonoBehaviour<CharacterSelectionUIScene>() != null, 3000);
		RunUntil(() => false, 200);
		CharacterSelectionUIScene selection = Root.Instance.Registry.GetMonoBehaviour<CharacterSelectionUIScene>();
		selection.ChangeSelectionTo((int)hero);
		RunUntil(() => false, 60);
		selection.StartWithCurrentCharacter();
		RunUntil(() => UiRoot.CurrentState == "Menu_Camp" && !UiRoot.IsInTransition() && Root.Instance.Character.GetCharacterName() == hero.ToString(), 3000);
		Assert.Equal(hero.ToString(), Root.Instance.Character.GetCharacterName());
		FollowCampTutorials();
		CloseEntryPopups();
	}

	public static void FollowCampTutorials()
	{
		TutorialController tutorials = Root.Instance.Registry.GetMonoBehaviour<TutorialController>();
		while (tutorials.IsTutorialActive)
		{
			string featureState = tutorials.CurrentTutorialSequence.m_TutorialSteps[1].m_StateName;
			PressPointedCampFeature(tutorials.CurrentTutorialSequence.m_TutorialSteps[0].m_ButtonIdent);
			TutorialUiElement tutorialUi = Root.Instance.Registry.GetMonoBehaviour<TutorialUiElement>();
			GameObject dialog = (GameObject)SceneData.GetField(tutorialUi, "m_dialogRoot");
			RunUntil(() => UiRoot.CurrentState == featureState && dialog.activeSelf && !UiRoot.IsInTransition(), 2000);
			tutorialUi.OnDialogContinuePressed();
			RunUntil(() => false, 200);
			RunUntil(() => !UiRoot.IsInTransition() && !UiRoot.ActiveUiElements.Contains("Element_LoadingSpinner"), 600);
			ControllerContainer.UiStack.Back();
			RunUntil(() => UiRoot.CurrentState == "Menu_Camp" && !UiRoot.IsInTransition(), 2000);
			RunUntil(() => false, 30);
		}
	}

	public static void PressPointedCampFeature(string buttonName)
	{
		CampUIScene camp = Root.Instance.Registry.GetMonoBehaviour<CampUIScene>();
		RunUntil(() => camp.TutorialRoot.Find(buttonName) != null, 600);
		camp.TutorialRoot.Find(buttonName).GetComponent<AnimatedButton>().onClick.Invoke();
	}

	public static void PressCampFeature(FeatureType feature)
	{
		Root.Instance.Registry.GetMonoBehaviour<CampUIScene>().transform.Find("Features/CampFeature_" + feature).GetComponent<AnimatedButton>().onClick.Invoke();
	}

	public static void CloseEntryPopups()
	{
		for (int i = 0; i < 6; i++)
		{
			RunUntil(() => UiRoot.CurrentState.StartsWith("Popup_") && !UiRoot.IsInTransition() && UiRoot.GetUIElementForState("Element_LoadingSpinner")?.isActiveAndEnabled != true, 300);
			if (!UiRoot.CurrentState.StartsWith("Popup_"))
			{
				return;
			}
			BaseUIScene popup = Array.Find(UnityEngine.Object.FindObjectsOfType<BaseUIScene>(), scene => scene.gameObject.name == UiRoot.CurrentState);
			if (popup is SpecialOfferPopupUIScene offer)
			{
				offer.OnCloseButtonPressed();
			}
			else if (popup is RatingPopupUIScene rating)
			{
				rating.OnSkipButtonPressed();
			}
			else
			{
				popup.CloseUi();
			}
		}
	}

	// A skill button can be refused while the hero's queue holds another skill (its weapon skill): the player taps again.
	public static void PressUntil(Action press, Func<bool> done, int maxFrames)
	{
		RunUntil(() =>
		{
			if (!done())
			{
				press();
			}
			return done();
		}, maxFrames);
	}

	public static string CaptureLog(Action play)
	{
		System.IO.StringWriter log = new System.IO.StringWriter();
		System.IO.TextWriter console = Console.Out;
		Console.SetOut(log);
		try
		{
			play();
		}
		finally
		{
			Console.SetOut(console);
		}
		return log.ToString();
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
