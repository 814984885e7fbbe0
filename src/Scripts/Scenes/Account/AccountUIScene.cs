/*
 * Drives the account menu. It shows the character's class, level, language flag, player name and
 * account id, and lets the player link the account to Facebook or the platform achievement
 * service, switch hero, rename, and open the settings, credits, about, language and support
 * screens. Initialize stores the state to return to and calls RefreshUI, which fills the labels
 * and ends in RefreshLoggedInState; that updates both connect sections and finishes with
 * UpdateAccountInfo. Linking runs as a chain of callbacks: a login callback, then a link callback
 * that writes storage keys and the social id, then a rename to the social user name before the
 * spinner is hidden. Sub-screens are looked up through the root registry and pushed on the UI
 * stack with their back handler.
 */
using Chimera.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;

public class AccountUIScene : BaseUIScene {
    [SerializeField] private TextMeshProUGUI m_classNameText;
    [SerializeField] private TextMeshProUGUI m_levelText;
    [SerializeField] private Image m_classImage;
    [SerializeField] private Text m_playerNameText;
    [SerializeField] private TextMeshProUGUI m_accountIdText;
    [SerializeField] private AnimatedButton m_btnConnectToFacebook;
    [SerializeField] private TextMeshProUGUI m_txtBtnConnectToFacebook;
    [SerializeField] private TextMeshProUGUI m_txtConnectToFacebook;
    [SerializeField] private AnimatedButton m_btnConnectToAchievementService;
    [SerializeField] private TextMeshProUGUI m_txtBtnConnectToAchievementService;
    [SerializeField] private TextMeshProUGUI m_txtConnectToAchievementService;
    [SerializeField] private RawImage m_playerSocialAvatar;
    [SerializeField] private Image m_languageImage;
    [SerializeField] private Image m_achievementServiceIcon;

    /// <summary>
    /// Copied from the root's sprite assignment in Awake; Initialize looks up the class avatar in
    /// it.
    /// </summary>
    private SpriteAssignment m_avatarSprites;
    /// <summary>
    /// Filled on first use in OnCharacterSelectionLoadingFinished, after the CharacterSelection
    /// scene has loaded.
    /// </summary>
    private CharacterSelectionScene m_characterSelectionScene;
    /// <summary>
    /// UI state name handed to Initialize; CloseAccountUiScene switches back to it.
    /// </summary>
    private string m_previousUiState;

    /// <summary>
    /// Looks the scene up in the root registry on every read instead of caching it, so a scene that
    /// registers after this one's Awake is still found; the properties below work the same way.
    /// </summary>
    private CharacterSelectionUIScene m_characterSelectionUiScene {
        get { return m_root.Registry.GetMonoBehaviour<CharacterSelectionUIScene>(); }
    }

    private PlayerRenamePopupUIScene m_playerRenamePopupUiScene {
        get { return m_root.Registry.GetMonoBehaviour<PlayerRenamePopupUIScene>(); }
    }

    private SettingsUIScene m_settingsUiScene {
        get { return m_root.Registry.GetMonoBehaviour<SettingsUIScene>(); }
    }

    private LanguageSelectionUIScene m_languageSelectionUiScene {
        get { return m_root.Registry.GetMonoBehaviour<LanguageSelectionUIScene>(); }
    }

    private AboutUIScene m_aboutUiScene {
        get { return m_root.Registry.GetMonoBehaviour<AboutUIScene>(); }
    }

    private CreditsUIScene m_creditsUiScene {
        get { return m_root.Registry.GetMonoBehaviour<CreditsUIScene>(); }
    }

    protected override void Awake() {
        base.Awake();

        // Registration and the localisation subscription happen only when a root exists; without
        // one the scene is neither registered nor refreshed on language change.
        if (m_root != null) {
            m_root.Registry.AddMonoBehaviour(this);
            m_avatarSprites = m_root.SpriteAssignment;
            // Removed again in OnDestroy so the service does not call into a destroyed scene.
            DIContainer.LocaService.LocaChangeFinished += OnLocaChange;
        }
    }

