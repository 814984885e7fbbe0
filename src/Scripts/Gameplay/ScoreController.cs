using System.Collections.Generic;
using SAC.Shared.BalancingData;

/// <summary>
/// @class ScoreController
/// This class is used to give a specific amount of points depending on how long did the Player need to finish the stage.
/// </summary>
public class ScoreController
{
    private bool m_isInitialized = false;
    /// <summary>
    /// Keyed by star count from 1 to 3; each value is the time that must be beaten to earn that
    /// many stars.
    /// </summary>
    private Dictionary<int, float> m_scoringTable = new Dictionary<int, float>();

    /// <summary>
    /// This function initializes the ScoreController by a specific stage and saves the score per needed time.
    /// Everytime this function is called all scoring that is calculated previously will be dismissed.
    /// </summary>
    public void StartScoring(string stageId)
    {
        StageBalancingData stage = null;
        if (!DIContainer.BalancingProvider.TryGetBalancingData(stageId, out stage))
        {
            DebugLog.Error("Stage: " + stageId + " not found.");
            return;
        }

        // Exactly three entries are required; on any failure the previous table and initialized
        // state are left unchanged.
        if (stage.ScoreForTime == null || stage.ScoreForTime.Count != 3)
        {
            DebugLog.Error("Stage: " + stageId + " has not three stars.");
            return;
        }

        m_scoringTable = stage.ScoreForTime;
        m_isInitialized = true;
    }

    /// <summary>
    /// Gets the score for time.
    /// </summary>
    /// <returns>The score for time.</returns>
    /// <param name="timeNeeded">Time needed.</param>
    public int GetScoring(float timeNeeded)
    {
        // -1 means StartScoring has never succeeded; 0 means no limit was beaten.
        if (!m_isInitialized)
        {
            return -1;
        }

        int score = 0;
        float value = 0;
        // Tries 3 stars first, so the best tier whose limit exceeds the time wins and missing keys
        // are skipped, e.g. limits {3:60, 2:90, 1:120} and 75 gives 2.
        for (int i = 3; (i > 0) && (score < 1); i--)
        {
            if (m_scoringTable.TryGetValue(i, out value))
            {
                // Strictly greater: finishing exactly at a limit does not earn that tier.
                if (value > timeNeeded)
                {
                    score = i;
                    break;
                }
            }
        }
        return score;
    }
}
