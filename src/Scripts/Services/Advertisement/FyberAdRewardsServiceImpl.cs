using Chimera.Library.Components.Interfaces;
using FyberPlugin;
using SAC.Shared.BalancingData;
using SAC.Shared.Models;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implementation for the fyber advertisement system.
/// </summary>
public class FyberAdRewardsServiceImpl
{
    public enum AdUsageType
    {
        none,
        /// <summary>
        /// Watch an ad and get a chance to get a better chest than a normal silver chest fulfilling the firstInBundle requirement.
        /// </summary>
        AD_SilverchestFreetry,
        /// <summary>
        /// Watch an ad and get a gold chest fulfilling the firstInBundle requirement.
        /// </summary>
        AD_GoldchestFreetry,
        AD_StaminaRefill,
        AD_SkillpointRefill,
        AD_PvPChances,
        AD_VeteranChances,
        AD_EliteChances,
    }

    #region Events

    /// <summary> Action gets executed when an ad is finished. Parameter bool false if ad failed </summary>
    public event Action<bool> AdFinished;

    /// <summary> Action gets executed when an ad is started. Parameter string indicates what kind of ad was started from the network</summary>
    public event Action<string> AdStarted; 

    /// <summary> Action gets executed when an reward is given. Supplied data is result data from the network and can be null! Check if null and fill with default data </summary>
    public event Action<string, string, double> RewardSuccess;

    /// <summary> Action gets executed when an reward is not given. Supplied data is result data from the network and can be null! Check if null and fill with default data </summary>
    public event Action<string, string> RewardError;

    #endregion Events

    private const int ADBUFFER_MIN_LENGTH = 1;

    public int AdBufferMinLength { get { return ADBUFFER_MIN_LENGTH; } }

    private const int m_minTimeBetweenAdRequestsInSeconds = 10;
    private long m_lastAdRequestTime;
    private Queue<Ad> m_ads;

    public FyberAdRewardsServiceImpl()
    {

    }

    /// <summary>
    /// Initialization for the fyber network.
    /// </summary>
    /// <returns>Class instance if all ok or null if initialization of the network failed. </returns>
    public FyberAdRewardsServiceImpl Init(string fyberAppId)
    {
        m_ads = new Queue<Ad>();

        string fyberSecurityToken = DIContainer.GetClientConfig().FyberSecurityToken;

        if (string.IsNullOrEmpty(fyberAppId))
        {
            DebugLog.Error(GetType(), "fyberAppId is null or empty, not using Fyber!");
            return null;
        }

        if (string.IsNullOrEmpty(fyberSecurityToken))
        {
            DebugLog.Error(GetType(), "fyberSecToken is null or empty, not using Fyber!");
            return null;
        }

        // Enable logging
        if (DIContainerConfiguration.IsDevServerBuild)
        {
            FyberLogger.EnableLogging(true);
        }

        Settings settings = Fyber.With(fyberAppId.Trim())
            .WithUserId(DIContainer.GetClientConfig().FyberUserId)
            .WithSecurityToken(fyberSecurityToken)
            .Start();
        // Disable user notifications on completion and on reward
        settings.NotifyUserOnCompletion(false).NotifyUserOnReward(false);

        // Subscribe event listeners
        FyberCallback.NativeError += OnNativeError;
        FyberCallback.AdStarted += OnAdStarted;
        FyberCallback.AdFinished += OnAdFinished;
        FyberCallback.AdAvailable += OnAdAvailable;
        FyberCallback.AdNotAvailable += OnAdNotAvailable;
        FyberCallback.RequestFail += OnRequestFail;
        FyberCallback.VirtualCurrencyError += OnVirtualCurrencyError;
        FyberCallback.VirtualCurrencySuccess += OnVirtualCurrencySuccess;

        return this;
    }

    #region Callback Actions

    void OnNativeError(string errorMessage)
    {
        DebugLog.Error("Fyber", "NativeError: " + errorMessage);
        RequestAdWhenAllowedByMinTime();
    }

    void OnAdStarted(Ad ad)
    {
        DebugLog.Log("Fyber", "AdStarted: " + ad.PlacementId);
        if(AdStarted != null)
        {
            AdStarted.Invoke(ad.PlacementId);
        }
    }

    void OnAdFinished(AdResult result)
    {
        DebugLog.Log("Fyber", "AdFinished: " + result.Status + ", " + result.Message);

        if(AdFinished != null)
        {
            AdFinished((result.Status == AdStatus.OK));
        }
    }

    void OnAdAvailable(Ad ad)
    {
        DebugLog.Log("Fyber", "AdAvailable: " + ad.PlacementId);
        m_ads.Enqueue(ad);
    }

    void OnAdNotAvailable(AdFormat adFormat)
    {
        DebugLog.Warn("Fyber", "AdNotAvailable: " + adFormat);
        RequestAdWhenAllowedByMinTime();
    }

    void OnRequestFail(RequestError requestError)
    {
        DebugLog.Error("Fyber", "RequestFail: " + requestError.Description);
        RequestAdWhenAllowedByMinTime();
    }

    void OnVirtualCurrencyError(VirtualCurrencyErrorResponse vcer)
    {
        DebugLog.Error("Fyber", "VirtualCurrencyError: " + vcer.Code + ", " + vcer.Message + ", " + vcer.Type);
        if(RewardError != null)
        {
            RewardError(vcer.Code, vcer.Message + " | " + vcer.Type);
        }
    }