    void OnDestroy() {
        // Runs even when Awake skipped the subscription; removing a handler that was never added
        // leaves a C# event unchanged.
        DIContainer.LocaService.LocaChangeFinished -= OnLocaChange;
    }

    private void OnLocaChange() {
        // Hands RefreshUI to the root's WaitForGameObjectEnabled with this object, so the
        // retranslation is tied to the menu's enabled state rather than run directly inside the
        // event.
        m_root.WaitForGameObjectEnabled(gameObject, RefreshUI);
    }

    /// <summary>
    /// Must run before the menu is shown: it records where CloseAccountUiScene returns to, fills
    /// the text through RefreshUI, then sets the images that do not depend on language.
    /// </summary>
    public void Initialize(string previousUiState) {
        m_previousUiState = previousUiState;
        RefreshUI();

        Sprite classImageResource;
        // The sprite key is built from the character name, so a name X looks up Avatar_X; if the
        // lookup fails the previous sprite stays.
        if (m_avatarSprites.TryGetSprite("Avatar_" + m_root.Character.GetCharacterName(), out classImageResource)) {
            m_classImage.sprite = classImageResource;
        }

        Sprite achievementServiceIcon;
        // The logo key is Logo plus a suffix chosen for the current social type; SetNativeSize
        // then sizes the image to the chosen sprite.
        if (m_root.SpriteAssignment.TryGetSprite("Logo" + ControllerContainer.SocialData.GetAchievementServiceIconSuffix(DIContainer.AchievementService.GetSocialType()), out achievementServiceIcon)) {
            m_achievementServiceIcon.sprite = achievementServiceIcon;
            m_achievementServiceIcon.SetNativeSize();
        }

        ControllerContainer.SocialData.SetSocialAvatar(this, m_playerSocialAvatar);

        ControllerContainer.UpsightController.SetMilestone(UpsightScope.account_menu, 0);
    }

    public void RefreshUI() {
        // Champion level is shown only when the character is at MaxLevel and has at least one
        // champion level. With MaxLevel 50, level 50 and champion level 3 the label reads the
        // champion text plus 3; at level 50 with champion level 0 it reads the level text plus 50.
        bool playerIsMaxLevel = m_root.Character.GetCurrentLevel() == m_root.Character.MaxLevel && m_root.Character.GetCurrentChampionLevel() > 0;

        // The key is lower-cased, so a character name X becomes class_name_x.
        string className = DIContainer.LocaService.Tr("class_name_" + m_root.Character.GetCharacterName().ToLower());
        string level = playerIsMaxLevel ? DIContainer.LocaService.Tr("generic_txt_championlevel") + " " + m_root.Character.GetCurrentChampionLevel() : DIContainer.LocaService.Tr("txt_level") + " " + m_root.Character.GetCurrentLevel();

        m_classNameText.text = className;
        m_levelText.text = level;

        Sprite countryFlagIconSprite = null;
        // If no flag sprite exists for the current language the previous flag stays.
        if (DIContainer.AssetService.TryGetInterfaceSprite(LanguageHelper.GetFlagSpriteName(DIContainer.LocaService.CurrentLanguageKey), out countryFlagIconSprite)) {
            m_languageImage.sprite = countryFlagIconSprite;
        }

        // Also refreshes both connect sections and, through them, the player name and account id.
        RefreshLoggedInState();
    }

    public void OnCloseButtonPressed() {
        // Closing goes through the UI stack's Back; CloseAccountUiScene is what switches to the
        // stored previous state.
        ControllerContainer.UiStack.Back();
    }

    public void CloseAccountUiScene() {
        m_uiRoot.SwitchUiState(m_previousUiState);
    }

    #region Change Character

    /// <summary>
    /// Tears down the current UI (stack cleared, state removed) before showing the camp loading
    /// screen, whose action switches the main UI state to StartUp. Loading then continues in
    /// OnCharacterSelectionUiLoaded and OnCharacterSelectionLoadingFinished.
    /// </summary>
    public void OnSwitchHeroButtonPressed() {
        m_root.AudioManager.PlayFromAsset("Mus_Character");

        ControllerContainer.UiStack.ClearStack();

        m_uiRoot.RemoveUiState();

        m_root.Registry.GetMonoBehaviour<LoadingUIScene>().SetLoadingActions(null, () => {
            m_root.SACUiLoader.SwitchUiMainState(UIMainState.StartUp, OnCharacterSelectionUiLoaded, false);
        }, null, null, true, LoadingScreenType.Camp);
    }

