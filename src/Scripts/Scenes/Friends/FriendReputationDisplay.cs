/*
 * Shows a friend's reputation level name, localized state name and progress toward the next level.
 * On a gain for the matching account it plays a Gain animation, redraws after 1.25 seconds, and
 * plays LevelUp if the new total reaches the next level's requirement. Levels are looked up by
 * reputation through DIContainer.BalancingProvider. Each level's NameId is parsed as its number,
 * so the next level is fetched by that number plus one.
 */
using System;
using System.Collections;
using SAC.Shared.BalancingData;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FriendReputationDisplay : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI m_reputationBackgroundLevelText;

    [SerializeField]
    private TextMeshProUGUI m_reputationForegroundLevelText;

    [SerializeField]
    private TextMeshProUGUI m_reputationStateNameText;

    [SerializeField]
    private Image m_reputationXpImage;

    [SerializeField]
    private Image m_reputationXpImageBackground;

    [SerializeField]
    private Animator m_reputationIncreaseAnimator;

    private FriendBundleData m_friendData;

    /// <summary>
    /// Base reputation set by Initialize; the delayed update adds each gain to this value but never
    /// stores the sum.
    /// </summary>
    private int m_reputationToUse;

    public void Initialize(FriendBundleData friendData, int reputationToUse)
    {
        ToggleReputationDisplay(true);

        m_friendData = friendData;
        m_reputationToUse = reputationToUse;

        UpdateReputationDisplay(m_reputationToUse);
    }

    private void UpdateReputationDisplay(int reputationToUse)
    {
        // When no balancing data matches the reputation, nothing on the display changes.
        var friendsBalancingData = DIContainer.BalancingProvider.GetFriendsBalancingData(reputationToUse);
        if (friendsBalancingData != null)
        {
            int reputationLevelToUse = GetReputationNeededForNextLevel(friendsBalancingData);

            if (m_reputationBackgroundLevelText != null)
            {
                m_reputationBackgroundLevelText.text = friendsBalancingData.NameId;
            }

            if (m_reputationForegroundLevelText != null)
            {
                m_reputationForegroundLevelText.text = friendsBalancingData.NameId;
            }

            if (m_reputationStateNameText != null)
            {
                m_reputationStateNameText.text = DIContainer.LocaService.Tr(friendsBalancingData.LocaId);
            }

            if (m_reputationXpImage != null)
            {
                // Shows progress within the current level, e.g. a level requiring 100, a next
                // level requiring 250 and reputation 175 give 75 / 150 = 0.5. Mathf.Max keeps the
                // divisor at least 1 when the requirement difference is zero or less.
                m_reputationXpImage.fillAmount = (reputationToUse 
                                                  - friendsBalancingData.RequiredReputation) 
                                                 / (float)Mathf.Max(1, reputationLevelToUse - friendsBalancingData.RequiredReputation);
            }
        }
    }

    public void DisplayReputationIncrease(int reputationToAdd, string accountId)
    {
        // Ignores gains for any other account and any call made before Initialize.
        if (m_friendData == null || m_friendData.CharacterBundle.AccountId.Equals(accountId) == false)
            return;

        m_reputationIncreaseAnimator.SetTrigger("Gain");

        StartCoroutine(UpdateDisplayDelayed(reputationToAdd));
    }

    private IEnumerator UpdateDisplayDelayed(int reputationToAdd)
    {
        yield return new WaitForSeconds(1.25f);

        // Each call adds to the Initialize value, so two separate gains of 10 each show base + 10.
        var newReputation = m_reputationToUse + reputationToAdd;

        UpdateReputationDisplay(newReputation);

        // The level-up check starts from the pre-gain level, e.g. NameId "3" fetches level "4" and
        // plays LevelUp if the new total meets its requirement.
        var currentFriendsBalancingData = DIContainer.BalancingProvider.GetFriendsBalancingData(m_reputationToUse);

        FriendsBalancingData nextFriendsBalancingData = null;
        if (currentFriendsBalancingData != null)
        {
            int currentFriendLevel = 0;
            // A non-numeric NameId leaves 0 here, so level "1" is looked up.
            int.TryParse(currentFriendsBalancingData.NameId, out currentFriendLevel);

            nextFriendsBalancingData = DIContainer.BalancingProvider.GetBalancingData<FriendsBalancingData>((currentFriendLevel + 1).ToString());
        }

        if (nextFriendsBalancingData != null && newReputation >= nextFriendsBalancingData.RequiredReputation)
        {
            m_reputationIncreaseAnimator.SetTrigger("LevelUp");
        }
    }

    private int GetReputationNeededForNextLevel(FriendsBalancingData currentFriendsBalancingData)
    {
        int currentFriendLevel = 0;
        int.TryParse(currentFriendsBalancingData.NameId, out currentFriendLevel);

        currentFriendLevel++;

        var nextFriendsBalancingData = DIContainer.BalancingProvider.GetBalancingData<FriendsBalancingData>(currentFriendLevel.ToString());
        // With no next level this returns the current requirement, which drops the progress
        // divisor in UpdateReputationDisplay to 1.
        return (nextFriendsBalancingData != null)
            ? nextFriendsBalancingData.RequiredReputation
            : currentFriendsBalancingData.RequiredReputation;
    }

    public void ToggleReputationDisplay(bool setActive)
    {
        // The null checks let a prefab omit any of these elements.
        if (m_reputationBackgroundLevelText != null) m_reputationBackgroundLevelText.gameObject.SetActive(setActive);
        if (m_reputationForegroundLevelText != null) m_reputationForegroundLevelText.gameObject.SetActive(setActive);
        if (m_reputationStateNameText != null) m_reputationStateNameText.gameObject.SetActive(setActive);
        if (m_reputationXpImage != null) m_reputationXpImage.gameObject.SetActive(setActive);
        if (m_reputationXpImageBackground != null) m_reputationXpImageBackground.gameObject.SetActive(setActive);
    }
}
