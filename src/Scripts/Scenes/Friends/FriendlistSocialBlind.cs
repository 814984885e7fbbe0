/*
 * Shows one friend from the social platform (name, hero, level, combat power, avatar and platform
 * icon) and lets the player invite them. Initialize stores the data and fills the row. OnInvite
 * shows a spinner, sends the invite, and its callback records the invite locally, reloads the
 * friend list from the server and removes this row.
 */
using SAC.Shared.Models;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using TMPro;
using SAC.Shared.DTO.Friend;
using Chimera.UI;

public class FriendlistSocialBlind : MonoBehaviour
{
    [SerializeField]
    private Text m_name;

    [SerializeField]
    private TextMeshProUGUI m_class;

    [SerializeField]
    private TextMeshProUGUI m_cp;

    [SerializeField]
    private RawImage m_avatar;

    [SerializeField]
    private Image m_socialIcon;

    private SocialFriendBundleData m_socialFriendData;

    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    /// <summary>
    /// These return null when no Root instance exists. Only m_uiRoot is null-checked by its caller.
    /// </summary>
    private UIRoot m_uiRoot
    {
        get
        {
            return m_root != null ? m_root.Registry.GetMonoBehaviour<UIRoot>() : null;
        }
    }

    private FriendlistUIScene m_friendlistUiScene
    {
        get
        {
            return m_root != null ? m_root.Registry.GetMonoBehaviour<FriendlistUIScene>() : null;
        }
    }

    public void Initialize(SocialFriendBundleData socialFriendData)
    {
        m_socialFriendData = socialFriendData;
        InitializeValues();
        InitializeIcons();
    }

    private void InitializeValues()
    {
        FriendBundleData friendData = m_socialFriendData.FriendData;

        int cp = friendData.CharacterBundle.Character.CombatPower;

        // A non-positive stored combat power is treated as missing and recomputed locally.
        if (cp <= 0)
        {
            cp = m_root.Character.GetCombatPower(friendData.CharacterBundle.Character);
        }

        // The raw combat power number is inserted without number formatting.
        m_cp.text = string.Format(DIContainer.LocaService.Tr("txt_abbr_combatpower"), cp);

        // Puts the raw CharacterId on the first line, and on the second line the level label
        // immediately followed by the level number.
        m_class.text = friendData.CharacterBundle.Character.CharacterId + "\n" + DIContainer.LocaService.Tr("txt_level") + friendData.CharacterBundle.Character.Level;

        m_name.text = m_socialFriendData.FriendName;
    }

    private void InitializeIcons()
    {
        Sprite platformIcon;

        if (ControllerContainer.SocialData.TryGetSocialPlatformIcon(m_socialFriendData.FriendData, out platformIcon))
        {
            m_socialIcon.enabled = true;
            m_socialIcon.sprite = platformIcon;
        }
        else
        {
            m_socialIcon.enabled = false;
        }

        ControllerContainer.SocialData.SetSocialAvatar(this, m_avatar, m_name, m_socialFriendData.FriendData);
    }

    public void OnInvite()
    {
        if (m_uiRoot != null)
        {
            m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        }

        // Checks whether the friend's GamecenterId appears among the achievement service's friends
        // and passes the result to the invite request.
        bool isFriendRelatedToThisGame = DIContainer.AchievementService.GetFriends().Find((IUserProfile friend) => friend.id == m_socialFriendData.FriendData.GamecenterId) != null;

        DIContainer.SACWebClient.InviteFriend(InviteFriendCallback, m_socialFriendData.FriendData.CharacterBundle.AccountId, true, isFriendRelatedToThisGame);
    }

    /// <summary>
    /// The response is not inspected. The friend is recorded as invited and the row is destroyed
    /// after 0.1 s regardless.
    /// </summary>
    private void InviteFriendCallback(InviteFriendResponseDto addFriendResponse)
    {
        ControllerContainer.FriendData.InviteFriend(m_socialFriendData.FriendData, false);
        m_friendlistUiScene.RefreshFriendsFromServer(null, false);
        m_root.ReparentAndDestroy(this.gameObject, 0.1f);
    }
}
