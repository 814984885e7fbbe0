/*
 * Shows a row for each requestable player, with that player's combat power and class level, and
 * lets each row send a friend request. Rows and players are matched by list index, and the same
 * index selects the social-friend flag passed with the invite. After a successful invite the row's
 * request button is swapped for a success indicator and the ally-invited event fires. Close hands
 * control back through the callback given to Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using SAC.Shared.DTO.Friend;

public class NewAlliesDisplay : MonoBehaviour 
{
    [SerializeField]
    List<newAllyElement> m_newAllyElements;
    /// <summary>
    /// Indexed in step with m_newAllyElements and m_isSocialFriend.
    /// </summary>
    List<SAC.Shared.Models.FriendBundleData> m_requestableFriends;
    bool m_replayBattle;
    Action m_onNextButtonClickedCallback;
    /// <summary>
    /// Filled by CheckSocialFriends and OnReceivedFriends; while it is null, RequestFriend treats
    /// every player as not a social friend.
    /// </summary>
    bool[] m_isSocialFriend;

    Root m_root { get { return Root.Instance; } }
    Chimera.UI.UIRoot m_uiRoot { get { return m_root.Registry.GetMonoBehaviour<Chimera.UI.UIRoot>(); } }

    public void Initialize(List<SAC.Shared.Models.FriendBundleData> requestableFriends, Action onNextButtonClickedCallback)
    {
        m_requestableFriends = requestableFriends;
        m_onNextButtonClickedCallback = onNextButtonClickedCallback;

        // Only the first min(elements, players) rows are touched, so with 3 elements and 2 players
        // the third row keeps its prior state.
        for (int i = 0; i < m_newAllyElements.Count && i < m_requestableFriends.Count; ++i)
        {
            m_newAllyElements[i].rootElement.SetActive(m_requestableFriends[i] != null);
            if (m_requestableFriends[i] != null)
            {
                if (m_newAllyElements[i].txtCP != null)
                {
                    int combatPower = m_requestableFriends[i].CharacterBundle.Character.CombatPower;
                    // A stored combat power of zero or less is recomputed from the character.
                    if (combatPower <= 0)
                    {
                        combatPower = Root.Instance.Character.GetCombatPower(m_requestableFriends[i].CharacterBundle.Character);
                    }
                    m_newAllyElements[i].txtCP.text = string.Format(DIContainer.LocaService.Tr("txt_abbr_combatpower"), combatPower);
                }
                if (m_newAllyElements[i].txtClass != null)
                {
                    // A nonzero champion level takes precedence: ChampionLevel 0 with Level 12
                    // shows 12, while ChampionLevel 3 shows 3.
                    m_newAllyElements[i].txtClass.text = DIContainer.LocaService.Tr("class_name_" + m_requestableFriends[i].CharacterBundle.Character.CharacterId.ToLower()) + " " + string.Format(DIContainer.LocaService.Tr("generic_txt_levelnumber"), (m_requestableFriends[i].CharacterBundle.Character.ChampionLevel == 0 ? m_requestableFriends[i].CharacterBundle.Character.Level : m_requestableFriends[i].CharacterBundle.Character.ChampionLevel));
                }
            }
        }
    }

    public void RequestFriend(int index)
    {
        // Each guard logs and returns before the spinner is shown, so a rejected call leaves the
        // UI unchanged.
        if (m_requestableFriends == null)
        {
            DebugLog.Error(GetType(), "Requestable friend list is null!");
            return;
        }

        if (index < 0 || index >= m_requestableFriends.Count)
        {
            DebugLog.Error(GetType(), "Request friend index is out of range. friend count: " + m_requestableFriends.Count);
            return;
        }

        var friendData = m_requestableFriends[index];
        if (friendData == null)
        {
            DebugLog.Error(GetType(), "Got null friend to send request!");
            return;
        }

        m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        bool isSocialFriend = m_isSocialFriend != null && m_isSocialFriend[index];
        bool isSteamFriend = DIContainer.AchievementService.GetFriends().Find(friend => friend.id == friendData.GamecenterId) != null;

        DIContainer.SACWebClient.InviteFriend(delegate (InviteFriendResponseDto response) 
        {
            m_root.HideLoadingSpinner();
            ControllerContainer.FriendData.InviteFriend(friendData, true);
            // The index is checked again against the elements because a valid player index can
            // exceed the number of rows.
            if (index < m_newAllyElements.Count && m_newAllyElements[index].requestButton != null)
            {
                m_newAllyElements[index].requestButton.SetActive(false);
            }

            if (index < m_newAllyElements.Count && m_newAllyElements[index].successIndicator != null)
            {
                m_newAllyElements[index].successIndicator.SetActive(true);
            }

            if (ControllerContainer.EventRegistry.OnFriendInvitedToAllyList != null)
            {
                ControllerContainer.EventRegistry.OnFriendInvitedToAllyList();
            }
        }, friendData.CharacterBundle.AccountId,isSocialFriend,isSteamFriend, false);

    }

    private void CheckSocialFriends()
    {
        // The array matches the player list length; without a Facebook login every entry is false
        // and no lookup is made.
        m_isSocialFriend = new bool[m_requestableFriends.Count];
        if (!DIContainer.FacebookService.IsLoggedIn())
        {
            for (int i = 0; i < m_isSocialFriend.Length; i++)
            {
                m_isSocialFriend[i] = false;
            }
            return;
        }
        ControllerContainer.FriendData.GetInvitableSocialFriends(OnReceivedFriends);
    }

    private void OnReceivedFriends(List<SocialFriendBundleData> result)
    {
        // A player counts as a social friend when its FacebookId equals that of any returned
        // invitable social friend.
        for (int i = 0; i < m_requestableFriends.Count; i++)
        {
            var friendData = m_requestableFriends[i];

            m_isSocialFriend[i] = false;
            foreach (var socialFriend in result)
            {
                if (friendData.FacebookId == socialFriend.FacebookId)
                {
                    m_isSocialFriend[i] = true;
                    break;
                }
            }
        }
    }

    public void Close()
    {
        if (m_onNextButtonClickedCallback != null)
            m_onNextButtonClickedCallback();
    }

    /// <summary>
    /// Serialized row references; txtCP and txtClass may be left empty, and Initialize checks for
    /// that before writing to them.
    /// </summary>
    [Serializable]
    class newAllyElement
    {
        public GameObject rootElement;
        public GameObject requestButton;
        public GameObject successIndicator;
        public TextMeshProUGUI txtCP;
        public TextMeshProUGUI txtClass;
    }
}