    private void OnCharacterSelectionUiLoaded() {
        // The CharacterSelection scene is loaded only after the StartUp UI is in place.
        m_root.SceneLoader.LoadScene("CharacterSelection", OnCharacterSelectionLoadingFinished);
    }

    private void OnCharacterSelectionLoadingFinished() {

        DIContainer.StorageService.SetInt("LastLoadedCharacter", -1);

        // The character name must match a ClassSelection member exactly, or Enum.Parse throws. It
        // is read before UpdateCharacterDatas runs and is captured by the callback as the class to
        // preselect.
        ClassSelection currentClass = (ClassSelection)System.Enum.Parse(typeof(ClassSelection), m_root.Character.GetCharacterName());

        m_root.ContentLoader.UpdateCharacterDatas(() => {

            // Initialises the selection UI with the refreshed character data, preselecting the
            // current class, when that UI scene is registered.
            if (m_characterSelectionUiScene != null) {
                m_characterSelectionUiScene.Initialize(m_root.ContentLoader.LoadedCharacterDatas, currentClass);
                m_characterSelectionUiScene.InitializeRotateBySwipe();
            }

            if (m_characterSelectionScene == null) {
                m_characterSelectionScene = m_root.Registry.GetMonoBehaviour<CharacterSelectionScene>();
            }

            m_characterSelectionScene.InitializeCharacters(m_root.ContentLoader.LoadedCharacterDatas);
            // The loading screen is hidden only as the callback of adding the character selection
            // state, so it stays up until that state is in place.
            m_uiRoot.AddUiState("Menu_CharacterSelection", m_root.Registry.GetMonoBehaviour<LoadingUIScene>().HideLoadingScreen);
        });
    }


    #endregion

    public void OnChangeNameButtonPressed() {
        // The rename popup is pushed on the UI stack and initialised only in the callback of
        // adding its state.
        m_uiRoot.AddUiState("Popup_Rename", () => {
            ControllerContainer.UiStack.AddUiStateToStack("Popup_Rename", m_playerRenamePopupUiScene.CloseRenamePopup);
            m_playerRenamePopupUiScene.Initialize();
        });
    }

    public void UpdateAccountInfo() {
        m_playerNameText.text = ControllerContainer.Account.PlayerName;

        string accountIdString = ControllerContainer.Account.GetAccountId();
        // The localised text is a format string whose first placeholder receives the account id.
        m_accountIdText.text = string.Format(DIContainer.LocaService.Tr("ui_popup_account_txt_accountid"), accountIdString);
    }

    #region Connect to Achievement Service

    /// <summary>
    /// The spinner is hidden in every branch of the login callback below except the one that starts
    /// linking, where OnAchievementServiceLinkedCallback hides it.
    /// </summary>
    public void OnAchievementServiceConnectButtonPressed() {
        m_uiRoot.ShowUIElement("Element_LoadingSpinner");

        ControllerContainer.SocialData.AuthenticateWithAchievementServiceIfNeeded(AchievementServiceLoginCallback);
    }

