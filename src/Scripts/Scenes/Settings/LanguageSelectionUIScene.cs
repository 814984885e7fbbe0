/*
 * Lets the player pick the game language from a list of flagged toggles. Initialize records the
 * screen to return to on every call, but it fills the flag sprites and switches on the current
 * language's toggle only on the first call. Toggle callbacks pass a list index that maps to a
 * language, and the localization service is updated only when that language differs.
 */
using System;
using System.Collections.Generic;
using Chimera.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script for the "Language Selection" screen functionality.
/// </summary>
internal class LanguageSelectionUIScene : BaseUIScene {
	[Serializable]
	private class LanguageSetup {
		public Language m_Language;
		public Image m_FlagImage;
		public AnimatedToggle m_Toggle;
	}

	[SerializeField]
	private List<LanguageSetup> m_languageSetups;

	private Language m_currentLanguage;
	private string m_previousUiState;
	private bool m_isInitialized = false;

	protected override void Awake() {
		base.Awake();

		m_root.Registry.AddMonoBehaviour<LanguageSelectionUIScene>( this );
	}

	public void Initialize( string previousUiState ) {
		m_previousUiState = previousUiState;
		// The return state is stored before this check, so repeat calls still update where Back
		// leads.
		if( m_isInitialized ) {
			return;
		}

		// Enum.Parse throws if the current key is not a Language member name.
		m_currentLanguage = (Language)Enum.Parse( typeof( Language ), DIContainer.LocaService.CurrentLanguageKey );

		foreach( LanguageSetup setup in m_languageSetups ) {
			Sprite flagSprite;
			if( DIContainer.AssetService.TryGetInterfaceSprite( LanguageHelper.GetFlagSpriteName( setup.m_Language ), out flagSprite ) ) {
				setup.m_FlagImage.sprite = flagSprite;
			}

			if( setup.m_Language == m_currentLanguage ) {
				setup.m_Toggle.isOn = true;
			}
		}

		m_isInitialized = true;
	}

	/// <summary>
	/// Calls made before Initialize finishes are ignored.
	/// </summary>
	public void OnLanguageSwitch( int languageId ) {
		if( m_isInitialized ) {
			// languageId is a position in m_languageSetups, not the enum value.
			SwitchLanguage( m_languageSetups[languageId].m_Language );
		}
	}

	private void SwitchLanguage( Language language ) {
		// Selecting the language already in use does nothing.
		if( language != m_currentLanguage ) {
			LanguageHelper.UpdateTextStyle( language );
			DIContainer.LocaService.SetLanguage( language.ToString() );
			m_currentLanguage = language;
		}
	}

	public void GoBackToPreviousUi() {
		m_uiRoot.SwitchUiState( m_previousUiState );
	}
}
