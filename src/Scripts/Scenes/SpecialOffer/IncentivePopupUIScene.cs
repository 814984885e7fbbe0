/*
 * Fills a popup that describes the bonuses for friends on a social platform and records in storage
 * which form of the popup was shown.
 */
using Chimera.UI;
using UnityEngine;
using TMPro;
using SAC.Shared.BalancingData;

public class IncentivePopupUIScene : BaseUIScene
{
    [SerializeField] private RectTransform m_popupRect;
    [SerializeField] private TextMeshProUGUI m_txtDescription;

    [Header("Reputation Gain")]
    [SerializeField] private TextMeshProUGUI m_txtReputationGainDescription;

    [Header("Reputation Start")]
    [SerializeField] private GameObject m_reputation;
    [SerializeField] private TextMeshProUGUI m_txtReputationStartDescription;
    [SerializeField] private TextMeshProUGUI m_txtFriendshipLevel;

    /// <summary>
    /// Default shown if the friends balancing lookup fails.
    /// </summary>
    private int m_reputationPercentage = 20;
    private int m_reputationStartLevel = 8;

    protected override void Awake()
    {
        base.Awake();
        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour(this);
        }
    }

    public void Initialize(bool isFriend, bool hasInvited)
    {
        bool isAchievementServiceActive = ControllerContainer.SocialData.IsAchievementServiceActive();
        // Get the actual buff amount from balancing data
        FriendsBalancingData friendsBalancingData;
        // Shows the battle reputation bonus as a percent above the normal increase; for example, a
        // platform factor of 1.5 against a base of 1.25 gives 1.2, which becomes 20.
        if (DIContainer.BalancingProvider.TryGetBalancingData("1", out friendsBalancingData))
        {
            // Percentage => "(GamecenterReputationBattleIncrease/ReputationBattleIncrease - 1) * 100"
            var gamecenterFactor = isAchievementServiceActive ? friendsBalancingData.GamecenterReputationBattleIncrease : friendsBalancingData.GooglePlayReputationBattleIncrease;
            var reputationBattleIncreasePercentage = (gamecenterFactor / friendsBalancingData.ReputationBattleIncrease - 1) * 100;
            m_reputationPercentage = Mathf.RoundToInt(reputationBattleIncreasePercentage);
        }

        // The description key depends on whether the player invited, and whether this is a friend:
        // four keys.
        m_txtDescription.text = DIContainer.LocaService.Tr(hasInvited ? 
            isFriend ? "popup_gcincentive_dsc_invited_friend" : "popup_gcincentive_dsc_invited" : 
            isFriend ? "popup_gcincentive_dsc_invitee_friend" : "popup_gcincentive_dsc_invitee"
        );
        m_txtReputationGainDescription.text = string.Format(DIContainer.LocaService.Tr("popup_gcincentive_dsc_levelfaster"), m_reputationPercentage.ToString());
        m_reputation.SetActive(isFriend);
        // For friends, size and storage are set only if the global balancing entry is found; for
        // others, the smaller size is always used and storage is set to 1.
        if (isFriend)
        {
            GlobalBalancingData reputationStartBalancingData;
            var balancingName = isAchievementServiceActive ? "BonusReputationLevelForGamecenterFriends" : "BonusReputationLevelForGooglePlayFriends";
            if (DIContainer.BalancingProvider.TryGetBalancingData<GlobalBalancingData>(balancingName, out reputationStartBalancingData))
            {
                m_txtReputationStartDescription.text = string.Format(DIContainer.LocaService.Tr("popup_gcincentive_dsc_higherreplevel"), reputationStartBalancingData.NumberValue);
                m_txtFriendshipLevel.text = reputationStartBalancingData.NumberValue.ToString();
                m_popupRect.sizeDelta = new Vector2(m_popupRect.sizeDelta.x, 430);
                DIContainer.StorageService.SetInt("HasDisplayedIncentivePopup", 2);
            }
        }
        else
        {
            m_popupRect.sizeDelta = new Vector2(m_popupRect.sizeDelta.x, 350);
            DIContainer.StorageService.SetInt("HasDisplayedIncentivePopup", 1);
        }
    }

    public void OnAcceptButtonPressed()
    {
        // Accepting removes the next stack entry and reports the accept to the popup service.
        ControllerContainer.UiStack.RemoveNextObjectFromStack();
        DIContainer.PopupService.OnAccept(PopupType.Incentive);
    }
}
