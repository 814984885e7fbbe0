/*
 * Fills one row of the daily rank reward table from a DailyRankRewardBalancingData entry: the rank
 * range, plus the gold, diamond and honor token rewards, each formatted by FormattingHelper.
 */
using UnityEngine;
using TMPro;
using SAC.Shared.BalancingData;

public class PvPRankRewardListElement : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_rankRangeText = null;
    [SerializeField] private TextMeshProUGUI m_goldRewardText = null;
    [SerializeField] private TextMeshProUGUI m_diamondRewardText = null;
    [SerializeField] private TextMeshProUGUI m_honorTokenRewardText = null;

    public void Intialize(DailyRankRewardBalancingData dailyRankRewardBalancingData)
    {
        m_rankRangeText.text = DIContainer.FormattingHelper.FormatNumberToDK((int)dailyRankRewardBalancingData.HighestRank);
        // A single rank shows one number. Otherwise the text shows a range from highest to lowest,
        // so HighestRank 4 and LowestRank 10 give "4 - 10", with each number formatted.
        m_rankRangeText.text += dailyRankRewardBalancingData.HighestRank == dailyRankRewardBalancingData.LowestRank ? string.Empty : " - " + DIContainer.FormattingHelper.FormatNumberToDK((int)dailyRankRewardBalancingData.LowestRank);
        
        m_goldRewardText.text = DIContainer.FormattingHelper.FormatNumberToDK(dailyRankRewardBalancingData.GoldReward);
        m_diamondRewardText.text = DIContainer.FormattingHelper.FormatNumberToDK(dailyRankRewardBalancingData.DiamondReward);
        m_honorTokenRewardText.text = DIContainer.FormattingHelper.FormatNumberToDK(dailyRankRewardBalancingData.HonorTokenReward);
    }
}
