/*
 * Shows the PvP arena's daily rank rewards and how many battles are left today. Initialize caches
 * the Root instance, fills each configured reward slot from the rewards for the given rank, then
 * refreshes the chances text. UpdateBattleStartChances can be called again later to refresh only
 * the counter, but it reads the cached Root, so Initialize must run first.
 */
using System.Collections.Generic;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;

public class PvPArenaBottomBar : MonoBehaviour
{
    [SerializeField]
    private List<DailyRankReward> m_dailyRankRewards;

    [SerializeField]
    private TextMeshProUGUI m_chancesText;

    private Root m_root;

    public void Initialize(long playerRank)
    {
        if (m_root == null)
        {
            m_root = Root.Instance;
        }

        InitializeDailyRankRewardDisplay(playerRank);
        UpdateBattleStartChances();
    }

    private void InitializeDailyRankRewardDisplay(long playerRank)
    {
        Dictionary<InventorySubType, float> dailyRankReward = DIContainer.PvpHelper.GetDailyRankReward(playerRank);

        // With no rewards the slots keep whatever state they had before; they are not hidden.
        if (dailyRankReward == null || dailyRankReward.Count < 1)
        {
            return;
        }

        for (int i = 0; i < m_dailyRankRewards.Count; i++)
        {
            DailyRankReward currentRankReward = m_dailyRankRewards[i];
            float rewardAmount = 0;
            // A slot is shown only when its subtype appears in the rewards, and the float amount
            // is truncated, so 12.7 displays as 12.
            if (dailyRankReward.TryGetValue(currentRankReward.InventorySubType, out rewardAmount))
            {
                currentRankReward.DisplayRoot.SetActive(true);
                currentRankReward.RewardAmountText.text = DIContainer.FormattingHelper.FormatNumberToDK((int)rewardAmount);
            }
            else
            {
                currentRankReward.DisplayRoot.SetActive(false);
            }
        }
    }

    public void UpdateBattleStartChances()
    {
        int maxChancesPerDay = DIContainer.PvpHelper.GetMaxChancesPerDay();
        // Remaining is the daily maximum minus today's tries, e.g. 5 - 2 = 3; it goes in as the
        // first format argument and the maximum as the second.
        int remainingChances = maxChancesPerDay - m_root.Character.GetFullCharacterData().CharacterStatsData.NumberOfPvpTriesToday;

        m_chancesText.text = string.Format(DIContainer.LocaService.Tr("txt_pvp_chances"), remainingChances, maxChancesPerDay);
    }

    [System.Serializable]
    private class DailyRankReward
    {
        public InventorySubType InventorySubType;
        public TextMeshProUGUI RewardAmountText;
        public GameObject DisplayRoot;
    }
}
