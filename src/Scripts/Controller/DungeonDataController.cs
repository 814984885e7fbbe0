/*
 * Provides dungeon balancing data, a remembered stage for each dungeon and difficulty, and the
 * number of entries a dungeon has left today. GetNextStageId picks a random stage once and stores
 * it, so the same stage comes back on later calls. That stays true until ResetLastStageId deletes
 * the key for LastDungeonDifficultySetting, which must be set before that call.
 */
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using UnityEngine;

public class DungeonDataController
{
    private const string StageStorageNamePrefix = "DungeonStage";

    private List<DungeonBalancingData> m_dungeonBalancings;

    private List<DungeonDifficultySetting> m_dungeonDifficultySettings;

    public DungeonDifficultySetting LastDungeonDifficultySetting
    {
        get; set;
    }

    public DungeonDataController()
    {
        m_dungeonBalancings = DIContainer.BalancingProvider.GetBalancingDataProvider<DungeonBalancingData>().GetBalancingDataList();
    }

    public List<DungeonBalancingData> GetDungeonBalancings()
    {
        return m_dungeonBalancings;
    }

    public string GetNextStageId(DungeonDifficultySetting difficultySetting)
    {
        var storageId = GetStageStorageId(difficultySetting);
        var nextStageId = DIContainer.StorageService.GetString(storageId, string.Empty);

        if (string.IsNullOrEmpty(nextStageId))
        {
            // The stages list must be non-empty; Random.Range's int upper bound is exclusive, so
            // the index runs from 0 to Count - 1.
            nextStageId = GetRandomStage(difficultySetting.Stages);

            if (!string.IsNullOrEmpty(nextStageId))
            {
                // An empty pick is not stored, so the next call draws again.
                DIContainer.StorageService.SetString(storageId, nextStageId);
            }
        }

        return nextStageId;
    }

    public void ResetLastStageId()
    {
        var storageId = GetStageStorageId(LastDungeonDifficultySetting);
        DIContainer.StorageService.DeleteKey(storageId);
    }

    public int GetLeftChancesForDungeon(string dungeonId)
    {
        DungeonBalancingData dungeonBalancing;
        if (!DIContainer.BalancingProvider.TryGetBalancingData<DungeonBalancingData>(dungeonId, out dungeonBalancing))
        {
            DebugLog.Error(GetType(), "Couldn't find DungeonBalancingData for dungeon id: " + dungeonId);
            return 0;
        }

        var characterStatsData = Root.Instance.Character.GetFullCharacterData().CharacterStatsData;
        var todaysUsedChances = characterStatsData.DungeonChancesUsedToday;

        if (todaysUsedChances == null)
        {
            // With no usage map for today, the full balancing amount is left.
            return dungeonBalancing.Chances;
        }

        // Amount of used chances until now
        int usedChances;
        // Usage is looked up by the balancing NameId, not by the dungeonId passed in.
        if (!todaysUsedChances.TryGetValue(dungeonBalancing.NameId, out usedChances))
        {
            return dungeonBalancing.Chances;
        }

        // Calculate chances for player
        var leftChances = dungeonBalancing.Chances - usedChances;
        if (leftChances < 0)
        {
            DebugLog.Error(GetType(), string.Format("Today's left chances for dungeon '{0}': {1} (lower zero must not happen!)", dungeonId, leftChances));
        }

        // For example, 3 chances with 1 used leaves 2; with 5 used, the -2 is logged and 0 is
        // returned.
        return Mathf.Max(leftChances, 0);
    }

    private string GetRandomStage(List<string> stages)
    {
        var randomPosition = Random.Range(0, stages.Count);
        return stages[randomPosition];
    }

    private string GetStageStorageId(DungeonDifficultySetting dungeonDifficultySetting)
    {
        // Key of the form DungeonStage_{DungeonNameId}_{Difficulty}, one per dungeon and
        // difficulty.
        return string.Format("{0}_{1}_{2}", StageStorageNamePrefix, dungeonDifficultySetting.DungeonNameId , dungeonDifficultySetting.Difficulty);
    }
}
