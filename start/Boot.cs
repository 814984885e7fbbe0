// The start's Unity part: the scenes that the game loads by name, and the boot scene that holds Root.
using System;
using System.Collections.Generic;
using Chimera.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Boot
{
	private static readonly Dictionary<string, string[]> s_uiStates = new Dictionary<string, string[]>
	{
		{ "Menu_Account", new[] { "AccountUIScene" } },
		{ "Menu_About", new[] { "AboutUIScene" } },
		{ "Menu_BattlePreparation", new[] { "BattlePreparationUIScene" } },
		{ "Menu_BattleResult", new[] { "BattleResultUIScene" } },
		{ "Menu_Camp", new[] { "CampUIScene" } },
		{ "Menu_CharacterSelection", new[] { "CharacterSelectionUIScene" } },
		{ "Menu_Combat", new[] { "BattleUIScene", "TutorialIntroSequenceController", "WaitForUserInput" } },
		{ "Menu_Credits", new[] { "CreditsUIScene" } },
		{ "Menu_Defeat", new[] { "BattleLostUIScene" } },
		{ "Menu_DifficultySelection", new[] { "SacGame.DungeonDifficultyUiScene" } },
		{ "Menu_Dungeon", new[] { "SacGame.DungeonUiScene" } },
		{ "Menu_EnemyIntro", new[] { "EnemyIntroductionUIScene", "Chimera.UI.BaseUIDisabler" } },
		{ "Menu_Expedition", new[] { "HarvestUIScene" } },
		{ "Menu_Friends", new[] { "FriendlistUIScene" } },
		{ "Menu_Gacha", new[] { "GachaUIScene" } },
		{ "Menu_Inventory", new[] { "CharacterUIScene" } },
		{ "Menu_LanguageSelection", new[] { "LanguageSelectionUIScene" } },
		{ "Menu_Leaderboards", new[] { "LeaderboardUIScene" } },
		{ "Menu_Messages", new[] { "MessageUIScene" } },
		{ "Menu_Missions", new[] { "MissionUIScene" } },
		{ "Menu_Pause", new[] { "PauseUIScene" } },
		{ "Menu_PvP", new[] { "PvPUIScene" } },
		{ "Menu_PvPDefeat", new[] { "PvPDefeatUi" } },
		{ "Menu_PvPResult", new[] { "PvPResultUi" } },
		{ "Menu_Settings", new[] { "SettingsUIScene" } },
		{ "Menu_Shop", new[] { "ShopUIScene" } },
		{ "Menu_Skills", new[] { "SkillsUIScene" } },
		{ "Menu_TutorialIntro", new[] { "TutorialIntroUIScene" } },
		{ "Menu_Upgrade", new[] { "UpgradeUIScene" } },
		{ "Menu_Vip", new[] { "VipUIScene" } },
		{ "Menu_WorldMap", new[] { "WorldMapUIScene" } },
		{ "Popup_AllySelection", new[] { "AllySelectionUIScene" } },
		{ "Popup_BattleReport", new[] { "PvPBattleReportPopupUIScene" } },
		{ "Popup_Blitz", new[] { "BlitzBattleRewardPopupUIScene" } },
		{ "Popup_Confirmation", new[] { "ConfirmationPopupUIScene" } },
		{ "Popup_DailyReward", new[] { "DailyLoginRewardPopupUIScene" } },
		{ "Popup_Enhance", new[] { "UpgradeUIPopupEnhanced" } },
		{ "Popup_Events", new[] { "EventPopupUIScene" } },
		{ "Popup_Evolve", new[] { "UpgradeUIPopupEvolve", "Chimera.UI.BaseUIDisabler" } },
		{ "Popup_Forge", new[] { "UpgradeUIPopupForge" } },
		{ "Popup_Friend", new[] { "FriendInfoPopupUIScene" } },
		{ "Popup_GCIncentive", new[] { "IncentivePopupUIScene" } },
		{ "Popup_Inventory", new[] { "InventoryPopupUIScene" } },
		{ "Popup_LevelUp", new[] { "LevelUpPopupUIScene" } },
		{ "Popup_MissingCurrency", new[] { "MissingCurrencyPopupUIScene" } },
		{ "Popup_NewSpirit", new[] { "NewSpiritPopupUIScene" } },
		{ "Popup_Notification", new[] { "NotificationPopupUIScene" } },
		{ "Popup_PvPRules", new[] { "PvPRulesPopupUIScene" } },
		{ "Popup_Rating", new[] { "RatingPopupUIScene" } },
		{ "Popup_Refresh", new[] { "RefreshPopupUIScene" } },
		{ "Popup_Rename", new[] { "PlayerRenamePopupUIScene" } },
		{ "Popup_Revive", new[] { "RevivePopupUIScene" } },
		{ "Popup_SearchFriend", new[] { "SearchFriendPopupUIScene" } },
		{ "Popup_SpecialOffer", new[] { "SpecialOfferPopupUIScene" } },
		{ "Popup_Spirit", new[] { "SpiritInfoPopupUIScene" } },
		{ "Popup_Stamina", new[] { "StaminaPopupUIScene" } },
		{ "Popup_StoryDialog", new[] { "StoryDialogPopupUIScene" } },
		{ "Element_CurrencyPreview", new[] { "CurrencyPreviewUIElement" } },
		{ "Element_EnemyPreview", new[] { "EnemyPreviewUIElement" } },
		{ "Element_ItemPreview", new[] { "ItemPreviewUIElement" } },
		{ "Element_Loading", new[] { "LoadingUIScene" } },
		{ "Element_LoadingSpinner", new[] { "BaseUIElement", "RotateLoadingSpinner", "Chimera.UI.BaseUIDisabler" } },
		{ "Element_Resources", new[] { "ResourcesUIElement", "Chimera.UI.BaseUIDisabler" } },
		{ "Element_Shortcuts", new[] { "ShortcutsUIElement" } },
		{ "Element_Tutorial", new[] { "TutorialUiElement" } },
		{ "Element_Victory", new[] { "BaseUIElement" } },
		{ "Toast", new[] { "UIToastsElement" } },
		{ "Overlay_Blur", new[] { "UIOverlayBlurred", "ScreenBlur" } },
		{ "Overlay_Transparent", new[] { "UIOverlayPreviousStateHookedTransparent" } }
	};

	private static readonly Dictionary<string, string[]> s_visibleEvents = new Dictionary<string, string[]>
	{
		{ "Menu_TutorialIntro", new[] { "3", "OnIntroFinished" } },
		{ "Menu_BattleResult", new[] { "0", "SpawnHero", "0.5", "ShowStarRating" } },
		{ "Menu_EnemyIntro", new[] { "0.5", "TriggerEnemyIntroductionSkill", "2", "StartNextWave", "2", "SwitchUIToBattle" } }
	};

	private static readonly string[] s_bootObjects = { "SACAssetProvider", "TutorialController", "CharacterSlotHandler", "DeviceClass", "GlobalAmbient", "ReflectionManager" };

	public static void RegisterScenes()
	{
		Prefabs.Register();
		MenuScenes.Register();
		SceneManager.RegisterScene("SplashScreen", "SplashScreen", AddSplashAnimation, typeof(SplashScreen));
		SceneManager.RegisterScene("UIRoot", "UIRoot", SetLoadingInfos, typeof(UILoader), typeof(UIRoot));
		SceneManager.RegisterScene("CharacterSelection", "CharacterSelection", typeof(CharacterSelectionScene));
		SceneManager.RegisterScene("Camp", "Camp", Prefabs.AddAmbientSound, typeof(Camp));
		SceneManager.RegisterScene("Gacha", "Gacha", GachaScenes.SetUpChests, typeof(GachaScene), typeof(GachaChestRotator));
		SceneManager.RegisterScene("Battleground", "Battleground", Prefabs.SetUpBattleground, typeof(Battlefield), typeof(CoreGameplay), typeof(EnemyFactory));
		foreach (KeyValuePair<string, string[]> state in s_uiStates)
		{
			SceneManager.RegisterScene(state.Key, state.Key, AddVisibilityController, Array.ConvertAll(state.Value, GameType));
		}
	}

	public static Root BuildBootScene()
	{
		GameObject root = new GameObject("Root");
		root.SetActive(false);
		Root component = root.AddComponent<Root>();
		MenuScenes.SetUpAudio(component.AudioManager);
		foreach (string type in s_bootObjects)
		{
			GameObject child = new GameObject(type);
			child.transform.SetParent(root.transform, false);
			child.AddComponent(GameType(type));
		}
		Prefabs.SetUpRoot(component);
		ArenaScenes.SetUpSlots(root.GetComponentInChildren<CharacterSlotHandler>(true));
		TutorialScenes.SetUpSequences(root.GetComponentInChildren<TutorialController>(true));
		root.SetActive(true);
		DebugScenes.NewDebugMenu();
		return component;
	}

	private static void SetLoadingInfos(GameObject uiRoot)
	{
		UILoader loader = uiRoot.GetComponent<UILoader>();
		foreach (KeyValuePair<string, string[]> state in s_uiStates)
		{
			UISceneType type = state.Key.StartsWith("Element_") || state.Key == "Toast" ? UISceneType.UIElement
				: state.Key.StartsWith("Overlay_") ? UISceneType.Overlay : UISceneType.UIScene;
			loader.m_sceneLoadingInfos.Add(new UILoadingInfo { m_StateName = state.Key, m_LevelName = state.Key, m_UiSceneType = type, m_LoadAsynch = true });
		}
	}

	private static Type GameType(string name)
	{
		foreach (Type type in typeof(Root).Assembly.GetTypes())
		{
			if (type.FullName == name || type.Name == name)
			{
				return type;
			}
		}
		throw new TypeLoadException(name);
	}

	private static void AddSplashAnimation(GameObject splash)
	{
		RuntimeAnimatorController controller = new RuntimeAnimatorController();
		controller.AddLayer("Base Layer", "Splash");
		controller.AddState("Base Layer", "Splash", 1f);
		controller.AddEvent("Base Layer", "Splash", 1f, "OnAnimationFinished");
		splash.AddComponent<Animator>().runtimeAnimatorController = controller;
	}

	private static void AddVisibilityController(GameObject sceneRoot)
	{
		RuntimeAnimatorController controller = SceneData.VisibilityController("Hidden");
		string[] visibleEvent;
		if (s_visibleEvents.TryGetValue(sceneRoot.name, out visibleEvent))
		{
			for (int i = 0; i < visibleEvent.Length; i += 2)
			{
				controller.AddEvent("Visibility", "Visible", float.Parse(visibleEvent[i], System.Globalization.CultureInfo.InvariantCulture), visibleEvent[i + 1]);
			}
		}
		Animator animator = sceneRoot.GetComponent<Animator>() ?? sceneRoot.AddComponent<Animator>();
		animator.runtimeAnimatorController = controller;
		Prefabs.SetUpUiState(sceneRoot);
		Prefabs.SetUpEffectParts(sceneRoot);
		ShopScenes.SetUp(sceneRoot);
		SocialScenes.SetUp(sceneRoot);
		CampScenes.SetUp(sceneRoot);
		WorldMapScenes.SetUp(sceneRoot);
		InventoryScenes.SetUp(sceneRoot);
		MenuScenes.SetUp(sceneRoot);
		RewardScenes.SetUp(sceneRoot);
		GachaScenes.SetUp(sceneRoot);
		SpecialOfferScenes.SetUp(sceneRoot);
		ArenaScenes.SetUp(sceneRoot);
		TutorialScenes.SetUp(sceneRoot);
		UpgradeScenes.SetUp(sceneRoot);
		SkillScenes.SetUp(sceneRoot);
	}
}
