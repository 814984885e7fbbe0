using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests
{
	[Fact]
	public void ChoosingGermanSwitchesTheLocaAndTheTextsAndStylesBoundToLanguage()
	{
		Game.ReachCamp();
		Game.RunUntil(() => !Game.UiRoot.ActiveUiElements.Contains("Element_LoadingSpinner"), 600);
		Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>().GoToAccountSettings();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Account" && !Game.UiRoot.IsInTransition(), 600);
		AccountUIScene account = Root.Instance.Registry.GetMonoBehaviour<AccountUIScene>();
		TextMeshProUGUI level = account.transform.Find("levelText").GetComponent<TextMeshProUGUI>();
		Assert.StartsWith("Level ", level.text);
		Assert.Equal(30f, level.fontSize);
		try
		{
			ChooseLanguage(account, "German");
			Assert.Equal("German", DIContainer.LocaService.CurrentLanguageKey);
			Assert.Equal("German", PlayerPrefs.GetString(LanguageHelper.LanguagePrefId));
			Assert.StartsWith("Stufe ", level.text);
			Assert.Equal(26f, level.fontSize);
			Assert.Equal("Font_Body_German", level.font.name);
			Screens.Escape("Menu_Camp");
			Assert.Equal("Weltkarte", CampTests.Text(Root.Instance.Registry.GetMonoBehaviour<CampUIScene>().transform.Find("Features/CampFeature_Worldmap").GetComponent<CampFeature>(), "m_featureLabelText"));
			ShopTests.OpenCategory("ConsumableMerchant");
			Assert.StartsWith("Erneuerung in ", CampTests.Text(Root.Instance.Registry.GetMonoBehaviour<ShopUIScene>().VendorCategoryTopBar, "m_restockTimerText"));
			Screens.Escape("Menu_Shop");
			Screens.Escape("Menu_Camp");
			Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>().GoToAccountSettings();
			Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Account" && !Game.UiRoot.IsInTransition(), 600);
		}
		finally
		{
			ChooseLanguage(account, "English");
		}
		Assert.StartsWith("Level ", level.text);
		Assert.Equal(30f, level.fontSize);
	}

	[Fact]
	public void MovingTheSoundSliderPlaysTheExampleSoundAndTheMusicTogglePlaysItsSounds()
	{
		SettingsUIScene settings = OpenSettings();
		((Slider)SceneData.GetField(settings, "m_soundSlider")).value = 0.5f;
		Assert.Contains("Sfx_UI_Notification_01", Playing());
		AnimatedToggle music = (AnimatedToggle)SceneData.GetField(settings, "m_musicToggle");
		music.isOn = false;
		Assert.Contains("Sfx_UI_ToggleOff_01", Playing());
		music.isOn = true;
		Assert.Contains("Sfx_UI_ToggleOn_01", Playing());
		CloseSettings();
	}

	[Fact]
	public void TheNotificationTogglesShowAndStoreTheChoiceOfEachType()
	{
		SettingsUIScene settings = OpenSettings();
		SacLocalNotificationType[] types = (SacLocalNotificationType[])System.Enum.GetValues(typeof(SacLocalNotificationType));
		AnimatedToggle[] toggles = types.Select(type => settings.transform.Find("Toggle_" + type + "Notifications").GetComponent<AnimatedToggle>()).ToArray();
		Assert.All(toggles, toggle => Assert.True(toggle.isOn));
		toggles[0].OnPointerClick(null);
		Assert.Equal(0, DIContainer.StorageService.GetInt(Root.Instance.Balancing.GetSettingsNameForNotificationType(types[0]), 1));
		CloseSettings();
		OpenSettings();
		Assert.False(toggles[0].isOn);
		Assert.All(toggles.Skip(1), toggle => Assert.True(toggle.isOn));
		toggles[0].OnPointerClick(null);
		Assert.Equal(1, DIContainer.StorageService.GetInt(Root.Instance.Balancing.GetSettingsNameForNotificationType(types[0]), 0));
		CloseSettings();
	}

	[Fact]
	public void TheCreditsScrollDownSlowlyFromTheTop()
	{
		Game.ReachCamp();
		Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>().GoToAccountSettings();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Account" && !Game.UiRoot.IsInTransition(), 600);
		Root.Instance.Registry.GetMonoBehaviour<AccountUIScene>().OnCreditsButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Credits" && !Game.UiRoot.IsInTransition(), 600);
		ScrollRect credits = (ScrollRect)SceneData.GetField(Root.Instance.Registry.GetMonoBehaviour<CreditsUIScene>(), "m_creditsScrollRect");
		Game.RunUntil(() => false, 30);
		Assert.InRange(credits.verticalNormalizedPosition, 0.5f, 0.99f);
		CloseSettings();
	}

	private static SettingsUIScene OpenSettings()
	{
		Game.ReachCamp();
		Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>().GoToAccountSettings();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Account" && !Game.UiRoot.IsInTransition(), 600);
		Root.Instance.Registry.GetMonoBehaviour<AccountUIScene>().OnSettingsButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Settings" && !Game.UiRoot.IsInTransition(), 600);
		return Root.Instance.Registry.GetMonoBehaviour<SettingsUIScene>();
	}

	private static void CloseSettings()
	{
		ControllerContainer.UiStack.Back();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Account" && !Game.UiRoot.IsInTransition(), 600);
		ControllerContainer.UiStack.Back();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 600);
	}

	private static string[] Playing()
	{
		return Root.Instance.AudioManager.GetComponentsInChildren<AudioSource>().Where(source => source.isPlaying && source.clip != null).Select(source => source.clip.name).ToArray();
	}

	private static void ChooseLanguage(AccountUIScene account, string language)
	{
		account.OnLanguageButtonPressed();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_LanguageSelection" && !Game.UiRoot.IsInTransition(), 600);
		Transform selection = Game.UiRoot.UiLoader.GetLoadingInfo("Menu_LanguageSelection").m_LevelRootObject.transform;
		selection.Find("Toggle_" + language).GetComponent<AnimatedToggle>().isOn = true;
		ControllerContainer.UiStack.Back();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Account" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Menu_Account", Game.UiRoot.CurrentState);
	}
}
