/*
 * Fills one invite-reward row with its needed invite count, reward amount and currency icon, and
 * plays its claim animation once the row is active. Rows not yet reached are left in their default
 * animation state. Reached rows play "Claimed", and freshly reached ones play "Claim" after a
 * delay.
 */
using Chimera.Library.Components.Unity3D;
using Chimera.UI;
using SAC.Shared;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FriendlistUIInviteReward : MonoBehaviour
{
    #region Fields
    [SerializeField]
    private Animator m_rewardAnimator;
    [SerializeField]
    private TextMeshProUGUI m_amountOfInvitesNeeded, m_rewardText;
    [SerializeField]
    private Image m_rewardImage;
    #endregion

    #region Properties

    private Root m_root
    {
        get { return Root.Instance; }
    }

    #endregion

    #region Methods

    public void Init(FriendInviteRewardBalancingData inviteRewardBalancingData, bool claimed, bool freshClaimed)
    {
        m_amountOfInvitesNeeded.text = inviteRewardBalancingData.NameId;
        m_rewardText.text = inviteRewardBalancingData.Reward.Value.ToString();
        ControllerContainer.ShopData.SetCurrencySprite(m_rewardImage, inviteRewardBalancingData.Reward.Key);

        if (claimed)
        {
            // Both triggers wait until the row's object is enabled; the fresh case also waits on
            // CallDelayed with 1 before setting Claim.
            m_root.WaitForGameObjectEnabled(this.gameObject, 
                () =>
                    {
                        if (freshClaimed)
                        {
                            m_root.CallDelayed(1,
                                () =>
                                {
                                    m_rewardAnimator.SetTrigger("Claim");
                                });

                        }
                        else
                        {
                            m_rewardAnimator.SetTrigger("Claimed");
                        }
                    });
        }
    }
    #endregion
}
