using SAC.Shared.Services.FacebookService;
using System;
using System.Collections.Generic;

/// <summary>
/// Implementation for the invitation service.
/// </summary>
public class InvitationServiceUrlSchemeImpl : IInvitationService
{
    public InvitationServiceUrlSchemeImpl()
    {
    }

    /// <summary>
    /// Invites the account from the given app.
    /// </summary>
    /// <param name="invitationApp">Invitation app.</param>
    public void Invite(InvitationApp invitationApp)
    {
        DebugLog.Log(GetType(), "Trying to open invite window for: " + invitationApp);

        // Get inviter's friend referral code
        string inviterFriendReferralCode = ControllerContainer.Account.GetFriendReferralCode();

        // We will use this data as branch.io deep link data, so branch clent will have the following data available in deep linking mechanism (opening the link)
        Dictionary<string, string> branchIoData = new Dictionary<string, string>()
        {
            { "invitedby", inviterFriendReferralCode },
            { "invitationapp", invitationApp.ToString() }
        };

        // The tag uses the form "invitedby:<code>", the same referral code that is placed in the
        // link data under "invitedby".
        List<string> branchIoTags = new List<string>
        {
            // we add tag to the generated link like "invitedby:<referral code>" to be able to track and filter the link
            // we can use this information on dashboard to display related data
            string.Format("invitedby:{0}", inviterFriendReferralCode),
        };

        // request an url for the target friend via branch.io, link will contain the data supplied
        DIContainer.GetReferralService().GetShortUrl(
            invitationApp.ToString(),
            OnAppInviteUrlCreated,
            invitationApp, null, branchIoData, branchIoTags);
    }

    /// <summary>
    /// Invite url is created, we can come from any application (facebook, whatsapp, sms e.t.c). Open the url based the incoming data
    /// </summary>
    /// <param name="branchIoUrl">Url created, it will contain referral data which will be handeled when the user received the link</param>
    /// <param name="state">State of the url request(request state)</param>
    private void OnAppInviteUrlCreated(string branchIoUrl, object state)
    {
        DebugLog.Log(GetType(), "OnAppSharingUrlCreated " + branchIoUrl);

        // validate incoming state to prevent errors
        if (!(state is InvitationApp))
        {
            DebugLog.Error(GetType(), "Invalid invite button state InvitationApp.");
            return;
        }
        InvitationApp typedState = (InvitationApp)state;

        // log for analytics
        DIContainer.GetAnalyticsSystem().LogEventWithParameters("Social_Invite",
            DIContainer.AnalyticsHelper.GetStandardPayloadWithParameters(new Dictionary<string, string> { { "invite_channel", typedState.ToString() } }));


        //----- open incoming share channel (facebook, whatsapp e.t.c )

        // set my invitation url variable
        string myInviteLanguage = string.Empty;
        string myShareContent = string.Empty;
        // This stays null for both Facebook cases and for any channel not listed in the switch,
        // which skips the OpenURL call below.
        string appUrlToInvoke = null;
        switch (typedState)
        {
            // set inviteAppUrlToInvoke variable for invite channel so we can invoke it below
            case InvitationApp.Twitter:
                // The localized text is formatted with the short link first and the whole result
                // is escaped afterwards, so the link's own "?", "&" and "=" are percent-encoded
                // too and cannot split the message query parameter.
                myShareContent = Uri.EscapeDataString(string.Format(DIContainer.LocaService.Tr("twitter_txt_invitemessage_content"), branchIoUrl));
                appUrlToInvoke = string.Format("twitter://post?message={0}", myShareContent);
                break;
            case InvitationApp.Whatsapp:
                myShareContent = Uri.EscapeDataString(string.Format(DIContainer.LocaService.Tr("whatsapp_txt_invitemessage_content"), branchIoUrl));
                appUrlToInvoke = string.Format("whatsapp://send?text={0}", myShareContent);
                break;
            case InvitationApp.EMail:
                myInviteLanguage = Uri.EscapeDataString(DIContainer.LocaService.Tr("email_txt_invitemessage_subject"));
                myShareContent = Uri.EscapeDataString(string.Format(DIContainer.LocaService.Tr("email_txt_invitemessage_content"), branchIoUrl));
                // The recipient is left empty so the mail app asks for one. Subject and body are
                // escaped separately so an "&" inside either one cannot start a new parameter.
                appUrlToInvoke = string.Format("mailto:?subject={0}&body={1}", myInviteLanguage, myShareContent);
                break;
            case InvitationApp.SMS:
                myShareContent = Uri.EscapeDataString(string.Format(DIContainer.LocaService.Tr("sms_txt_invitemessage_content"), branchIoUrl));
                appUrlToInvoke = string.Format("sms:?body={0}", myShareContent);
                break;
            case InvitationApp.Facebook:
                // The Facebook cases open no URL here. The work may run later, after an
                // asynchronous login, or not at all if that login fails.
                DoWhenLoggedInToFacebook(() =>
                {
                    InviteFriendsOnFacebook(branchIoUrl);
                });
                break;
            case InvitationApp.FacebookShare:
                DoWhenLoggedInToFacebook(() =>
                {
                    ShareLinkOnFacebook(branchIoUrl);
                });
                break;
        }

        // invoke the url
        if (!String.IsNullOrEmpty(appUrlToInvoke))
        {
            DebugLog.Log(GetType(), "Set invite app url to " + appUrlToInvoke);
            UnityEngine.Application.OpenURL(appUrlToInvoke);
        }
    }

