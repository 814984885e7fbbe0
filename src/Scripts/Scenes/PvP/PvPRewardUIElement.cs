/*
 * Displays one PvP reward tier and its claim state. Initialize binds it to a
 * PvpRewardBalancingData entry whose NameId doubles as the needed point count, and fills in the
 * reward amounts and icon. It also sets the animator's Locked and Claimed flags from the
 * character's stats and from PvPData's temporary claims. Claiming only plays the animation and
 * adds the tier to PvPData's temporary list. PvPCategoryRewards sends that list to the server when
 * the player goes to the shop.
 */
using SAC.Shared.BalancingData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PvPRewardUIElement : MonoBehaviour
{
    [SerializeField] private Animator m_claimAnimator = null;
    [SerializeField] private TextMeshProUGUI m_neededPointsText = null;
    [SerializeField] private TextMeshProUGUI m_additionalRewardAmountText = null;
    [SerializeField] private Image m_additionalRewardImage = null;
    [SerializeField] private TextMeshProUGUI m_rewardGoldAmountText = null;
    [SerializeField] private TextMeshProUGUI m_rewardHonorTokenAmountText = null;
    [SerializeField] private AnimatedButton m_claimAnimatedButton = null;

    /// <summary>
    /// Exposed so PvPCategoryRewards can register the first tier's button with the tutorial.
    /// </summary>
    public AnimatedButton ClaimButton
    {
        get
        {
            return m_claimAnimatedButton;
        }
    }

    private Root m_root = null;
    private PvpRewardBalancingData m_pvpRewardBalancingData = null;
    private PvPUIScene m_parentScene = null;

    public void Initialize(PvpRewardBalancingData pvpRewardBalancingData, PvPUIScene parentScene)
    {
        if (m_root == null)
        {
            m_root = Root.Instance;
        }

        m_parentScene = parentScene;
        m_pvpRewardBalancingData = pvpRewardBalancingData;

        // NameId is shown as text here and parsed as the point threshold in VerifyAnimatorState.
        m_neededPointsText.text = pvpRewardBalancingData.NameId;

        m_rewardGoldAmountText.text = DIContainer.FormattingHelper.FormatNumberToDK(pvpRewardBalancingData.GoldReward);
        m_rewardHonorTokenAmountText.text = DIContainer.FormattingHelper.FormatNumberToDK(pvpRewardBalancingData.HonorTokenReward);
        // The additional reward is a key/value pair: the value is the amount, and the key picks
        // the "Icon_" sprite.
        m_additionalRewardAmountText.text = DIContainer.FormattingHelper.FormatNumberToDK(pvpRewardBalancingData.AdditionalReward.Value);

        Sprite rewardSprite = null;
        string spriteName = "Icon_" + pvpRewardBalancingData.AdditionalReward.Key;
        if (m_root.SpriteAssignment.TryGetSprite(spriteName, out rewardSprite))
        {
            m_additionalRewardImage.sprite = rewardSprite;
        }

        VerifyAnimatorState();
    }

    public void VerifyAnimatorState()
    {
        // Deferred through WaitForGameObjectEnabled, so the flags are read from the character data
        // at that later time.
        m_root.WaitForGameObjectEnabled(gameObject, () =>
        {
            var charData = m_root.Character.GetFullCharacterData();
            int pointsNeeded = 0;
            // A NameId that isn't an integer leaves pointsNeeded at 0, so the tier counts as
            // unlocked for any non-negative point total. With NameId "50" and 30 points, the tier
            // is locked.
            int.TryParse(m_pvpRewardBalancingData.NameId, out pointsNeeded);
            m_claimAnimator.SetBool("Locked", charData.CharacterStatsData.PvpRewardPoints < pointsNeeded);
            // With no claimed list, the Claimed flag keeps its previous value, even for temporary
            // claims.
            if (charData.CharacterStatsData.PvpRewardsClaimed != null)
            {
                m_claimAnimator.SetBool("Claimed", charData.CharacterStatsData.PvpRewardsClaimed.Contains(m_pvpRewardBalancingData.NameId) || ControllerContainer.PvPData.WasRewardTemporaryClaimedBefore(m_pvpRewardBalancingData));
            }
        });
    }

    public void OnClaimButtonPressed()
    {
        m_claimAnimator.SetTrigger("Claim");
        ControllerContainer.PvPData.PutRewardToTempList(m_pvpRewardBalancingData);
        // The notification marker update is deferred through CallDelayed rather than run at once,
        // after the tier has joined the temporary list.
        m_root.CallDelayed(default(YieldInstruction), m_parentScene.UpdateNotifcationMarkers);
    }
}
