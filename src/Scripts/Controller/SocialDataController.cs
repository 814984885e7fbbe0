/*
 * Connects the player's social logins (Facebook and the device's achievement service, Game Center
 * or Google Play) to the game account, and loads social avatars and platform icons for the UI.
 * Login entry points wrap the service calls in callbacks.
 * AuthenticateWithAchievementServiceIfNeeded and WaitForAchievementServiceLoginCallback share the
 * waiting flag, result, try counter and timeout timer fields. Account linking reads the plugin id,
 * rejects an empty one and sends it to the web client, updating account data when data comes back.
 * SetSocialAvatar checks a per-account texture cache. Otherwise it queues achievement-service ids
 * for a later batched UpdateAchievementServiceAvatars call or downloads the Facebook picture, and
 * both paths store results through SetAvatarAndCache, which relies on the cache SetSocialAvatar
 * creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Chimera;
using Facebook.Unity;
using Chimera.UI;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.Models;
using SAC.Shared.Enums;


public class SocialDataController
{
    /// <summary>
    /// Set while an achievement-service login attempt is pending; cleared only by the callback of
    /// the latest attempt and polled each frame by WaitForAchievementServiceLoginCallback.
    /// </summary>
    bool m_isWaitingForAchievementServiceLogin;
    bool m_achievementServiceLoginResult;
    /// <summary>
    /// Incremented once per attempt; each login callback captures its own number and returns early
    /// if a newer attempt has started since.
    /// </summary>
    int m_achievementServiceLoginTryCounter;
    /// <summary>
    /// Time spent waiting on the current attempt, reset per attempt and compared against a 15
    /// second limit.
    /// </summary>
    private float m_achievementServiceTimeoutTimer;
    /// <summary>
    /// Avatar textures keyed by account id, created lazily in SetSocialAvatar; the first texture
    /// for an account stays and is never replaced.
    /// </summary>
    private Dictionary<string, Texture2D> m_socialAvatarCache;
    // To be able to update the avatars of the achievement service users with one userload call those Lists are needed
    private List<string> m_achievementServiceIds;
    /// <summary>
    /// Maps an achievement-service id to the account id and RawImage waiting for that user's
    /// picture; kept in step with m_achievementServiceIds, and both are cleared when a batch load
    /// answers.
    /// </summary>
    private Dictionary<string, KeyValuePair<string, RawImage>> m_achievementServiceAvatars;


    /// <summary>
    /// Both properties look the instance up again on every access rather than storing it.
    /// </summary>
    private Root m_root { get { return Root.Instance; } }
    private UIRoot m_uiRoot { get { return m_root.Registry.GetMonoBehaviour<UIRoot>(); } }


    #region Social Login
    /// <summary>
    /// Reports false at once when Facebook is not available on this platform. Otherwise the login
    /// result object is ignored and success is read back from the plugin state in
    /// FacebookLoginCallback.
    /// </summary>
    public void LoginFacebook(Action<bool> finishCallback)
    {
        if (IsFacebookActive() == true)
        {
            DIContainer.FacebookService.Login((ILoginResult loginResult) =>
                {
                    FacebookLoginCallback(finishCallback);
                }
            );
        }
        else
        {
            finishCallback(false);
        }
    }

    private void FacebookLoginCallback(Action<bool> finishCallback)
    {
        // The linked id is not compared here, so logging in with a Facebook account not yet linked
        // to the game account still counts as success.
        bool isFacebookLoginSuccessful = IsLoggedInWithFacebook(false);

        if (finishCallback != null)
        {
            finishCallback(isFacebookLoginSuccessful);
        }

        // On failure the caller is told first, then the notice is shown and the plugin session is
        // logged out so no partial login remains.
        if (!isFacebookLoginSuccessful)
        {
            DIContainer.PopupService.DisplayNotificationPopup("txt_facebook_login_fail");
            DIContainer.FacebookService.Logout();
        }
    }

    /// <summary>
    /// Coroutine that waits for the achievement-service login to report back, with a 10 second
    /// timeout. On timeout it shows a confirmation popup and pauses: the first popup action
    /// restarts the 10 second window, the second stops waiting. The login result itself is
    /// discarded, so callers only learn that the wait has ended.
    /// </summary>
    public IEnumerator AchievementServiceLogin()
    {
        DebugLog.Log(GetType(), "AchievementServiceLogin");

        float loginTimeout = 10.0f;
        bool loginFinished = false;

        // The fake login waits 20 seconds before logging in, longer than the 10 second timeout
        // here, so this path always reaches the popup at least once.
        if (m_root.m_TestFakeSocialLogin)
        {
            m_root.StartCoroutine(ControllerContainer.SocialData.FakeLoginAchievementService((bool success) =>
            {
                loginFinished = true;
            }));
        }
        else
        {
            ControllerContainer.SocialData.LoginAchievementService((bool success) =>
            {
                loginFinished = true;
            });
        }

        while(!loginFinished)
        {
            // Counts down by frame time; while the popup is open the inner loop yields instead, so
            // the timeout does not run during that time.
            loginTimeout -= Time.deltaTime;
            if (loginTimeout <= 0.0f)
            {
                bool isWaitingForPopupClosing = true;

                string headerLocaIdent = (DIContainer.AchievementService.GetSocialType() == SocialType.Gamecenter) ? "popup_confirmation_header_gamecenter_login_failed" : "popup_confirmation_header_googleplay_login_failed";
                string descLocaIdent = (DIContainer.AchievementService.GetSocialType() == SocialType.Gamecenter) ? "popup_confirmation_dsc_gamecenter_login_failed" : "popup_confirmation_dsc_googleplay_login_failed";

                DIContainer.PopupService.DisplayConfirmationPopup(DIContainer.LocaService.Tr(headerLocaIdent), DIContainer.LocaService.Tr(descLocaIdent), () =>
                    {
                        isWaitingForPopupClosing = false;
                        loginTimeout = 10.0f;
                    }, () =>
                    {
                        isWaitingForPopupClosing = false;
                        loginFinished = true;
                    });

                // Holds the outer loop until one of the popup actions runs.
                while(isWaitingForPopupClosing)
                {
                    yield return null;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Starts a new login attempt on every call and hands its result to onAuthenticationFinished
    /// through WaitForAchievementServiceLoginCallback.
    /// </summary>
    public void AuthenticateWithAchievementServiceIfNeeded(Action<bool> onAuthenticationFinished)
    {
        m_isWaitingForAchievementServiceLogin = true;
        m_achievementServiceLoginResult = false;
        m_achievementServiceLoginTryCounter++;
        // Captured by the callbacks below. For example, if attempt 1 is still pending when attempt
        // 2 starts, the counter becomes 2 and attempt 1's late callback returns early instead of
        // overwriting attempt 2's result.
        int currentLoginTryNumber = m_achievementServiceLoginTryCounter;

        if (m_root.m_TestFakeSocialLogin == true)
        {
            m_root.StartCoroutine(ControllerContainer.SocialData.FakeLoginAchievementService((bool success) =>
            {
                if (currentLoginTryNumber != m_achievementServiceLoginTryCounter)
                {
                    return;
                }
                
                m_achievementServiceLoginResult = success;
                m_isWaitingForAchievementServiceLogin = false;
            }));
        }
        else
        {
            ControllerContainer.SocialData.LoginAchievementService((bool success) =>
            {
                if (currentLoginTryNumber != m_achievementServiceLoginTryCounter)
                {
                    return;
                }

                m_achievementServiceLoginResult = success;
                m_isWaitingForAchievementServiceLogin = false;
            });
        }

        // Reset after the login request is started, so each wait gets a full 15 seconds. If the
        // callback already fired synchronously, the flag is clear and the wait ends on the next
        // frame.
        m_achievementServiceTimeoutTimer = 0.0f;
        m_root.StartCoroutine(WaitForAchievementServiceLoginCallback(onAuthenticationFinished));
    }

    private IEnumerator WaitForAchievementServiceLoginCallback(Action<bool> onSuccessfulAchievementServiceLogin)
    {
        // Skips one frame before polling, so the finish callback never runs in the same frame as
        // the request.
        yield return null;

        while (m_isWaitingForAchievementServiceLogin && m_achievementServiceTimeoutTimer < 15.0f)
        {
            m_achievementServiceTimeoutTimer += Time.deltaTime;
            yield return null;
        }
        
        // Still waiting means the 15 second limit was reached: the spinner is hidden and an error
        // notice shown, and the callback is not invoked at all, so callers cannot count on being
        // called back.
        if (m_isWaitingForAchievementServiceLogin)
        {
            m_root.HideLoadingSpinner();

            DIContainer.PopupService.DisplayNotificationPopup((DIContainer.AchievementService.GetSocialType() == SocialType.Gamecenter) ? "txt_gamecenter_connect_error" : "txt_googleplay_connect_error");
        }
        else if (onSuccessfulAchievementServiceLogin != null)
        {
            onSuccessfulAchievementServiceLogin(m_achievementServiceLoginResult);
        }
    }

    /// <summary>
    /// When the service is active the callback goes straight to its Init; otherwise false is
    /// reported synchronously.
    /// </summary>
    public void LoginAchievementService(Action<bool> finishCallback)
    {
        if (IsAchievementServiceActive() == true)
        {
            DIContainer.AchievementService.Init(true, finishCallback);
        }
        else
        {
            finishCallback(false);
        }
    }

    /// <summary>
    /// Test path: waits 20 seconds, longer than either caller's timeout (10 and 15 seconds), before
    /// running the real login.
    /// </summary>
    public IEnumerator FakeLoginAchievementService(Action<bool> finishCallback)
    {
        yield return new WaitForSeconds(20.0f);

        LoginAchievementService(finishCallback);
    }
    #endregion

    /// <summary>
    /// True only when the service is active, signed in and reports a non-empty id. With
    /// alsoCheckLinkedId that id must also equal the one stored in account data for the current
    /// social type, so a signed-in but different player returns false.
    /// </summary>
    public bool IsLoggedInWithAchievementService(bool alsoCheckLinkedId = true)
    {
        string currentSocialId = ControllerContainer.Account.GetSocialIdFromAccountData(DIContainer.AchievementService.GetSocialType());
        
        bool isLoggedIn = (IsAchievementServiceActive() == true &&
            DIContainer.AchievementService.IsSignedIn == true);

        string pluginSocialId = GetAchievementServiceIdFromPlugin();
        isLoggedIn &= (string.IsNullOrEmpty(pluginSocialId) == false &&
            (alsoCheckLinkedId == false || pluginSocialId == currentSocialId));

        return isLoggedIn;
    }

    /// <summary>
    /// Same rule as the achievement-service check, but also requires a current Facebook access
    /// token.
    /// </summary>
    public bool IsLoggedInWithFacebook(bool alsoCheckLinkedId = true)
    {
        string currentSocialId = ControllerContainer.Account.GetSocialIdFromAccountData(SocialType.Facebook);

        bool isLoggedIn = (IsFacebookActive() == true &&
            DIContainer.FacebookService.IsLoggedIn() == true &&
            Facebook.Unity.AccessToken.CurrentAccessToken != null);

        string pluginSocialId = GetFacebookIdFromPlugin();
        isLoggedIn &= (string.IsNullOrEmpty(pluginSocialId) == false &&
            (alsoCheckLinkedId == false || pluginSocialId == currentSocialId));

        return isLoggedIn;
    }

    #region Account Linking

    /// <summary>
    /// Returns false and calls finishCallback(false) synchronously when the plugin id for the
    /// requested network is empty. Otherwise it returns true once the request is sent, and the
    /// callback later reports whether account data came back. Other social types pass both checks
    /// and send a link with all ids empty.
    /// </summary>
    public bool ConnectAccountToPlatform(SocialType socialNetworkType, Action<bool> finishCallback)
    {
        // SOCIAL
        string facebookId =(socialNetworkType == SocialType.Facebook) ? GetFacebookIdFromPlugin() : string.Empty;
        if (socialNetworkType == SocialType.Facebook && string.IsNullOrEmpty(facebookId) == true)
        {
            DebugLog.Error(GetType(), "Cannot link account to empty facebook id!");
            if(finishCallback != null)
            {
                finishCallback(false);
            }
            return false;
        }

        string achievementServiceId = (socialNetworkType == SocialType.Gamecenter || socialNetworkType == SocialType.Googleplay) ? GetAchievementServiceIdFromPlugin() : string.Empty;
        if (socialNetworkType == SocialType.Gamecenter || socialNetworkType == SocialType.Googleplay)
        {
            if (string.IsNullOrEmpty(achievementServiceId) == true)
            {
                DebugLog.Error(GetType(), string.Format("Cannot link account to empty achievement service '{0}' id!", socialNetworkType));
                if (finishCallback != null)
                {
                    finishCallback(false);
                }
                return false;
            }
        }

        // After the callback come the Facebook id as a number (0 when not Facebook), the Game
        // Center id, an empty string, 0 and the Google Play id; only the slot for the chosen
        // network is filled.
        DIContainer.SACWebClient.LinkAccount(accountData =>
        {
            // Null account data means the link failed; account data and analytics are updated only
            // on success.
            if (accountData != null)
            {
                ControllerContainer.Account.UpdateAccountData(accountData);

                DIContainer.GetAnalyticsSystem().LogEventWithParameters("Account_Linked", DIContainer.AnalyticsHelper.GetStandardPayloadWithParameters(
                    new Dictionary<string, string>()
                {
                    {"social_network", socialNetworkType.ToString() }
                }));
            }

            if (finishCallback != null)
            {
                finishCallback(accountData != null);
            }
        },
            GetFacebookIdAsLong(facebookId),
            (socialNetworkType == SocialType.Gamecenter) ? achievementServiceId : string.Empty,
            string.Empty,
            0,
            (socialNetworkType == SocialType.Googleplay) ? achievementServiceId : string.Empty
            );
        return true;
    }
    #endregion

    #region Last Login Ident
    /// <summary>
    /// Resolves the remembered login platform and its stored id from the ident string. If the
    /// plugin now reports a different non-empty id than the stored one, the remembered platform is
    /// cleared in account data and None with an empty id is returned. An unknown ident falls into
    /// the achievement branch with an empty stored id and returns None.
    /// </summary>
    public SocialType GetLastLoginPlatform(string lastloginPlatformIdent, out string lastLoginPlatformId)
            {
        string lastLoginId = string.Empty;
        SocialType lastLoginType = SocialType.None;
        

        if (lastloginPlatformIdent == "Facebook")
        {
            // FACEBOOK
            lastLoginId = DIContainer.StorageService.GetString(ControllerContainer.SocialData.GetStorageServiceLoginKey(SocialType.Facebook), string.Empty);
            string currentPluginId = ControllerContainer.SocialData.GetFacebookIdFromPlugin();

            lastLoginType = SocialType.Facebook;
            // An empty plugin id, as when the player is not logged in yet, keeps the remembered
            // platform; only a conflicting id clears it.
            if (string.IsNullOrEmpty(lastLoginId) == false && ControllerContainer.SocialData.IsFacebookActive() == true && string.IsNullOrEmpty(currentPluginId) == false && currentPluginId != lastLoginId)
            {
                lastLoginId = string.Empty;
                ControllerContainer.Account.SetLastLoginPlatform(string.Empty);
                lastLoginType = SocialType.None;
            }
        }
        else
        {
            if(lastloginPlatformIdent == "Gamecenter")
            {
                // GAMECENTER
                lastLoginId = DIContainer.StorageService.GetString(ControllerContainer.SocialData.GetStorageServiceLoginKey(SocialType.Gamecenter), string.Empty);
                lastLoginType = SocialType.Gamecenter;
            }
            else if (lastloginPlatformIdent == "Googleplay")
            {
                // GOOGLEPLAY
                lastLoginId = DIContainer.StorageService.GetString(ControllerContainer.SocialData.GetStorageServiceLoginKey(SocialType.Googleplay), string.Empty);
                lastLoginType = SocialType.Googleplay;
            }

            // Game Center and Google Play share this check because the plugin exposes one id for
            // whichever achievement service runs on the device.
            string currentPluginId = ControllerContainer.SocialData.GetAchievementServiceIdFromPlugin();
            if (string.IsNullOrEmpty(lastLoginId) == false && ControllerContainer.SocialData.IsAchievementServiceActive() == true && string.IsNullOrEmpty(currentPluginId) == false && currentPluginId != lastLoginId)
            {
                lastLoginId = string.Empty;
                ControllerContainer.Account.SetLastLoginPlatform(string.Empty);
                lastLoginType = SocialType.None;
            }
        }

        lastLoginPlatformId = lastLoginId;
        return lastLoginType;
    }
    #endregion

    public string GetFacebookIdFromPlugin ()
		{
        return DIContainer.FacebookService.GetUserId();
    }

    /// <summary>
    /// Returns 0 for empty, non-numeric or out-of-range strings, since TryParse sets its output to
    /// 0 when it fails.
    /// </summary>
    public long GetFacebookIdAsLong(string facebookIdAsString)
    {
        long facebookId = 0;
        long.TryParse(facebookIdAsString, out facebookId);
        return facebookId;
    }

    /// <summary>
    /// True on Android and iOS players, or on any platform when Root's test flag is set.
    /// </summary>
    public bool IsFacebookActive()
	{
        return (m_root.m_TestFacebook == true || Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer);
    }
#region Achievement Service
    /// <summary>
    /// Shows the spinner, runs a login attempt, then opens the service UI or shows a failure
    /// notice. On timeout the wait coroutine hides the spinner itself and this callback does not
    /// run.
    /// </summary>
    public void ShowAchievementUi()
    {
        m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        ControllerContainer.SocialData.AuthenticateWithAchievementServiceIfNeeded((bool success) =>
            {
                m_root.HideLoadingSpinner();
                if (success == true)
                {
                    DIContainer.AchievementService.ShowAchievementUI(null);
                }
                else
                {
                    DIContainer.PopupService.DisplayNotificationPopup((DIContainer.AchievementService.GetSocialType() == SocialType.Gamecenter) ? "txt_gamecenter_login_fail" : "txt_googleplay_login_fail");
                }
            }
        );
    }

    /// <summary>
    /// Empty when the service is inactive, so callers can treat an empty id as not available.
    /// </summary>
    public string GetAchievementServiceIdFromPlugin ()
		{
        return (IsAchievementServiceActive() == false) ? string.Empty : DIContainer.AchievementService.GetId();
    }

    /// <summary>
    /// Same platform rule as Facebook, with one test flag for each achievement service.
    /// </summary>
    public bool IsAchievementServiceActive ()
		{
        return (m_root.m_TestGamecenter == true || m_root.m_TestGooglePlay == true || Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer);
    }
#endregion


    // SOCIAL AVATAR
    #region Social Avatar

    public void SetSocialAvatar(MonoBehaviour sourceMonoBehaviour, RawImage avatar, Text socialFriendLocalizedText = null, FriendBundleData friendBundleData = null)
    {
        // Created here, which lets TrySetAvatarFromCache and SetAvatarAndCache use the cache
        // without null checks.
        if (m_socialAvatarCache == null)
        {
            m_socialAvatarCache = new Dictionary<string, Texture2D>();
        }
        // With friend data the ids come from that friend; otherwise they come from the local
        // player's account data. The friend's Facebook id is numeric and is turned into a string
        // here.
        string gcId = (friendBundleData != null) ? friendBundleData.GamecenterId : ControllerContainer.Account.GetSocialIdFromAccountData(SocialType.Gamecenter);
        string gpId = (friendBundleData != null) ? friendBundleData.GooglePlayId : ControllerContainer.Account.GetSocialIdFromAccountData(SocialType.Googleplay);
        string facebookId = (friendBundleData != null) ? friendBundleData.FacebookId.ToString() : ControllerContainer.Account.GetSocialIdFromAccountData(SocialType.Facebook);


        if (avatar == null)
        {
            DebugLog.Log(GetType(), string.Format("RawImage component is not referenced in the source monobehaviour: '{0}'. Aborting socialmedia avatar loading.", sourceMonoBehaviour.name));
            return;
        }

        // Hidden until a texture is assigned; it stays hidden if no source supplies a picture.
        avatar.gameObject.SetActive(false);
        string accountId = (friendBundleData != null && friendBundleData.CharacterBundle != null) ? friendBundleData.CharacterBundle.AccountId : ControllerContainer.Account.GetAccountId();
        // Only the id for the service running on this device is used.
        string achServiceId = (DIContainer.AchievementService.GetSocialType() == SocialType.Gamecenter) ? gcId : gpId;

        // The cache is keyed by account id, so a picture already loaded for that account is used
        // before either service is asked.
        if (TrySetAvatarFromCache(avatar, accountId, socialFriendLocalizedText, achServiceId, facebookId))
        {
            return;
        }

        Texture2D achievementServiceAvatarTexture = null; 
        if (ControllerContainer.SocialData.IsAchievementServiceActive() == true && string.IsNullOrEmpty(achServiceId) == false)
        {
            DebugLog.Log(GetType(), "Try getting achievement service avatar.");
            // When the service has no picture yet, the id and target image are queued for the
            // batched UpdateAchievementServiceAvatars call. A second request for an id already
            // queued keeps the first image and drops the new one.
            if (DIContainer.AchievementService.TryGetAchievementServiceAvatarFromIdent(achServiceId, out achievementServiceAvatarTexture) == false)
            {
                if (m_achievementServiceAvatars == null)
                {
                    m_achievementServiceAvatars = new Dictionary<string, KeyValuePair<string, RawImage>>();
                }

                if (m_achievementServiceIds == null)
                {
                    m_achievementServiceIds = new List<string>();
                }

                if (m_achievementServiceAvatars.ContainsKey(achServiceId) == false)
                {
                    m_achievementServiceIds.Add(achServiceId);
                    m_achievementServiceAvatars.Add(achServiceId, new KeyValuePair<string, RawImage>(accountId, avatar));
                }
            }
            else if (socialFriendLocalizedText != null)
            {
                // The friend label suffix is only added when the service already had the avatar.
                socialFriendLocalizedText.text += " " + DIContainer.LocaService.Tr((DIContainer.AchievementService.GetSocialType() == SocialType.Gamecenter) ? "txt_gamecenter_friend" : "txt_googleplay_friend");
            }
        }
        else
        {
            DebugLog.Log(GetType(), "Did not load social avatar from social because the plugin is not active.");
        }

        // Facebook is used whenever no achievement-service texture is available right now,
        // including when the id was just queued.
        if (achievementServiceAvatarTexture != null)
        {
            DebugLog.Log(GetType(), "Using social avatar.");
            SetAvatarAndCache(avatar, achievementServiceAvatarTexture, accountId);
        }
        else if (ControllerContainer.SocialData.IsFacebookActive() == true && string.IsNullOrEmpty(facebookId) == false)
        {
            // The friend check runs alongside the avatar download and only appends to the label if
            // the id appears among friends playing the app.
            DIContainer.FacebookService.GetFriendsIdsPlayingApp((IGraphResult result) =>
                {
                    if (result != null && socialFriendLocalizedText != null)
                    {
                        if (result.ResultDictionary.ContainsKey(facebookId.ToString()))
                        {
                            socialFriendLocalizedText.text += " " + DIContainer.LocaService.Tr("txt_facebook_friend");
                        }
                    }
                });
            LoadFacebookAvatar(sourceMonoBehaviour, avatar, facebookId, accountId);
        }
    }

    /// <summary>
    /// Loads all queued achievement-service users with one Social.LoadUsers request and applies
    /// each returned picture to its waiting image, caching it under the account id. Both queues are
    /// emptied when the response arrives, whether or not users came back, including ids added after
    /// the request was sent.
    /// </summary>
    public void UpdateAchievementServiceAvatars()
    {
        if (ControllerContainer.SocialData.IsAchievementServiceActive() == false || m_achievementServiceIds == null || m_achievementServiceIds.Count <= 0)
        {
            return;
        }

        Social.LoadUsers(m_achievementServiceIds.ToArray(), (IUserProfile[] users) =>
            {
                if(users != null && users.Length > 0)
                {
                    foreach(IUserProfile profile in users)
                    {
                        if (profile != null)
                        {
                            KeyValuePair<string,RawImage> accountIdAndAvatar = new KeyValuePair<string, RawImage>();
                            if (m_achievementServiceAvatars.TryGetValue(profile.id, out accountIdAndAvatar) == true)
                            {
                                // Skips entries whose image reference is null, which for a Unity
                                // object also covers a destroyed one.
                                if (accountIdAndAvatar.Value != null)
                                {
                                    SetAvatarAndCache(accountIdAndAvatar.Value, profile.image, accountIdAndAvatar.Key);
                                }
                            }
                        }
                    }
                }
                else
                {
                    DebugLog.Log(GetType(), "No achievement service users loaded.");
                }
                m_achievementServiceIds.Clear();
                m_achievementServiceAvatars.Clear();
            }
        );
    }

    /// <summary>
    /// Applies the cached texture for the account, if there is one, and returns true. The friend
    /// label is then filled from the service's friend list, or asynchronously from Facebook when no
    /// achievement-service id is available. An empty account id always misses.
    /// </summary>
    bool TrySetAvatarFromCache(RawImage avatar, string accountId, Text socialFriendLocalizedText, string achievementServiceId = null, string facebookId = null)
    {
        if (string.IsNullOrEmpty(accountId) == false && m_socialAvatarCache.ContainsKey(accountId))
        {
            avatar.texture = m_socialAvatarCache[accountId];
            avatar.gameObject.SetActive(true);
            if (socialFriendLocalizedText != null)
            {
                if (string.IsNullOrEmpty(achievementServiceId) == false && ControllerContainer.SocialData.IsAchievementServiceActive() == true)
                {
                    IUserProfile friendProfile = DIContainer.AchievementService.GetFriends().Find((IUserProfile user) =>
                    {
                        return user.id == achievementServiceId;
                    });

                    if (friendProfile != null)
                    {
                        socialFriendLocalizedText.text += " " + DIContainer.LocaService.Tr((DIContainer.AchievementService.GetSocialType() == SocialType.Gamecenter) ? "txt_gamecenter_friend" : "txt_googleplay_friend");
                    }
                }
                else if (string.IsNullOrEmpty(facebookId) == false && ControllerContainer.SocialData.IsFacebookActive() == true)
                {
                    DIContainer.FacebookService.GetFriendsIdsPlayingApp((IGraphResult result) =>
                    {
                        if (result != null)
                        {
                            if (result.ResultDictionary.ContainsKey(facebookId))
                            {
                                socialFriendLocalizedText.text += " " + DIContainer.LocaService.Tr("txt_facebook_friend");
                            }
                        }
                    });
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// The first texture for an account stays cached; later ones are shown but not stored. Empty
    /// account ids are shown without caching.
    /// </summary>
    void SetAvatarAndCache(RawImage avatar, Texture2D avatarTexture, string accountId)
    {
        avatar.texture = avatarTexture;
        avatar.gameObject.SetActive(true);

        if (string.IsNullOrEmpty(accountId) == false && m_socialAvatarCache.ContainsKey(accountId) == false)
        {
            m_socialAvatarCache.Add(accountId, avatarTexture);
        }
    }


    #region LoadAvatar
    /// <summary>
    /// A non-empty "TestFacebookIdAvatar" player pref replaces the id. The method resolves the
    /// picture URL, runs the download on the caller's MonoBehaviour so the coroutine is tied to
    /// that object, and caches the result if a texture arrives.
    /// </summary>
    void LoadFacebookAvatar(MonoBehaviour sourceMonoBehaviour, RawImage avatar, string facebookId, string accountId = "")
    {
        string testFacebookId = PlayerPrefs.GetString("TestFacebookIdAvatar", string.Empty);
        if(string.IsNullOrEmpty(testFacebookId) == false)
        {
            facebookId = testFacebookId;
        }
        DebugLog.Log(GetType(), "Initialize Loading of facebook avatar with facebook id: " + facebookId);


        if (avatar == null || string.IsNullOrEmpty(facebookId) == true)
        {
            DebugLog.Log(GetType(), "RawImage component or FacebookId is not valid, Facebook avatar loading was aborted.");
            return;
        }

        DIContainer.FacebookService.GetFriendPictureUrl(facebookId, (string avatarUrl) =>
            {
                sourceMonoBehaviour.StartCoroutine(FetchProfilePicture(avatarUrl, (Texture2D avatarTexture) =>
                    {
                        if (avatarTexture != null)
                        {
                            SetAvatarAndCache(avatar, avatarTexture, accountId);
                        }
                    }
                ));
            }
        );
    }

    /// <summary>
    /// Downloads the picture directly and assigns it without caching; the WWW object is disposed
    /// when the using block ends.
    /// </summary>
    IEnumerator LoadFacebookAvatarNumerator(MonoBehaviour sourceMonoBehaviour, RawImage avatar, long facebookId)
    {
        using (WWW www = DIContainer.FacebookService.GetFriendPicture(facebookId.ToString()))
        {
            DebugLog.Log(GetType(), "Loading facebook avatar from: " + www.url);
            yield return www;

            if(string.IsNullOrEmpty(www.error) == false)
            {
                DebugLog.Log(GetType(), "Loading facebook avatar failed with error: " + www.error);
            }

            if (avatar != null && www.texture != null)
            {
                avatar.texture = www.texture;
                avatar.gameObject.SetActive(true);
            }
        }
    }

    IEnumerator FetchProfilePicture(string pictureUrl, Action<Texture2D> onFriendPictureLoadedCallback)
    {
        DebugLog.Log(GetType(), "Loading facebook avatar from: " + pictureUrl);
        WWW www = new WWW(pictureUrl);
        yield return www;


        if (string.IsNullOrEmpty(www.error) == false)
        {
            DebugLog.Log(GetType(), "Fetching facebook avatar failed with error: " + www.error);
        }

        if (onFriendPictureLoadedCallback != null)
        {
            onFriendPictureLoadedCallback(www.texture);
        }
    }
    #endregion LoadAvatar
    #endregion Social Avatar


    #region Social Logo

    /// <summary>
    /// Picks the achievement-service logo for this platform when the friend, or the local account
    /// without friend data, has that id, and otherwise falls back to the Facebook logo. Returns
    /// false with a null sprite when no id exists or the sprite is missing. On platforms other than
    /// Android and iOS only Facebook is considered.
    /// </summary>
    public bool TryGetSocialPlatformIcon(FriendBundleData friendBundleData, out Sprite socialNetworkIcon)
    {
        string socialLogoIdent = string.Empty;

        switch(Application.platform)
        {
            case RuntimePlatform.Android :
                {
                if ((friendBundleData != null && string.IsNullOrEmpty(friendBundleData.GooglePlayId) == false) || (friendBundleData == null && string.IsNullOrEmpty(ControllerContainer.Account.GetSocialIdFromAccountData(SocialType.Googleplay)) == false))
                    {
                        socialLogoIdent = "Logo_PlayGames";
                    }
                }
                break;
            case RuntimePlatform.IPhonePlayer :
                {
                    if ((friendBundleData != null && string.IsNullOrEmpty(friendBundleData.GamecenterId) == false) || (friendBundleData == null && string.IsNullOrEmpty(ControllerContainer.Account.GetSocialIdFromAccountData(SocialType.Gamecenter)) == false))
                    {
                        socialLogoIdent = "Logo_GameCenter";
                    }
                }
                break;
        }

        if(string.IsNullOrEmpty(socialLogoIdent) == true)
        {
            if ((friendBundleData != null && friendBundleData.FacebookId != 0) || (friendBundleData == null && string.IsNullOrEmpty(ControllerContainer.Account.GetSocialIdFromAccountData(SocialType.Facebook)) == false))
            {
                socialLogoIdent = "Logo_Facebook";
            }
        }

        if (string.IsNullOrEmpty(socialLogoIdent) == false && m_root.SpriteAssignment != null && m_root.SpriteAssignment.TryGetSprite(socialLogoIdent, out socialNetworkIcon, false) == true)
        {
            return true;
        }

        socialNetworkIcon = null;
        return false;
    }
    #endregion


    /// <summary>
    /// Storage key under which GetLastLoginPlatform reads a social type's remembered id; any other
    /// type gives an empty key.
    /// </summary>
    public string GetStorageServiceLoginKey(SocialType socialType)
    {
        string key = string.Empty;
        switch(socialType)
        {
            case SocialType.Facebook:
                key = "facebookid";
                break;
            case SocialType.Gamecenter:
                key = "gamecenterid";
                break;
            case SocialType.Googleplay:
                key = "googleplayid";
                break;
        }
        return key;
    }

    /// <summary>
    /// Empty for any service type other than Game Center or Google Play.
    /// </summary>
    public string GetAchievementIdent(MissionBalancingData missionBalancingData)
    {
        SocialType socialType = DIContainer.AchievementService.GetSocialType();
        string achievementIdent = string.Empty;
        switch(socialType)
        {
            case SocialType.Gamecenter:
                achievementIdent = missionBalancingData.GCAchievementIdent;
                break;
            case SocialType.Googleplay:
                achievementIdent = missionBalancingData.GPAchievementIdent;
                break;
        }

        return achievementIdent;
    }

    /// <summary>
    /// Icon name suffix such as "_GameCenter"; empty for other types.
    /// </summary>
    public string GetAchievementServiceIconSuffix(SocialType socialType)
    {
        string iconSuffix = string.Empty;
        switch (socialType)
        {
            case SocialType.Gamecenter:
                iconSuffix = "_GameCenter";
                break;
            case SocialType.Googleplay:
                iconSuffix = "_PlayGames";
                break;
        }

        return iconSuffix;
    }
}