    /// <summary>
    /// Ensure that we are logged in to Facebook before invoking action.
    /// </summary>
    /// <param name="doThis"> Action to execute after loggin in to Facebook</param>
    private void DoWhenLoggedInToFacebook(Action doThis)
    {
        DebugLog.Log(GetType(), "DoWhenLoggedInToFacebook");

        // A null action returns before any login attempt, so no login prompt appears.
        if (doThis == null)
        {
            DebugLog.Error(GetType(), "no callback given!");
            return;
        }
        if (DIContainer.FacebookService.IsLoggedIn())
        {
            doThis();
        }
        else
        {
            DebugLog.Log(GetType(), "Not logged in to Facebook. Now logging in...");
            // Login may finish on a later frame. The action is never run before the callback
            // arrives.
            DIContainer.FacebookService.Login((Facebook.Unity.ILoginResult result) =>
            {
                DebugLog.Log(GetType(), "Facebook login callback received");
                // Login success is judged by the service's state after the callback, not by the
                // result object. On failure the pending action is dropped and only logged.
                if (!DIContainer.FacebookService.IsLoggedIn())
                {
                    DebugLog.Error(GetType(), "Not logged in! Error?: " + result.Error);
                    return;
                }
                doThis();
            });
        }
    }

    /// <summary>
    /// Given link will be shared to all the friends who are using the same application (from public facebook data of the user.)
    /// </summary>
    /// <param name="invitationUrl">Data(url) to share</param>
    private void InviteFriendsOnFacebook(string invitationUrl)
    {
        DebugLog.Log(GetType(), "InviteFacebookFriends");

        // invoke facebook invite friends link share mechanism
        DIContainer.FacebookService.InviteFriends(invitationUrl, DIContainer.GetClientConfig().InvitationAppImage,
                                                            friends =>
                                                            {
                                                                // A null friends list is logged as zero invited.
                                                                int invitedListCount = friends != null ? friends.Count : 0;
                                                                DebugLog.Log(GetType(), "Facebook ShareInviteFriendsLink callback received, invited " + invitedListCount);
                                                            });
    }

    /// <summary>
    /// Shares the given link on user's timeline via facebook
    /// </summary>
    /// <param name="shareUrl">Share URL.</param>
    private void ShareLinkOnFacebook(string shareUrl)
    {
        DebugLog.Log(GetType(), "ShareLinkOnFacebook");


        // invoke facebook share functionality
        DIContainer.FacebookService.ShareLink(shareUrl, (string s, string s1) =>
            {
                DebugLog.Log(GetType(), "Facebook ShareLink callback received");
            });
    }
}
