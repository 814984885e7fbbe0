using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SAC.Shared.Enums;
using Xunit;

public class LocaTests
{
	private static readonly Regex s_rawKey = new Regex(@"\b[A-Za-z][A-Za-z0-9]*_[A-Za-z0-9_]+\b");

	[Theory]
	[InlineData(FeatureType.Inventory, "Menu_Inventory")]
	[InlineData(FeatureType.Shop, "Menu_Shop")]
	[InlineData(FeatureType.Friends, "Menu_Friends")]
	[InlineData(FeatureType.Messages, "Menu_Messages")]
	[InlineData(FeatureType.Expedition, "Menu_Expedition")]
	[InlineData(FeatureType.Worldmap, "Menu_WorldMap")]
	[InlineData(FeatureType.Upgrade, "Menu_Upgrade")]
	[InlineData(FeatureType.Pvp, "Menu_PvP")]
	[InlineData(FeatureType.Leaderboard, "Menu_Leaderboards")]
	public void TheCampAndItsScreensShowNoRawLocaKey(FeatureType feature, string state)
	{
		Game.PlayWarrior();
		Assert.Empty(RawKeys());
		Screens.Press(feature, state);
		Assert.Empty(RawKeys());
		Screens.Back("Menu_Camp");
	}

	[Fact]
	public void EachLanguageHoldsEveryEnglishTextWithItsPlaceholdersAndTags()
	{
		Game.ReachCamp();
		Dictionary<string, string> english;
		Assert.True(DIContainer.GetLocaLoader().TryGetTexts("English", out english));
		foreach (string language in DIContainer.LocaService.SupportedLanguages)
		{
			Dictionary<string, string> texts;
			Assert.True(DIContainer.GetLocaLoader().TryGetTexts(language, out texts));
			Assert.Empty(english.Where(entry => !texts.ContainsKey(entry.Key) || Markup(texts[entry.Key]) != Markup(entry.Value)).Select(entry => language + ": " + entry.Key));
		}
	}

	private static string Markup(string text)
	{
		return string.Join(" ", Regex.Matches(text, @"\{[^}]*\}|<[^>]*>").Cast<Match>().Select(m => m.Value).OrderBy(m => m));
	}

	private static string[] RawKeys()
	{
		return UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>().Where(t => t.isActiveAndEnabled).Select(t => t.text)
			.Concat(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Where(t => t.isActiveAndEnabled).Select(t => t.text))
			.Where(text => text != null && s_rawKey.IsMatch(text)).Distinct().ToArray();
	}
}