    void OnVirtualCurrencySuccess(VirtualCurrencyResponse vcr)
    {
        DebugLog.Log("Fyber", "VirtualCurrencySuccess: " + vcr.CurrencyName + ", " + vcr.LatestTransactionId);
        if(RewardSuccess != null)
        {
            RewardSuccess(vcr.CurrencyId, vcr.CurrencyName, vcr.DeltaOfCoins);
        }
    }


    #endregion Callback Actions

    public bool ShowAd(Action  onAdStarted, Action<bool> onAdFinished)
    {
        if (m_ads == null || m_ads.Count == 0)
        {
            DebugLog.Error(GetType(), "No ad available!");
            DIContainer.PopupService.DisplayNotificationPopup("txt_no_ad_available_error");
            if(onAdFinished != null)
            {
                onAdFinished(false);
            }
            RequestAdWhenAllowedByMinTime();
            return false;
        }

        AdCallback globalCallback = new GlobalAdCallback(
            onAdStarted: () =>
            {
                Chimera.UI.UIRoot uiroot = Root.Instance.Registry.GetMonoBehaviour<Chimera.UI.UIRoot>();

                if (uiroot != null)
                {
                    uiroot.m_EventSystem.enabled = false;
                }

                if (onAdStarted != null)
                {
                    onAdStarted();
                }
            },
            onAdFinished: (bool adFinished) =>
            {
                Chimera.UI.UIRoot uiroot = Root.Instance.Registry.GetMonoBehaviour<Chimera.UI.UIRoot>();

                if (uiroot != null)
                {
                    uiroot.m_EventSystem.enabled = true;
                }

                int adsToRequest = ADBUFFER_MIN_LENGTH - m_ads.Count;
                for (int i = 0; i < adsToRequest; i++)
                {
                    RequestAd();
                }

                if(onAdFinished != null)
                {
                    onAdFinished(adFinished);
                }
            });


        Ad ad = m_ads.Dequeue();
        ad.WithCallback(globalCallback).Start();

        return true;

    }

    private void RequestAdWhenAllowedByMinTime()
    {
        long deltaTime = DIContainer.TimingService.GetCurrentTimestamp() - m_lastAdRequestTime;
        if(deltaTime > m_minTimeBetweenAdRequestsInSeconds)
        {
            RequestAd();
        }
    }

    /// <summary>
    /// Request an ad
    /// </summary>
    public void RequestAd()
    {
        DebugLog.Log(GetType(), "Requesting new fyber video ad");

        m_lastAdRequestTime = DIContainer.TimingService.GetCurrentTimestamp();
        RewardedVideoRequester.Create().NotifyUserOnCompletion(false).Request();
    }

    private class CustomVirtualCurrencyCallback : VirtualCurrencyCallback
    {
        private readonly Action<string, string, double> m_successCallback;
        private readonly Action<string> m_errorCallback;

        public CustomVirtualCurrencyCallback(Action<string, string, double> successCallback, Action<string> errorCallback)
        {
            m_successCallback = successCallback;
            m_errorCallback = errorCallback;
        }

        public void OnRequestError(RequestError error)
        {
            Debug.Log(("OnRequestError: " + error.Description));
            if (m_errorCallback != null)
            {
                m_errorCallback(error.Description);
            }
        }

        public void OnError(VirtualCurrencyErrorResponse vcsError)
        {
            DebugLog.Log(GetType(), string.Format("Delta of coins request failed.\nError Type: {0}\nError Code: {1}\nError Message: {2}",
                                   vcsError.Type, vcsError.Code, vcsError.Message));

            if (m_errorCallback != null)
            {
                m_errorCallback(vcsError.Message + " (" + vcsError.Code + ")");
            }
        }

        public void OnSuccess(VirtualCurrencyResponse response)
        {
            DebugLog.Log(GetType(), "virtual currency response success. Delta of coins received: " + response.DeltaOfCoins);

            if (m_successCallback != null)
            {
                m_successCallback(response.CurrencyId, response.CurrencyName, response.DeltaOfCoins);
            }
        }
    }

    private class GlobalAdCallback : AdCallback
    {
        private Action m_onAdStarted;
        private Action<bool> m_onAdFinished;

        public GlobalAdCallback(Action onAdStarted, Action<bool> onAdFinished)
        {
            m_onAdStarted = onAdStarted;
            m_onAdFinished = onAdFinished;
        }

        /// <summary>
        /// Callback when the ad is started, pass it implementation on a case by case basis if needed.
        /// </summary>
        /// <param name="ad">The ad that has started. </param>
        public void OnAdStarted(Ad ad)
        {
            UnityEngine.Debug.Log("OnAdStarted. Ad " + ad.AdFormat + " with placementId: " + ad.PlacementId + " has started");
            if (m_onAdStarted != null)
            {
                m_onAdStarted();
            }
            else
            {
                Debug.LogWarning("Fyber: onAdStarded action was null");
            }
        }

        /// <summary>
        /// Callback when the ad has finished, pass it implementation on a case by case basis if needed.
        /// </summary>
        /// <param name="result">The result of the finished ad.</param>
        public void OnAdFinished(AdResult result)
        {
            UnityEngine.Debug.Log("OnAdFinished. Ad " + result.AdFormat + " finished with status: " + result.Status + " and message: " + result.Message);
            if (m_onAdFinished != null)
            {
                m_onAdFinished(result.Message == "CLOSE_FINISHED");
            }
            else
            {
                Debug.LogWarning("Fyber: onAdFinished action was null");
            }
        }
    }

}