    /// <summary>
    /// Three outcomes. If login failed, a failure popup is shown. If login worked but the account
    /// data has no id for the current platform, linking starts. Otherwise the account already holds
    /// an id, so the state is only refreshed, with a warning if the service still reports not
    /// logged in. The Game Center text is used only for SocialType.Gamecenter, and the Google Play
    /// text for any other type.
    /// </summary>
    private void AchievementServiceLoginCallback(bool achievementServiceLoginResult) {
        if (!achievementServiceLoginResult) {
            RefreshLoggedInState();
            m_root.HideLoadingSpinner();

            DIContainer.PopupService.DisplayNotificationPopup(DIContainer.AchievementService.GetSocialType() == SocialType.Gamecenter ? "txt_gamecenter_login_fail" : "txt_googleplay_login_fail");
        } else if ((DIContainer.AchievementService.GetSocialType() == SocialType.Gamecenter && string.IsNullOrEmpty(ControllerContainer.Account.GetSocialIdFromAccountData(SocialType.Gamecenter))) || (DIContainer.AchievementService.GetSocialType() == SocialType.Googleplay && string.IsNullOrEmpty(ControllerContainer.Account.GetSocialIdFromAccountData(SocialType.Googleplay)))) {
            ControllerContainer.SocialData.ConnectAccountToPlatform(DIContainer.AchievementService.GetSocialType(), OnAchievementServiceLinkedCallback);
        } else {
            m_root.HideLoadingSpinner();

            if (!ControllerContainer.SocialData.IsLoggedInWithAchievementService()) {
                // a different account was taken by logging in with the platform (gamecenter or google play) so we display a notification popup 
                DIContainer.PopupService.DisplayNotificationPopup("popup_notification_txt_socialaccounttaken");
            }

            RefreshLoggedInState();
        }
    }

    /// <summary>
    /// On success the social id is stored and the name changes to the social user name, and the
    /// spinner is hidden only after that rename completes. RefreshLoggedInState runs straight away
    /// at the end, before the rename finishes.
    /// </summary>
    private void OnAchievementServiceLinkedCallback(bool success) {
        if (success) {
            DIContainer.PopupService.DisplayNotificationPopup(DIContainer.AchievementService.GetSocialType() == SocialType.Gamecenter ? "popup_notification_txt_successfullylinked_gamecenter" : "popup_notification_txt_successfullylinked_googleplay");
            // only set the storage service login key and the login platform, if we don't have a facebook account attached already to the user
            if (string.IsNullOrEmpty(ControllerContainer.Account.GetSocialIdFromAccountData(SocialType.Facebook))) {
                // Removes the guestaccountid key, records the service's platform as the last login
                // and stores the plugin's service id under that platform's login key.
                DIContainer.StorageService.DeleteKey("guestaccountid");
                ControllerContainer.Account.SetLastLoginPlatform(DIContainer.AchievementService.GetSocialType().ToString());
                string fbLoginKey = ControllerContainer.SocialData.GetStorageServiceLoginKey(DIContainer.AchievementService.GetSocialType());
                DIContainer.StorageService.SetString(fbLoginKey, ControllerContainer.SocialData.GetAchievementServiceIdFromPlugin());
            }

            ControllerContainer.Account.UpdateAccountDataSocialId(ControllerContainer.SocialData.GetAchievementServiceIdFromPlugin(), DIContainer.AchievementService.GetSocialType());
            ControllerContainer.Account.ChangeNameToSocialUserName(() => {
                m_root.HideLoadingSpinner();
                UpdateAccountInfo();
            });
        } else {
            DIContainer.PopupService.DisplayNotificationPopup(DIContainer.AchievementService.GetSocialType() == SocialType.Gamecenter ? "txt_gamecenter_login_fail" : "txt_googleplay_login_fail");
            m_root.HideLoadingSpinner();
        }
        RefreshLoggedInState();
    }

    #endregion

    #region Connect to Facebook

    /// <summary>
    /// The same button toggles. When logged in it logs out and refreshes with the connected state
    /// forced off; otherwise it starts the Facebook login.
    /// </summary>
    public void OnFacebookConnectButtonPressed() {
        bool isFacebookConnected = ControllerContainer.SocialData.IsLoggedInWithFacebook();
        if (isFacebookConnected) {
            // Disconnect...
            DIContainer.FacebookService.Logout();
            // true forces the disconnected text even if the login check still reports connected
            // right after Logout.
            RefreshFacebookLoggedInState(true);
        } else {
            // Connect...
            ControllerContainer.SocialData.LoginFacebook(FacebookLoginCallback);
        }
    }

