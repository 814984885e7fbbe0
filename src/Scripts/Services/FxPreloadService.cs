/*
 * Warms up battle effect prefabs for a stage by instantiating and then destroying them inside a
 * coroutine. Unit names are gathered from the given characters and from every wave's monster
 * setup, and the asset service returns the matching battle fx prefabs. Instances are made in
 * batches of ten; each batch lives through one yielded frame, is destroyed, and another frame
 * passes before the next batch. A missing stage or an empty wave list logs an error and ends the
 * coroutine without preloading anything.
 */
using System.Collections;
using System.Collections.Generic;
using Chimera.Library.Components.Interfaces;
using SAC.Shared.BalancingData;
using SAC.Shared.Services;
using UnityEngine;
using ILogger = Chimera.Library.Components.Interfaces.ILogger;

public class FxPreloadService
{
    private ILogger m_logger;
    private SacBalancingDataService m_balancingDataService;

    public FxPreloadService(ILogger logger, SacBalancingDataService sacBalancingDataService)
    {
        m_logger = logger;
        m_balancingDataService = sacBalancingDataService;
    }

    public IEnumerator PreloadEffects(List<string> characters, string stageId)
    {
        StageBalancingData stageBalancing;
        if (!m_balancingDataService.TryGetBalancingData(stageId, out stageBalancing))
        {
            m_logger.Error(GetType(), "Couldn't find stage balancing data for stage: " + stageId);
            yield break;
        }

        var waveList = stageBalancing.Waves;

        if (waveList == null || waveList.Count == 0)
        {
            m_logger.Error(GetType(), "No waves set up for stage: " + stageId);
            yield break;
        }

        // The HashSet keeps each unit name once, so a monster appearing in several waves loads its
        // prefabs a single time.
        var battleUnits = new HashSet<string>();

        foreach (var character in characters)
        {
            battleUnits.Add(character);
        }

        foreach (var waveId in waveList)
        {
            WaveBalancingData waveBalancing;
            // Wave ids with no balancing data are skipped without logging.
            if (!m_balancingDataService.TryGetBalancingData(waveId, out waveBalancing))
            {
                continue;
            }

            foreach (var monsterSetupData in waveBalancing.MonsterSetup)
            {
                if (!battleUnits.Contains(monsterSetupData.UnitName))
                {
                    battleUnits.Add(monsterSetupData.UnitName);
                }
            }
        }

        List<GameObject> battlePrefabs = DIContainer.AssetService.GetAllBattleFxPrefabs(new List<string>(battleUnits));

        var prefabInstanceList = new List<GameObject>();

        foreach (GameObject battlePrefab in battlePrefabs)
        {
            // Null prefab entries are skipped and do not count toward a batch.
            if (battlePrefab == null)
            {
                continue;
            }

            var prefabInstance = Object.Instantiate(battlePrefab);

            prefabInstanceList.Add(prefabInstance);

            // For example, 23 prefabs are handled as batches of 10 and 10 here, and the remaining
            // 3 are handled by the final block below.
            if (prefabInstanceList.Count >= 10)
            {
                // One frame passes with the batch alive before it is destroyed.
                yield return null;

                foreach (var go in prefabInstanceList)
                {
                    Object.Destroy(go);
                }

                yield return null;

                prefabInstanceList.Clear();
            }
        }

        // Handles the remainder smaller than ten; if the count is an exact multiple of ten,
        // nothing is left here.
        if (prefabInstanceList.Count > 0)
        {
            yield return null;

            foreach (var go in prefabInstanceList)
            {
                Object.Destroy(go);
            }

            prefabInstanceList.Clear();
        }
    }
}
