public static class LanguageHelper
{
	public const string LanguagePrefId = "SelectedLanguage";

	public const string FlagSpritePrefix = "Flag_";

	public static string GetFlagSpriteName(Language language)
	{
		return GetFlagSpriteName(language.ToString());
	}

	public static string GetFlagSpriteName(string languageKey)
	{
		return FlagSpritePrefix + languageKey;
	}

	public static void UpdateTextStyle(Language language)
	{
		TextStyleReferencesAccessor.OnLanguageChange(language.ToString());
	}
}
