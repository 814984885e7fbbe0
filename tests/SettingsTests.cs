using TMPro;
using UnityEngine;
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
		}
		finally
		{
			ChooseLanguage(account, "English");
		}
		Assert.StartsWith("Level ", level.text);
		Assert.Equal(30f, level.fontSize);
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
