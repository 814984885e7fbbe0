/*
 * Holds the player's cached account record together with VIP, tutorial, purchase and offer state,
 * and drives the start-up login. Init stores a callback and pings the server. A 200 response leads
 * to Login, which caches the returned account and writes guest, social and token ids to storage.
 * Login then either shows a ban notice or reports success, renaming the player to the social user
 * name first when the account is new. The other methods read the cached account, the VIP data or
 * storage. Methods that read m_PlayerVipData without a null check must only run once it has been
 * assigned.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Infrastructure;
using Chimera.Library.Components.Interfaces;
using Chimera.UI;
using SAC.Shared;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using SAC.Shared.DTO.Account;
using SAC.Shared.Enums;
using SAC.Shared.Models;

/// <summary>
/// Responsible for creating and managing AccountData. Holds and returns data for account.
/// </summary>
public class AccountController
{
    /// <summary>
    /// needed for initialization steps
    /// </summary>
    private Action<bool> m_onInitFinishCallback;
    private readonly SacWebClient m_webClient;
    private AccountData m_accountData;
    /// <summary>
    /// Login writes 1 under this key when the server reports a newly created account.
    /// </summary>
    public readonly string m_PlayerPrefsNewAccountKey = "IsNewAccount";
    private string m_playerName;
    public PlayerVipData m_PlayerVipData;
    public List<string> m_SolvedTutorials = new List<string>();
    public Dictionary<string, PurchaseEventData> m_PurchaseEventData = new Dictionary<string, PurchaseEventData>();
    public int m_NumberOfFriendReferalCodesUsed;
    public long m_LastRealMoneyPurchaseTimestamp = 0;
    public Dictionary<string, SpecialOfferData> m_SpecialOfferData = new Dictionary<string, SpecialOfferData>();
    private readonly IStorageService m_storageService;
    private ILogger m_logger;

    /// <summary>
    /// Becomes true once Login or UpdateAccountData stores a non-null account.
    /// </summary>
    public bool IsAccountDataAvailable
    {
        get
        {
            return this.m_accountData != null;
        }
    }

    public SocialRequestsData SocialRequestData { get; set; }

    public string PlayerName
    {
        get
        {
            // While no name is set this fallback is returned, and SendUserNameChange compares new
            // names against it.
            return this.m_playerName ?? "UnnamedPlayer";
        }
        set
        {
            this.m_playerName = value;
        }
    }

    public int CurrentVipLevel
    {
        get
        {
            // Returns 0 while no VIP data is present; otherwise the level is derived from the
            // purchased diamonds.
            return this.m_PlayerVipData != null ? GetVipLevelByPurchasedDiamonds(this.m_PlayerVipData.Diamonds) : 0;
        }
    }

    public AccountController(SacWebClient webClient, IStorageService storageService, ILogger logger)
    {
        this.m_webClient = webClient;
        this.m_storageService = storageService;
        this.m_logger = logger;
    }

    /// <summary>
    /// Returns this for chaining. The callback gets false when the ping fails or no account comes
    /// back, and true after login. It is not called at all when the ban notice is shown.
    /// </summary>
    public AccountController Init(Action<bool> onInitFinishCallback, string facebookId, string gamecenterId, string googleplayId)
    {
        this.m_onInitFinishCallback = onInitFinishCallback;
        this.SendPing(facebookId, gamecenterId, googleplayId);
        return this;
    }

    /// <summary>
    /// Replaces the cached account. Passing null makes IsAccountDataAvailable false and the getters
    /// fall back to their empty defaults.
    /// </summary>
    public void UpdateAccountData(AccountData accountData)
    {
        this.m_accountData = accountData;
    }

    public string GetAccountId()
    {
        return this.m_accountData == null ? string.Empty : this.m_accountData.AccountId;
    }

    /// <summary>
    /// Does nothing when no account is cached or the social type is not one of the three handled.
    /// Facebook ids are stored as numbers, converted through SocialData.
    /// </summary>
    public void UpdateAccountDataSocialId(string socialId, SocialType socialType)
    {
        if (this.m_accountData != null)
        {
            switch (socialType)
            {
                case SocialType.Facebook:
                    this.m_accountData.FacebookId = ControllerContainer.SocialData.GetFacebookIdAsLong(socialId);
                    break;

                case SocialType.Gamecenter:
                    this.m_accountData.GamecenterId = socialId;
                    break;

                case SocialType.Googleplay:
                    this.m_accountData.GooglePlayId = socialId;
                    break;
            }
        }
    }

    /// <summary>
    /// A Facebook id of 0 counts as unlinked and maps to an empty string. Without an account, every
    /// type yields an empty string.
    /// </summary>
    public string GetSocialIdFromAccountData(SocialType socialType)
    {
        var result = string.Empty;
        if (this.m_accountData != null)
        {
            switch (socialType)
            {
                case SocialType.Facebook:
                    result = this.m_accountData.FacebookId != 0 ? this.m_accountData.FacebookId.ToString() : string.Empty;
                    break;
                case SocialType.Gamecenter:
                    result = this.m_accountData.GamecenterId;
                    break;
                case SocialType.Googleplay:
                    result = this.m_accountData.GooglePlayId;
                    break;
            }
        }

        return result;
    }

    public string GetFriendReferralCode()
    {
        return this.m_accountData == null ? string.Empty : this.m_accountData.ReferralCode;
    }

    /// <summary>
    /// Reads from the global DIContainer storage service, not from the injected m_storageService.
    /// </summary>
    public string GetLastLoginPlatform()
    {
        return DIContainer.StorageService.GetString("LastLoginPlatform");
    }

    /// <summary>
    /// A null or empty value deletes the key instead of storing an empty string.
    /// </summary>
    public void SetLastLoginPlatform(string lastLoginPlatform)
    {
        if(string.IsNullOrEmpty(lastLoginPlatform))
        {
            DIContainer.StorageService.DeleteKey("LastLoginPlatform");
        }
        else
        {
            DIContainer.StorageService.SetString("LastLoginPlatform", lastLoginPlatform);
        }
    }

    public long GetAccountLifeTimeInSec()
    {
        // Current timestamp minus the creation date, or 0 when no account is cached.
        return this.m_accountData == null ? 0 : DIContainer.TimingService.GetCurrentTimestamp() - this.m_accountData.CreationDate;
    }

    /// <summary>
    /// Entry 0 of the VIP list is treated as level 0, and each later entry's DiamondsPurchased is
    /// the threshold for the next level, so the list must be in ascending order. For example, with
    /// thresholds [0,100,500,1000], 300 diamonds passes 100, stops at 500 and returns 1. 2000
    /// diamonds passes every threshold and returns 3 at the last index.
    /// </summary>
    public int GetVipLevelByPurchasedDiamonds(int diamondsPurchased)
    {
        var vipBalancingData = DIContainer.BalancingProvider.GetBalancingDataProvider<VIPBalancingData>().GetBalancingDataList();
        var result = 0;
        for (int i = 1; i < vipBalancingData.Count; i++)
        {
            if (diamondsPurchased < vipBalancingData[i].DiamondsPurchased)
            {
                return result;
            }
            else if (i == vipBalancingData.Count - 1)
            {
                return result + 1;
            }
            else
            {
                result++;
            }
        }

        // Reached only when the VIP list has fewer than two entries.
        return 0;
    }

    public VIPBalancingData GetCurrentVipBalancingData()
    {
        // Looks up VIP balancing data using the level number as a string id, for example "2". This
        // requires m_PlayerVipData to be set.
        return DIContainer.BalancingProvider.GetBalancingData<VIPBalancingData>(this.GetVipLevelByPurchasedDiamonds(this.m_PlayerVipData.Diamonds).ToString());
    }

    /// <summary>
    /// Expired entries are pruned in place from the VIP data's own timestamp list, so the stored
    /// data shrinks as a side effect. Popup types other than Stamina and SkillPoints return 0.
    /// </summary>
    public int GetUsedRefreshFromTheLast24Hours(RefreshPopupUIScene.RefreshPopupType refreshPopupType)
    {
        List<long> timeStamps = null;
        var result = 0;
        switch (refreshPopupType)
        {
            case RefreshPopupUIScene.RefreshPopupType.Stamina:
                timeStamps = m_PlayerVipData.RefillStaminaTimestamp;
                break;
            case RefreshPopupUIScene.RefreshPopupType.SkillPoints:
                timeStamps = m_PlayerVipData.RefreshSkillPointsTimestamp;
                break;
            default:
                break;
        }

        if (timeStamps != null)
        {
            CheckTimestampForValidity(ref timeStamps);
            result = timeStamps.Count;
        }

        return result;
    }

    /// <summary>
    /// Works like the popup overload but uses the per-difficulty reset lists. Difficulties other
    /// than Veteran and Elite return 0.
    /// </summary>
    public int GetUsedRefreshFromTheLast24Hours(ChapterDifficulty chapterDifficulty)
    {
        List<long> timeStamps = null;
        var result = 0;
        switch (chapterDifficulty)
        {
            case ChapterDifficulty.Veteran:
                timeStamps = m_PlayerVipData.ResetLimitedTriesVeteranTimestamp;
                break;
            case ChapterDifficulty.Elite:
                timeStamps = m_PlayerVipData.ResetLimitedTriesEliteTimestamp;
                break;
            default:
                break;
        }

        if (timeStamps != null)
        {
            CheckTimestampForValidity(ref timeStamps);
            result = timeStamps.Count;
        }

        return result;
    }

    private void SendPing(string facebookId, string gamecenterId, string googleplayId)
    {
        // Only status 200 continues to Login; any other status logs an error and reports failure.
        this.m_webClient.Ping((int pingResponseStatus) =>
        {
            if (pingResponseStatus == 200)
            {
                this.Login(facebookId, gamecenterId, googleplayId);
            }
            else
            {
                this.m_logger.Error(GetType(), "Ping is null, loading data from server failed!");
                this.m_onInitFinishCallback(false);
            }
        });
    }

    private void Login(string facebookId, string gamecenterId, string googleplayId)
    {
        var guestId = string.Empty;
        // The stored guest id is only sent when no social id is given, so a social login never
        // reuses it.
        if (string.IsNullOrEmpty(facebookId) && string.IsNullOrEmpty(gamecenterId) && string.IsNullOrEmpty(googleplayId))
        {
            guestId = this.m_storageService.GetString("guestaccountid");
        }

        // These login parameters are always sent empty or zero.
        var crmCookie = string.Empty;
        var timeZoneBias = string.Empty;
        var userToken = string.Empty;
        long userReferralCode = 0;
        var Source = string.Empty;

        this.m_webClient.Login((AccountResponseDto response) =>
        {
            this.m_accountData = response.Account;
            if (this.m_accountData == null)
            {
                this.m_onInitFinishCallback(false);
                return;
            }

            // Save GuestId, only needed for login process
            if (this.m_accountData.FacebookId == 0 && string.IsNullOrEmpty(this.m_accountData.GamecenterId))
            {
                // The condition ignores GooglePlayId, so an account linked only to Google Play
                // also has its id saved under the guest key.
                this.m_storageService.SetString("guestaccountid", this.m_accountData.AccountId);
            }

            // Save SocialLinkIds
            this.m_storageService.SetString(ControllerContainer.SocialData.GetStorageServiceLoginKey(SocialType.Facebook), this.m_accountData.FacebookId.ToString());
            this.m_storageService.SetString(ControllerContainer.SocialData.GetStorageServiceLoginKey(SocialType.Gamecenter), this.m_accountData.GamecenterId);
            this.m_storageService.SetString(ControllerContainer.SocialData.GetStorageServiceLoginKey(SocialType.Googleplay), this.m_accountData.GooglePlayId);

            // Save userToken
            this.m_storageService.SetString("userToken", this.m_accountData.Usertoken);

            // When the ban has not expired and a UIRoot exists, the spinner is hidden, the ban
            // date is shown and the method returns without calling the init callback. Without a
            // UIRoot, login goes on as normal.
            if (this.m_accountData.BannedUntil > DIContainer.TimingService.GetCurrentTimestamp())
            {
                UIRoot UI = Root.Instance.Registry.GetMonoBehaviour<UIRoot>();
                if (UI != null)
                {
                    UI.HideUIElement("Element_LoadingSpinner");
                    DIContainer.PopupService.DisplayNotificationPopup("txt_notification_popup_banned_until", null, null, false, new[] { DIContainer.TimingHelper.TimeStampToDateTime(this.m_accountData.BannedUntil).ToString() });
                    return;
                }
            }

            // New accounts are flagged in storage and renamed first. Success is reported after the
            // rename attempt, whatever its outcome.
            if (response.IsNewAccount)
            {
                this.m_storageService.SetInt(m_PlayerPrefsNewAccountKey, 1);
                this.ChangeNameToSocialUserName(() =>
                {
                    this.m_onInitFinishCallback(true);
                });
            }
            else
            {
                this.m_onInitFinishCallback(true);
            }
        }, guestId, crmCookie, DIContainerConfiguration.BalancingDataVersion, timeZoneBias, ControllerContainer.SocialData.GetFacebookIdAsLong(facebookId), userToken, userReferralCode, Source, gamecenterId, googleplayId);
    }

    /// <summary>
    /// Facebook is checked first, then the achievement service. The Facebook name arrives
    /// asynchronously. With no social login, the callback runs at once.
    /// </summary>
    public void ChangeNameToSocialUserName(Action onNameChangeFinishedCallback)
    {
        DebugLog.Log("Trying to change the player's name to the linked social user name.");

        if (ControllerContainer.SocialData.IsLoggedInWithFacebook())
        {
            DebugLog.Log("Valid facebook login was found. Getting username from facebook.");

            DIContainer.FacebookService.GetUserFirstname((string facebookUserName) =>
            {
                SendUserNameChange(facebookUserName, onNameChangeFinishedCallback);
            });
        }
        else if (ControllerContainer.SocialData.IsLoggedInWithAchievementService())
        {
            DebugLog.Log("Valid gamecenter/googleplay login was found. Getting username from gamecenter/googleplay.");

            SendUserNameChange(DIContainer.AchievementService.GetUserName(), onNameChangeFinishedCallback);
        }
        else if (onNameChangeFinishedCallback != null)
        {
            onNameChangeFinishedCallback();
        }
    }

    /// <summary>
    /// Spaces are stripped before comparing, so "Ann Lee" becomes "AnnLee". The request is only
    /// sent when the name is non-empty and differs from PlayerName. The local name changes only on
    /// an OK result. The callback, when given, runs on every path.
    /// </summary>
    private void SendUserNameChange(string socialUserName, Action onNameChangeFinishedCallback)
    {
        DebugLog.Log(string.Format("Social username: '{0}'", socialUserName));

        // Universal rename removal of spaces
        socialUserName = socialUserName != null ? socialUserName.Replace(" ", string.Empty) : null;

        if (!string.IsNullOrEmpty(socialUserName) && !socialUserName.Equals(PlayerName))
        {
            DebugLog.Log("Start webrequest to rename player.");

            DIContainer.SACWebClient.SetPlayerName((PlayerNameResponseDto response) =>
            {
                DebugLog.Log(string.Format("Result of renaming the player: '{0}'", response.Result));
                if (response.Result == RESTResultEnum.OK)
                {
                    PlayerName = socialUserName;
                }

                if (onNameChangeFinishedCallback != null)
                {
                    onNameChangeFinishedCallback();
                }
            }, socialUserName);
        }
        else if (onNameChangeFinishedCallback != null)
        {
            onNameChangeFinishedCallback();
        }
    }

    /// <summary>
    /// Walks backwards so removals do not shift entries not yet visited. Entries more than 86400
    /// seconds old are dropped, while exactly 24h is kept. Remove takes the first equal value, but
    /// any equal duplicate is just as old, so the count stays correct.
    /// </summary>
    private void CheckTimestampForValidity(ref List<long> timeStampList)
    {
        for (int i = timeStampList.Count - 1; i >= 0; i--)
        {
            var timeNow = DIContainer.TimingService.GetCurrentTimestamp();
            var timeDiff = timeNow - timeStampList[i];
            if (timeDiff > 86400)//86400 = 24h
            {
                timeStampList.Remove(timeStampList[i]);
            }
        }
    }
}
