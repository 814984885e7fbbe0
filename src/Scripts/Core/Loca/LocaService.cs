using System;
using System.Collections.Generic;
using Chimera.Library.Components.Interfaces;

public class LocaService
{
	private readonly LocaLoader m_locaLoader;
	private readonly IStorageService m_storageService;
	private readonly List<string> m_supportedLanguages;
	private readonly List<Action<string>> m_locaChangeListeners = new List<Action<string>>();

	private Dictionary<string, string> m_currentTexts = new Dictionary<string, string>();
	private Dictionary<string, string> m_fallbackTexts = new Dictionary<string, string>();

	public event Action LocaChangeFinished;

	public LocaService(LocaLoader locaLoader, IStorageService storageService, IEnumerable<string> supportedLanguages)
	{
		m_locaLoader = locaLoader;
		m_storageService = storageService;
		m_supportedLanguages = new List<string>(supportedLanguages);
	}

	public List<string> SupportedLanguages
	{
		get { return m_supportedLanguages; }
	}

	public string CurrentLanguageKey { get; private set; }

	public bool Initialized { get; private set; }

	public void AddLocaChangeListener(Action<string> listener)
	{
		if (listener != null && !m_locaChangeListeners.Contains(listener))
		{
			m_locaChangeListeners.Add(listener);
		}
	}

	public void InitDefaultLoca(Action onLocaInitialized, string languageKey, string fallbackLanguageKey)
	{
		string fallbackLanguage = IsAvailable(fallbackLanguageKey) ? fallbackLanguageKey : m_supportedLanguages.Find(IsAvailable);
		if (fallbackLanguage == null)
		{
			DebugLog.Error(GetType(), "No loca has been loaded for any supported language.");
			return;
		}

		m_locaLoader.TryGetTexts(fallbackLanguage, out m_fallbackTexts);
		ApplyLanguage(IsAvailable(languageKey) ? languageKey : fallbackLanguage);
		Initialized = true;

		if (onLocaInitialized != null)
		{
			onLocaInitialized();
		}
	}

	public void SetLanguage(string languageKey)
	{
		if (!IsAvailable(languageKey))
		{
			DebugLog.Error(GetType(), "Language " + languageKey + " is not supported or its loca has not been loaded.");
			return;
		}

		m_storageService.SetString(LanguageHelper.LanguagePrefId, languageKey);
		ApplyLanguage(languageKey);
	}

	public string Tr(string locaIdent)
	{
		string text;
		if (locaIdent == null)
		{
			return string.Empty;
		}
		if (m_currentTexts.TryGetValue(locaIdent, out text) || (m_fallbackTexts != null && m_fallbackTexts.TryGetValue(locaIdent, out text)))
		{
			return text;
		}
		return locaIdent;
	}

	private bool IsAvailable(string languageKey)
	{
		Dictionary<string, string> texts;
		return m_supportedLanguages.Contains(languageKey) && m_locaLoader.TryGetTexts(languageKey, out texts);
	}

	private void ApplyLanguage(string languageKey)
	{
		m_locaLoader.TryGetTexts(languageKey, out m_currentTexts);
		CurrentLanguageKey = languageKey;

		foreach (Action<string> listener in m_locaChangeListeners.ToArray())
		{
			listener(languageKey);
		}

		if (LocaChangeFinished != null)
		{
			LocaChangeFinished();
		}
	}
}
