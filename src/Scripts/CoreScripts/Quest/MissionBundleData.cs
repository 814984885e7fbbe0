/*
 * Combines a mission's balancing record with either daily or quest progress, chosen by
 * m_MissionUiType, so callers read and change completion and claim state without knowing which
 * progress object applies. Daily uses m_DailyData's FinishAmount and IsClaimed; Quest uses
 * m_QuestData's Amount and IsClaimed. Any other UI type counts as progress 0 and not claimed, and
 * its setters change nothing.
 */
using SAC.Shared.BalancingData;
using SAC.Shared.Models;

public class MissionBundleData
{
    public MissionBalancingData m_MissionBalancingData;
    public DailyMissionData m_DailyData;
    public MissionData m_QuestData;
    public MissionUiType m_MissionUiType;

    /// <summary>
    /// Missing progress counts as 0: with ObjectiveAmount 5, an amount of 3 gives false and 5 or
    /// more gives true.
    /// </summary>
    public bool IsFulfilled
    {
        get
        {
            var finishAmount = 0;
            switch (m_MissionUiType)
            {
                case MissionUiType.Daily:
                    finishAmount = m_DailyData != null ? m_DailyData.FinishAmount : 0;
                    break;
                case MissionUiType.Quest:
                    finishAmount = m_QuestData != null ? m_QuestData.Amount : 0;
                    break;
            }
            return finishAmount >= m_MissionBalancingData.ObjectiveAmount;
        }

        // Setting false does nothing; setting true writes exactly the objective, so an amount of 7
        // against objective 5 becomes 5.
        set
        {
            if (!value) { return; }
            switch (m_MissionUiType)
            {
                case MissionUiType.Daily:
                    if (m_DailyData != null)
                    {
                        m_DailyData.FinishAmount = m_MissionBalancingData.ObjectiveAmount;
                    }
                    break;
                case MissionUiType.Quest:
                    if (m_QuestData != null)
                    {
                        m_QuestData.Amount = m_MissionBalancingData.ObjectiveAmount;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// False when the matching progress object is missing or the UI type is neither Daily nor
    /// Quest.
    /// </summary>
    public bool IsClaimed
    {
        get
        {
            var isClaimed = false;
            switch (m_MissionUiType)
            {
                case MissionUiType.Daily:
                    isClaimed = m_DailyData != null && m_DailyData.IsClaimed;
                    break;
                case MissionUiType.Quest:
                    isClaimed = m_QuestData != null && m_QuestData.IsClaimed;
                    break;
            }
            return isClaimed;
        }
        set
        {
            switch (m_MissionUiType)
            {
                case MissionUiType.Daily:
                    if (m_DailyData != null)
                    {
                        m_DailyData.IsClaimed = value;
                    }
                    break;
                case MissionUiType.Quest:
                    if (m_QuestData != null)
                    {
                        m_QuestData.IsClaimed = value;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Requires the matching progress object to be set; other UI types leave everything unchanged.
    /// </summary>
    public void IncreaseObjectiveAmount(int increaseAmount)
    {
        switch (m_MissionUiType)
        {
            case MissionUiType.Daily:
                m_DailyData.FinishAmount += increaseAmount;
                break;
            case MissionUiType.Quest:
                m_QuestData.Amount += increaseAmount;
                break;
        }
    }
}
