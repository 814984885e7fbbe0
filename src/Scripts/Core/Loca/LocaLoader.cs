using System.Collections.Generic;
using System.Text;
using Chimera.AssetManagement;
using Newtonsoft.Json;

public class LocaLoader
{
	private const char PlatformSeparator = '_';

	private readonly Dictionary<string, Dictionary<string, string>> m_textsByLanguage = new Dictionary<string, Dictionary<string, string>>();

	public void InjectLocaAsset(List<UnityTextObject> locaAssets)
	{
		foreach (UnityTextObject locaAsset in locaAssets)
		{
			if (locaAsset == null || locaAsset.Data == null)
			{
				continue;
			}

			string json = Encoding.UTF8.GetString(locaAsset.Data).TrimStart('\uFEFF');
			Dictionary<string, string> texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
			if (texts == null)
			{
				DebugLog.Error(GetType(), "Loca asset " + locaAsset.name + " holds no texts.");
				continue;
			}

			m_textsByLanguage[GetLanguageKey(locaAsset.name)] = texts;
		}
	}

	public bool TryGetTexts(string languageKey, out Dictionary<string, string> texts)
	{
		texts = null;
		return !string.IsNullOrEmpty(languageKey) && m_textsByLanguage.TryGetValue(languageKey, out texts);
	}

	private static string GetLanguageKey(string locaAssetName)
	{
		int separatorIndex = locaAssetName.IndexOf(PlatformSeparator);
		return separatorIndex < 0 ? locaAssetName : locaAssetName.Substring(0, separatorIndex);
	}
}