    /// <summary>
    /// After a successful login, linking starts only when the account has no Facebook id yet, and
    /// the spinner is shown only if ConnectAccountToPlatform returns true. A failed login just
    /// refreshes both sections.
    /// </summary>
    private void FacebookLoginCallback(bool success) {
        if (!success) {
            RefreshLoggedInState();
            return;
        }

        if (string.IsNullOrEmpty(ControllerContainer.Account.GetSocialIdFromAccountData(SocialType.Facebook))) {
            if (ControllerContainer.SocialData.ConnectAccountToPlatform(SocialType.Facebook, OnFacebookLinkedCallback)) {
                m_uiRoot.ShowUIElement("Element_LoadingSpinner");
            }
        } else {
            if (!ControllerContainer.SocialData.IsLoggedInWithFacebook()) {
                // a different account was taken by logging in with facebook so we display a notification popup 
                DIContainer.PopupService.DisplayNotificationPopup("popup_notification_txt_socialaccounttaken");
            }

            RefreshLoggedInState();
        }
    }

    /// <summary>
    /// Unlike the achievement path, Facebook becomes the last login platform and its login key is
    /// written whenever linking succeeds; the guest id is deleted only if the account has no id for
    /// the achievement service's platform. The plugin's Facebook id is written with the invariant
    /// culture, so the stored string does not depend on the device locale.
    /// </summary>
    private void OnFacebookLinkedCallback(bool success) {
        if (success) {
            DIContainer.PopupService.DisplayNotificationPopup("popup_notification_txt_successfullylinked_facebook");

            if (string.IsNullOrEmpty(ControllerContainer.Account.GetSocialIdFromAccountData(DIContainer.AchievementService.GetSocialType()))) {
                DIContainer.StorageService.DeleteKey("guestaccountid");
            }
            ControllerContainer.Account.SetLastLoginPlatform("Facebook");
            DIContainer.StorageService.SetString(ControllerContainer.SocialData.GetStorageServiceLoginKey(SocialType.Facebook), ControllerContainer.SocialData.GetFacebookIdFromPlugin().ToString(System.Globalization.CultureInfo.InvariantCulture));
            ControllerContainer.Account.UpdateAccountDataSocialId(ControllerContainer.Account.GetSocialIdFromAccountData(SocialType.Facebook), SocialType.Facebook);
            ControllerContainer.Account.ChangeNameToSocialUserName(() => {
                m_root.HideLoadingSpinner();
                UpdateAccountInfo();
            });
        } else {
            m_root.HideLoadingSpinner();
        }
        RefreshLoggedInState();
    }

    /// <summary>
    /// The achievement connect button is offered only while the service is active and the account
    /// holds no id for its platform. In that case a session that is not logged in is logged out,
    /// and the button shows while not logged in. In every other case the button is hidden and the
    /// linked description is shown. UpdateAccountInfo runs at the end, so every refresh rewrites
    /// the name and account id.
    /// </summary>
    private void RefreshLoggedInState() {
        RefreshFacebookLoggedInState();

        if (ControllerContainer.SocialData.IsAchievementServiceActive() && string.IsNullOrEmpty(ControllerContainer.Account.GetSocialIdFromAccountData(DIContainer.AchievementService.GetSocialType()))) {
            bool isLoggedIn = ControllerContainer.SocialData.IsLoggedInWithAchievementService();
            if (!isLoggedIn) {
                DIContainer.AchievementService.Logout();
            }
            // The text fields are checked for null, but the button itself is used without a check.
            if (m_txtBtnConnectToAchievementService != null) {
                m_txtBtnConnectToAchievementService.text = DIContainer.LocaService.Tr(DIContainer.AchievementService.GetSocialType() == SocialType.Gamecenter ? "popup_gamecenter_btn_connected" : "popup_googleplay_btn_connected");
            }
            if (m_txtConnectToAchievementService != null) {
                m_txtConnectToAchievementService.text = DIContainer.LocaService.Tr(DIContainer.AchievementService.GetSocialType() == SocialType.Gamecenter ? "popup_account_dsc_gamecenter" : "popup_account_dsc_googleplay");
            }
            m_btnConnectToAchievementService.gameObject.SetActive(!isLoggedIn);
        } else {
            m_btnConnectToAchievementService.gameObject.SetActive(false);
            if (m_txtConnectToAchievementService != null) {
                m_txtConnectToAchievementService.text = DIContainer.LocaService.Tr(DIContainer.AchievementService.GetSocialType() == SocialType.Gamecenter ? "popup_account_dsc_gamecenterlinked" : "popup_account_dsc_googleplaylinked");
            }
        }
        UpdateAccountInfo();
    }


