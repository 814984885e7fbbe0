/*
 * Wraps the Branch deep-link SDK for friend invitations. Init picks the test or live key from the
 * client config depending on the build, then starts a session. When the session opens, the
 * callback stores the inviter's referral code and the link channel in storage under the two public
 * keys. m_Initialized turns true only after a successful callback, not when Init returns.
 * GetShortUrl builds an invite link from caller-supplied channel, tags, parameters and metadata,
 * and hands the URL back through the caller's callback with an opaque state object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BranchIoReferralServiceImpl
{
    public bool m_Initialized = false;
    public readonly string m_PlayerPrefsKeyReferralCode = "FriendReferralCode";
    public readonly string m_PlayerPrefsKeyInviteChannel = "FriendInviteChannel";

    public BranchIoReferralServiceImpl() { }

    public BranchIoReferralServiceImpl Init()
    {
        // Reset so a repeated Init reports not ready until the new session callback succeeds.
        m_Initialized = false;
        DebugLog.Log(GetType(), "Init Branch.io");

        if (DIContainerConfiguration.IsDevServerBuild)
        {
            DebugLog.Log(GetType(), "Enable Branch.io debug mode");
            Branch.setDebug();

            BranchData.Instance.branchKey = DIContainer.GetClientConfig().BranchIoKeyTest;
        }
        else
        {
            BranchData.Instance.branchKey = DIContainer.GetClientConfig().BranchIoKeyLive;
        }

        BranchData.Instance.branchUri = DIContainer.GetClientConfig().BranchIoUri;

        Branch.accountForFacebookSDKPreventingAppLaunch();
        Branch.initSession(InitializeAfterServercallback);

        // Returns the instance so construction and Init can be chained; the session result arrives
        // later through the callback.
        return this;
    }

    void InitializeAfterServercallback(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string error)
    {
        if (error != null)
        {
            DebugLog.Error(GetType(), "Branch Error: " + error);
        }
        else
        {
            DebugLog.Log(GetType(), "Branch initialization completed: ");
            DebugLog.Log(GetType(), "Universal Object: " + universalObject.ToJsonString());
            DebugLog.Log(GetType(), "Link Properties: " + linkProperties.ToJsonString());

            BranchUniversalObject latestUniversalObject = Branch.getLatestReferringBranchUniversalObject();
            BranchLinkProperties latestLinkProperties = Branch.getLatestReferringBranchLinkProperties();
            Dictionary<string, object> referredParameters = Branch.getLatestReferringParams();

            m_Initialized = true;

            // Only the first tag beginning with "invitedby" is used. A tag "invitedby:ABC" stores
            // "ABC" and replaces any previously stored code.
            foreach (var tag in linkProperties.tags)
            {
                if (tag.StartsWith("invitedby"))
                {
                    string referrerCode = tag.Replace("invitedby:", string.Empty);
                    DIContainer.StorageService.SetString(m_PlayerPrefsKeyReferralCode, referrerCode);
                    break;
                }
            }

            // The channel is stored whether or not a referral tag was found, replacing the
            // previous value.
            DIContainer.StorageService.SetString(m_PlayerPrefsKeyInviteChannel, linkProperties.channel);
        }
    }

    /// <summary>
    /// The callback is required. On a Branch error it is never invoked, so callers waiting on it
    /// receive nothing and must not depend on it firing.
    /// </summary>
    public void GetShortUrl(string channel, Action<string, System.Object> callback, object callbackState = null, Dictionary<string, string> controlParams = null, Dictionary<string, string> metaData = null, List<string> tags = null)
    {
        if (callback == null)
        {
            DebugLog.Error(GetType(), "Error getting short url for branch, callback was not set!");
            return;
        }

        DebugLog.Log(GetType(), "GetShortUrl for channel " + channel);

        BranchLinkProperties linkProperties = new BranchLinkProperties();
        if (tags != null)
            linkProperties.tags.AddRange(tags);

        // Every link is marked with the "invite" feature. A fixed canonical identifier and an
        // "invitation_from" metadata entry are added before any caller-supplied metadata.
        linkProperties.feature = "invite";
        linkProperties.channel = channel;
        if (controlParams != null)
            foreach (KeyValuePair<string, string> kvp in controlParams)
                linkProperties.controlParams.Add(kvp.Key, kvp.Value);

            BranchUniversalObject universalObject = new BranchUniversalObject();
        universalObject.canonicalIdentifier = "sacredlegends_app_invite";
        universalObject.metadata.Add("invitation_from", "sacredlegends_app");
        if (metaData != null)
            foreach (KeyValuePair<string, string> kvp in metaData)
                universalObject.metadata.Add(kvp.Key, kvp.Value);

        Branch.getShortURL(universalObject, linkProperties, delegate (string url, string error)
        {
            DebugLog.Log(GetType(), "getShortURL callback received");
            if (!string.IsNullOrEmpty(error))
            {
                DebugLog.Error("Branch", error);
                return;
            }

            DebugLog.Log(GetType(), "Got short url share link " + url);
            if (callback != null)
            {
                DebugLog.Log(GetType(), "Calling short url callback");
                callback(url, callbackState);
            }
        });
    }

    /// <summary>
    /// Opens the platform share flow for a prepared link with a fixed message and only logs the
    /// outcome to the console.
    /// </summary>
    public static class BranchIoHelper
    {
        private static Branch.BranchCallbackWithUrl bac;

        internal static void ShareLink(BranchUniversalObject universalObject, BranchLinkProperties branchLinkProperties)
        {
            Branch.shareLink(universalObject, branchLinkProperties, "hello there with short url", delegate (string url, string error)
            {
                if (error != null)
                {
                    Debug.LogError("Branch.shareLink failed: " + error);
                }
                else
                {
                    Debug.Log("Branch.shareLink shared params: " + url);
                }
            });
        }
    }
}
