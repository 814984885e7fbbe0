/*
 * Builds the invite tab: a list of invitable Facebook friends, the player's referral code and a
 * row of invite-count rewards. Initialize defers everything to the end of the frame and clears
 * blinds left from an earlier opening. It then starts the asynchronous friend fetch, shows the
 * referral code and fills the rewards. Reward rows are matched by position to the balancing
 * entries sorted by required invite count, and a stored counter marks which reached rewards are
 * new.
 */
using Chimera.Library.Components.Unity3D;
using Chimera.UI;
using SAC.Shared;
using SAC.Shared.BalancingData;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class FriendlistUICategoryInvite : CategorizedBaseUISceneTab
{
    #region Fields

    /// <summary>
    /// Blinds created by the last build, tracked so the next Initialize can destroy them.
    /// </summary>
    private List<FriendlistSocialBlind> m_inviteBlindInstances = new List<FriendlistSocialBlind>();
    private List<SocialFriendBundleData> m_friends = new List<SocialFriendBundleData>();

    [SerializeField]
    private GameObject m_fbBlindPrefab;
    [SerializeField]
    private Transform m_fbBlindContainer;
    [SerializeField]
    private FriendlistReferralCodeUIElement m_referralCodeUiElement;
    [SerializeField]
    private List<FriendlistUIInviteReward> m_inviteRewards;
    [SerializeField]
    private TextMeshProUGUI m_inivitedPlayersText;
    #endregion

    #region Properties

    private Root m_root
    {
        get { return Root.Instance; }
    }

    private UIRoot m_uiRoot
    {
        get { return m_root != null ? m_root.Registry.GetMonoBehaviour<UIRoot>() : null; }
    }

    #endregion

    #region BaseUIScene Methods

    public override void Initialize(object[] additionalArgs)
    {
        m_root.CallDelayed(new WaitForEndOfFrame(), () =>
        {
            CleanupInviteBlinds();

            InitFacebookFriendsPlayingApp();

            m_referralCodeUiElement.DisplayReferralCode();

            InitFriendInvites();
        });
    }

    private void InitFriendInvites()
    {
        int invitedFriends = ControllerContainer.Account.m_NumberOfFriendReferalCodesUsed;

        m_inivitedPlayersText.text = invitedFriends.ToString();

        List<FriendInviteRewardBalancingData> inviteRewardBalancings = DIContainer.BalancingProvider.GetBalancingDataProvider<FriendInviteRewardBalancingData>().GetBalancingDataList();
        // NameId holds the required invite count. Sorting on its parsed value gives numeric order,
        // so "5" precedes "10", and an unparseable id sorts as 0.
        inviteRewardBalancings.Sort(delegate(FriendInviteRewardBalancingData balancing1, FriendInviteRewardBalancingData balancing2)
        {
            int friendsNeeded1 = 0;
            int.TryParse(balancing1.NameId, out friendsNeeded1);

            int friendsNeeded2 = 0;
            int.TryParse(balancing2.NameId, out friendsNeeded2);

            return friendsNeeded1.CompareTo(friendsNeeded2);
        });

        for (int i = 0; i < inviteRewardBalancings.Count; i++)
        {
            FriendInviteRewardBalancingData data = inviteRewardBalancings[i];

            int amountOfFriendsNeeded = 0;
            int.TryParse(data.NameId, out amountOfFriendsNeeded);

            bool rewardClaimed = invitedFriends >= amountOfFriendsNeeded;
            // A reward is fresh when it is reached and above the stored LastCheckedInviteRewards
            // value. The stored value is read on each pass, so with 7 invites, thresholds 3, 5 and
            // 10 and a stored 0, both 3 and 5 are fresh and the stored value ends at 5.
            bool freshClaimed = rewardClaimed && DIContainer.StorageService.GetInt("LastCheckedInviteRewards", 0) < amountOfFriendsNeeded;

            // Row i gets the i-th sorted entry, so m_inviteRewards needs at least as many rows as
            // there are reward balancing entries.
            m_inviteRewards[i].Init(data, rewardClaimed, freshClaimed);

            if (rewardClaimed && freshClaimed)
            {
                DIContainer.StorageService.SetInt("LastCheckedInviteRewards", amountOfFriendsNeeded);
            }
        }
    }

    private void InitFacebookFriendsPlayingApp()
    {
        // The friend fetch runs only when logged in with Facebook, and the spinner is shown only
        // if the fetch call returns true; the callback hides it and builds the blinds.
        if (ControllerContainer.SocialData.IsLoggedInWithFacebook(true)
            && ControllerContainer.FriendData.GetInvitableSocialFriends(delegate(List<SocialFriendBundleData> friendlist)
        {
            m_root.HideLoadingSpinner();

            m_friends = (friendlist == null) ? new List<SocialFriendBundleData>() : new List<SocialFriendBundleData>(friendlist);

            InitializeInviteBlinds();
        }))
        {
            m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        }
    }

    private void InitializeInviteBlinds()
    {
        foreach (SocialFriendBundleData data in m_friends)
        {
            GameObject instance = GameObject.Instantiate(m_fbBlindPrefab);
            if (instance == null)
            {
                return;
            }

            instance.transform.SetParent(m_fbBlindContainer);
            instance.transform.localScale = Vector3.one;

            FriendlistSocialBlind blind = instance.GetComponent<FriendlistSocialBlind>();
            if (blind == null)
            {
                return;
            }

            blind.Initialize(data);

            m_inviteBlindInstances.Add(blind);
        }

        ControllerContainer.SocialData.UpdateAchievementServiceAvatars();
    }
    private void CleanupInviteBlinds()
    {
        // Walks backwards and clears the list afterwards; entries whose object is already gone are
        // skipped.
        for (int i = m_inviteBlindInstances.Count - 1; i >= 0; i--)
        {
            FriendlistSocialBlind blind = m_inviteBlindInstances[i];
            if (blind != null && blind.gameObject != null)
            {
                Root.Instance.ReparentAndDestroy(blind.gameObject);
            }
        }

        m_inviteBlindInstances.Clear();
    }
    #endregion
}