    /// <summary>
    /// The button text follows the live login state, or reads disconnected when
    /// overrideDisconnectState is set. The description follows whether the account data holds a
    /// Facebook id, so the two can differ: an id on the account with no login shows connect on the
    /// button and the connected description. When Facebook is inactive only the button is disabled,
    /// and both texts keep their previous values.
    /// </summary>
    private void RefreshFacebookLoggedInState(bool overrideDisconnectState = false) {
        if (!ControllerContainer.SocialData.IsFacebookActive()) {
            m_btnConnectToFacebook.interactable = false;
        } else {
            bool facebookIdSet = !string.IsNullOrEmpty(ControllerContainer.Account.GetSocialIdFromAccountData(SocialType.Facebook));

            bool isFacebookConnected = ControllerContainer.SocialData.IsLoggedInWithFacebook();
            if (overrideDisconnectState) isFacebookConnected = false;

            if (!isFacebookConnected) {
                // Logs out whenever the state counts as not connected, which includes the override
                // after an explicit disconnect.
                DIContainer.FacebookService.Logout();
            }

            if (m_txtBtnConnectToFacebook != null) {
                m_txtBtnConnectToFacebook.text = DIContainer.LocaService.Tr(isFacebookConnected ? "popup_fb_btn_connected" : "popup_fb_btn_connect");
            }

            m_btnConnectToFacebook.interactable = true;

            if (m_txtConnectToFacebook != null) {
                m_txtConnectToFacebook.text = DIContainer.LocaService.Tr(facebookIdSet ? "text_account_fb_connected" : "text_account_fb_disconnected");
            }
        }
    }

    #endregion

    #region Connect to LorveVex SSO

    public void OnLorveVexLoginButtonPressed() {
        var config = DIContainer.GetClientConfig();
        // Does nothing when there is no client config or the sign-up URL is empty.
        if (config != null && !string.IsNullOrEmpty(config.LorveVexSignUpURL)) {
            DebugLog.Log(string.Format("Opening URL: {0}", config.LorveVexSignUpURL));
            Application.OpenURL(config.LorveVexSignUpURL);
        }
    }

    #endregion

    public void OnSettingsButtonPressed() {
        // Nothing happens when the settings scene is not registered; the credits handler below
        // does the same.
        if (m_settingsUiScene == null) {
            return;
        }

        m_uiRoot.SwitchUiState("Menu_Settings");
        ControllerContainer.UiStack.AddUiStateToStack("Menu_Settings", m_settingsUiScene.GoBackToAccountUi);
    }

    public void OnCreditsButtonPressed() {
        if (m_creditsUiScene == null) {
            return;
        }
        m_uiRoot.SwitchUiState("Menu_Credits");
        ControllerContainer.UiStack.AddUiStateToStack("Menu_Credits", m_creditsUiScene.GoBackToAccountUi);
    }

    public void OnSupportButtonPressed() {
        var supportUrl = DIContainerConfiguration.GetSacSupportUrl();
        DebugLog.Log(string.Format("Opening URL: {0}", supportUrl));
        Application.OpenURL(supportUrl);
    }

    public void OnAboutButtonPressed() {
        m_uiRoot.SwitchUiState("Menu_About");
        ControllerContainer.UiStack.AddUiStateToStack("Menu_About", m_aboutUiScene.GoBackToAccountUi);
        m_aboutUiScene.Initialize();
    }

    public void OnLanguageButtonPressed() {
        m_uiRoot.SwitchUiState("Menu_LanguageSelection");
        ControllerContainer.UiStack.AddUiStateToStack("Menu_LanguageSelection", m_languageSelectionUiScene.GoBackToPreviousUi);
        // Passes Menu_Account to the language screen as the state it was opened from.
        m_languageSelectionUiScene.Initialize("Menu_Account");
    }

}
