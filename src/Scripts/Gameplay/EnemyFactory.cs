/*
 * Builds a queue of enemy spawns for a stage or a PvP battle, then feeds it onto the battlefield
 * one unit at a time. GetEnemySetup reads the stage and wave balancing and picks each wave's
 * enemies from a strength budget with weighted random picks. After each wave it adds a "Wait"
 * marker, and it records per-wave dialog ids and attribute modifier sets. PrepareFactory turns
 * that setup into EnemyModel entries. GenerateNextEnemy must then be polled repeatedly: it
 * dequeues entries when timer, lane and game state allow, and it handles wave ends, story dialogs
 * and music. m_currentWave starts at -1 in PrepareFactory, is raised by SendWaveChange, and
 * indexes the dialog dictionaries and modifier lists used by SpawnUnit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Chimera.Library.Components.Interfaces;
using SAC.Shared;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using SAC.Shared.Services.UnitAttributeSystem;
using UnityEngine;
using Random = UnityEngine.Random;

public class EnemyFactory : MonoBehaviour
{
    /// <summary>
    /// Pending spawn entries in order: enemies, then a "Wait" marker closing each wave.
    /// PrepareFactory replaces it; GenerateNextEnemy drains it.
    /// </summary>
    private Queue<EnemyModel> m_enemies = new Queue<EnemyModel>();

    [SerializeField]
    private GameObject m_EnemyPrefab;

    [SerializeField]
    private GameObject m_PvPenemyPrefab;

    [SerializeField]
    private Transform m_enemyParent;

    /// <summary>
    /// Holds the number of wave names listed by the stage, including waves whose balancing data
    /// could not be found.
    /// </summary>
    private int m_maxWaves = 3;
    public Action OnSpawningFinished;
    /// <summary>
    /// Time.time value after which the next queued unit may spawn; SpawnUnit pushes it forward.
    /// </summary>
    private float m_nextSpawnTime = 0;
    /// <summary>
    /// Set by PrepareFactory; GenerateNextEnemy does nothing until it is true and clears it once
    /// the queue is empty.
    /// </summary>
    private bool m_isPrepared = false;

    /// <summary>
    /// True when the next GenerateNextEnemy call should announce a wave and start its pre-wave
    /// dialog.
    /// </summary>
    private bool m_newWave = true;
    public bool NewWave { get { return m_newWave; } }
    /// <summary>
    /// Set when a "Wait" marker is dequeued; spawning pauses until the battlefield has no enemies
    /// left.
    /// </summary>
    private bool m_waitForNextWave = false;

    public Action OnThemeSwitch;
    /// <summary>
    /// Zero-based wave index, matching the waveCount keys written in GetEnemySetup.
    /// </summary>
    private int m_currentWave = 0;
    /// <summary>
    /// Receives (current wave, max waves) from SetWaveChangeEvent, SendWaveChange and OnDestroy.
    /// </summary>
    private Action<int, int> OnWaveChange;

    /// <summary>
    /// One "Additional"-suffixed modifier set per loaded wave, indexed by wave. The stage set is
    /// identical for every wave, so this list is either full or empty.
    /// </summary>
    private List<Dictionary<string, float>> m_stageAttributeModifier = new List<Dictionary<string, float>>();
    /// <summary>
    /// One set per loaded wave, always added even when empty, so index i belongs to wave i.
    /// </summary>
    private List<Dictionary<string, float>> m_waveAttributeModifier = new List<Dictionary<string, float>>();
    /// <summary>
    /// Dialog ids keyed by wave index. They are only added to here and never cleared, so Add throws
    /// if an earlier setup left the same key.
    /// </summary>
    private Dictionary<int, string> m_preStoryDialog = new Dictionary<int, string>();
    private Dictionary<int, string> m_postStoryDialog = new Dictionary<int, string>();

    /// <summary>
    /// Character data used to build the "PvPGeneric" opponent in SpawnUnit.
    /// </summary>
    private CharacterData m_pvpCharacterData;
    /// <summary>
    /// Last unit spawned from the PvP prefab.
    /// </summary>
    private GEUnit m_pvpUnit;
    public GEUnit PvpUnit { get { return m_pvpUnit; } }

    private Root m_root { get { return Root.Instance; } }
    private SimpleBalancing m_balancing { get { return m_root.Balancing; } }
    /// <summary>
    /// These registry lookups run on every access; nothing is cached.
    /// </summary>
    private WaitForUserInput m_waitForUserInput { get { return m_root.Registry.GetMonoBehaviour<WaitForUserInput>(); } }
    private BattleUIScene m_battleUiScene { get { return m_root.Registry.GetMonoBehaviour<BattleUIScene>(); } }
    private Battlefield m_battlefield { get { return m_root.Registry.GetMonoBehaviour<Battlefield>(); } }
    private CoreGameplay m_coreGameplay { get { return m_root.Registry.GetMonoBehaviour<CoreGameplay>(); } }
    private GlobalAmbient m_globalAmbient { get { return m_root.Registry.GetMonoBehaviour<GlobalAmbient>(); } }
    private StoryDialogPopupUIScene m_storyPopupUiScene { get { return m_root.Registry.GetMonoBehaviour<StoryDialogPopupUIScene>(); } }
    private SACAssetProvider m_assetProvider { get { return m_root.Registry.GetMonoBehaviour<SACAssetProvider>();} }

    private void Awake()
    {
        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour(this);
        }

        // The number of level-scaling entries becomes the upper cap on the level difference used
        // in SetAdditionalAttributeModifier.
        IBalancingDataProvider<MonsterLevelScalingBalancingData> monsterLevelBalancingDataProvider = DIContainer.BalancingProvider.GetBalancingDataProvider<MonsterLevelScalingBalancingData>();
        m_maxLevelScalingDifference = monsterLevelBalancingDataProvider.GetBalancingDataList().Count;
    }

    private void OnDestroy()
    {
        if (OnWaveChange != null)
        {
            // Reports wave 1 of m_maxWaves to listeners as the factory goes away.
            OnWaveChange.Invoke(1, m_maxWaves);
        }
        m_root.Registry.RemoveMonoBehaviour<EnemyFactory>();
    }

    public void SetWaveChangeEvent(Action<int, int> onWaveChange)
    {
        // Removing before adding keeps the same delegate from being subscribed twice when this is
        // called repeatedly.
        OnWaveChange -= onWaveChange;
        OnWaveChange += onWaveChange;
        if (OnWaveChange != null)
        {
            // Pushes the current state at once, so a new listener does not wait for the next wave
            // change.
            OnWaveChange.Invoke(m_currentWave, m_maxWaves);
        }
    }

    public bool IsLastWave()
    {
        // Each wave ends with a "Wait" marker, so the queue is empty only after the final wave's
        // marker has been dequeued.
        return m_enemies.Count == 0;
    }

    public void GenerateEnemySetup(string stageId)
    {
        Queue<EnemySetupElement> enemySetup = GetEnemySetup(stageId);
        PrepareFactory(enemySetup);
    }

    public void GeneratePvPSetup(CharacterData pvpCharacterData)
    {
        m_pvpCharacterData = pvpCharacterData;
        // Goes through the same stage path as normal play, using the "Stage_PvP" stage data.
        Queue<EnemySetupElement> enemySetup = GetEnemySetup("Stage_PvP");
        PrepareFactory(enemySetup);
    }

    /// <summary>
    /// 1. Callculate stage attribut modifier 
    /// 2. Iterate over all waves 
    ///		2.1 Calculate random numbers of enemies depending on the strength of the wave 
    ///			2.1.1 ignore to strong enemies
    ///			2.1.2 ignore static enemy wenn collected to keep track on static enemies not over all waves spawn
    ///		2.2 Get static enemy (always the first enemy in the queue)
    ///		2.3 Get random enemies
    /// </summary>
    private Queue<EnemySetupElement> GetEnemySetup(string stageId)
    {
        // Every error path returns this empty queue, so PrepareFactory still runs and spawning
        // finishes at once.
        Queue<EnemySetupElement> enemyQueue = new Queue<EnemySetupElement>();

        StageBalancingData stageData;
        if (!DIContainer.BalancingProvider.TryGetBalancingData(stageId, out stageData))
        {
            DebugLog.Error(GetType(), "Couldn't find StageBalancingData for stage id: " + stageId);
            return enemyQueue;
        }

        m_stageAttributeModifier.Clear();
        m_waveAttributeModifier.Clear();

        List<string> waveNames = stageData.Waves;
        if (waveNames == null)
        {
            DebugLog.Error(GetType(), "No wave ids defindes in stage: " + stageId);
            return enemyQueue;
        }

        m_maxWaves = waveNames.Count;
        int waveCount = 0;

        foreach (string waveName in waveNames)
        {
            WaveBalancingData waveData;

            if (!DIContainer.BalancingProvider.TryGetBalancingData(waveName, out waveData))
            {
                DebugLog.Error(GetType(), "Couldn't find WaveBalancingData for wave id: " + waveName);
                continue;
            }

            // waveCount only advances for waves that loaded, so dialog keys and modifier indices
            // stay contiguous even when a wave id is missing.
            m_preStoryDialog.Add(waveCount, waveData.PreStoryDialog);
            m_postStoryDialog.Add(waveCount, waveData.PostStoryDialog);

            // With IgnoreWaveLevel set, every wave uses StageLevel. This level feeds both the
            // level-difference modifiers and the spawned units' level.
            int enemyLevel = waveData.WaveLevel;
            if (stageData.IgnoreWaveLevel)
            {
                enemyLevel = stageData.StageLevel;
            }

            // Called once per wave with the same stage data, which keeps the stage modifier list
            // aligned with wave indices.
            SetAdditionalAttributeModifier(stageData.AttributeModifier, true, enemyLevel);
            SetAdditionalAttributeModifier(waveData.AttributeModifier, false, enemyLevel);

            List<EnemySetupElement> enemiesForWave = GetEnemiesForWave(waveData, enemyLevel);
            for (int i = 0; i < enemiesForWave.Count; i++)
            {
                enemyQueue.Enqueue(enemiesForWave[i]);
            }

            // Marker entry, not a unit: GenerateNextEnemy stops spawning when it dequeues "Wait"
            // and holds until the field is cleared.
            enemyQueue.Enqueue(new EnemySetupElement("Wait",0));
            waveCount++;
        }

        return enemyQueue;
    }

    private List<EnemySetupElement> GetEnemiesForWave(WaveBalancingData waveData, int enemyLevel)
    {
        // Strength budget. Each collected enemy subtracts its SpawnStrength until the budget
        // reaches zero or below.
        int waveStrength = waveData.Strength;

        List<MonsterSetupData> waveEnemies = new List<MonsterSetupData>();
        if (waveData.MonsterSetup == null || waveData.MonsterSetup.Count == 0)
        {
            DebugLog.Error(GetType(), "No monster setup defined for wave id: " + waveData.NameId);
            return new List<EnemySetupElement>();
        }

        //copy monster setup because of seletion and removing
        foreach (MonsterSetupData monsterData in waveData.MonsterSetup)
        {
            MonsterSetupData monsterCopy = new MonsterSetupData();
            monsterCopy.CopyFrom(monsterData);
            waveEnemies.Add(monsterCopy);
        }

        List<EnemySetupElement> enemyPool = new List<EnemySetupElement>();

        // Only the first setup entry's SpawnType decides this mode. Each monster is then added
        // SpawnChance times, e.g. chance 3 gives three copies, with no strength check and no
        // randomness.
        if (waveEnemies[0].SpawnType == SpawnType.All)
        {
            foreach (MonsterSetupData monster in waveEnemies)
            {
                for (int i = 0; i < monster.SpawnChance; i++)
                    enemyPool.Add(new EnemySetupElement(monster.UnitName, enemyLevel));
            }
            return enemyPool;
        }

        List<KeyValuePair<string, bool>> enemyList = new List<KeyValuePair<string, bool>>();

        //pick first static monster 
        MonsterSetupData staticEnemy = GetStaticEnemy(waveEnemies);

        MonsterUnitBalancingData staticBalancingData;
        if (staticEnemy != null && DIContainer.BalancingProvider.TryGetBalancingData(staticEnemy.UnitName, out staticBalancingData))
        {
            enemyList.Add(
                new KeyValuePair<string, bool>(staticEnemy.UnitName, staticBalancingData.PreferRangedCombat)
                );

            // Example: strength 10 with a static enemy of SpawnStrength 4 leaves 6 for the random
            // picks.
            waveStrength -= staticBalancingData.SpawnStrength;
        }

        // Also stops once the number of collected enemies reaches MaxEnemyValueOnBattlefield,
        // whatever strength remains.
        while (waveStrength > 0 && enemyList.Count < m_balancing.MaxEnemyValueOnBattlefield)
        {
            //remove to strong enemies
            RemoveTooStrongEnemies(waveEnemies, waveStrength);

            if (waveEnemies.Count == 0 && enemyList.Count == 0)
                break;//all enemies are to strong and no one collected!

            // Returns null when waveEnemies is empty, which ends collection through the else
            // branch below.
            MonsterSetupData enemyData = GetRandomEnemyFromList(waveEnemies);
            if (enemyData != null)
            {
                MonsterUnitBalancingData unitBalancing;
                if (DIContainer.BalancingProvider.TryGetBalancingData(enemyData.UnitName, out unitBalancing))
                {
                    enemyList.Add(
                        new KeyValuePair<string, bool>(enemyData.UnitName, unitBalancing.PreferRangedCombat)
                        );

                    // If the unit's balancing lookup fails, nothing is added or subtracted, and
                    // the loop rolls again with the same budget.
                    waveStrength -= unitBalancing.SpawnStrength;
                }
            }
            else
            {
                //finish collecting
                waveStrength = 0;
            }

        }

        if (enemyList.Count == 0)
        {
            DebugLog.Error(GetType() + "Balancing fail: Cannot collect enemies for wave '" + waveData.NameId + "' because every enemy is too strong for the wave!");
            return enemyPool;
        }

        // Melee enemies (PreferRangedCombat false) are queued ahead of ranged ones, with
        // collection order kept inside each group.
        foreach (var enemyData in enemyList.FindAll(enemyData => !enemyData.Value))
        {
            enemyPool.Add(new EnemySetupElement(enemyData.Key, enemyLevel));
        }
        foreach (var enemyData in enemyList.FindAll(enemyData => enemyData.Value))
        {
            enemyPool.Add(new EnemySetupElement(enemyData.Key, enemyLevel));
        }

        return enemyPool;
    }

    private MonsterSetupData GetStaticEnemy(List<MonsterSetupData> enemyList)
    {
        // Takes only the first Static or StaticAddChance entry; any later static entries are
        // treated like normal pool members.
        MonsterSetupData staticEnemy = enemyList.Find(enemySetup => enemySetup.SpawnType == SpawnType.Static || enemySetup.SpawnType == SpawnType.StaticAddChance);

        if (staticEnemy != null && staticEnemy.SpawnType == SpawnType.StaticAddChance)
            enemyList.Remove(staticEnemy);

        return staticEnemy;
    }

    private void RemoveTooStrongEnemies(List<MonsterSetupData> enemyList, int waveStrength)
    {
        // Iterates backwards so RemoveAt does not shift entries that are still to be checked.
        // Entries whose balancing lookup fails are kept.
        for (int i = enemyList.Count - 1; i >= 0; i--)
        {
            MonsterSetupData enemySetup = enemyList[i];
            MonsterUnitBalancingData monsterUnitBalancingData;
            if (DIContainer.BalancingProvider.TryGetBalancingData(enemySetup.UnitName, out monsterUnitBalancingData) &&
                monsterUnitBalancingData.SpawnStrength > waveStrength)
            {
                enemyList.RemoveAt(i);
            }
        }
    }

    private MonsterSetupData GetRandomEnemyFromList(List<MonsterSetupData> enemyList)
    {
        // try to get an random enemy using the spawn chance property.
        int sumSpawnChance = 0;
        // Weighted pick. With chances A=2 and B=1, the expanded list is [A,A,B]. Random.Range(0,3)
        // gives 0 to 2 with the upper bound excluded, so A wins two times in three.
        foreach (MonsterSetupData data in enemyList)
        {
            sumSpawnChance += data.SpawnChance;
        }
        // On an empty list the sum is 0, and the empty expanded list makes the method return null.
        int randomValue = Random.Range(0, sumSpawnChance);

        List<MonsterSetupData> tempEnemyList = new List<MonsterSetupData>();
        foreach (MonsterSetupData data in enemyList)
        {
            for (int i = 0; i < data.SpawnChance; i++)
            {
                tempEnemyList.Add(data);
            }
        }
        if (randomValue >= 0 && randomValue < tempEnemyList.Count)
        {
            MonsterSetupData selectedEnemy = tempEnemyList[randomValue];
            // Unique and StaticAddChance entries are taken out after one pick, so they can appear
            // at most once per call to GetEnemiesForWave.
            if (selectedEnemy != null && (selectedEnemy.SpawnType == SpawnType.Unique || selectedEnemy.SpawnType == SpawnType.StaticAddChance))
            {
                enemyList.Remove(selectedEnemy);
            }

            return selectedEnemy;
        }

        return null;
    }

    private void SetAdditionalAttributeModifier(Dictionary<string, float> attributeModifier, bool isStageModifier, int stageLevel)
    {
        Dictionary<string, float> additionalAttributeModifier = new Dictionary<string, float>();

        if (attributeModifier != null)
        {
            foreach (var additionalModifier in attributeModifier)
            {
                // Keys get the "Additional" suffix before they are added as a modifier set on the
                // unit's stats.
                additionalAttributeModifier.Add(additionalModifier.Key + "Additional", additionalModifier.Value);
            }
        }

        if (!isStageModifier)
        {
            //calculate additional modifier based on level difference between player and monster
            int scalingLevelDiff = stageLevel - m_root.Character.GetCurrentLevel();
            scalingLevelDiff = scalingLevelDiff > m_maxLevelScalingDifference ? m_maxLevelScalingDifference : scalingLevelDiff;

            MonsterLevelScalingBalancingData levelScalingBalancingData;
            if (DIContainer.BalancingProvider.TryGetBalancingData(scalingLevelDiff.ToString(), out levelScalingBalancingData) && levelScalingBalancingData.Modifier != null)
            {
                foreach (var levelModifier in levelScalingBalancingData.Modifier)
                {
                    string key = levelModifier.Key + "Additional";
                    if (!additionalAttributeModifier.ContainsKey(key))
                    {
                        additionalAttributeModifier.Add(key, levelModifier.Value);
                    }
                    else
                    {
                        // Merges two multipliers around 1. Example: a wave value of 1.2 and a
                        // scaling value of 1.1 give 1.2 + 0.1 = 1.3.
                        additionalAttributeModifier[key] += levelModifier.Value - 1;
                    }
                }
            }
        }

        // Empty stage sets are dropped. Wave sets are always stored, so m_waveAttributeModifier
        // stays indexable by wave.
        if (additionalAttributeModifier.Count > 0 || !isStageModifier)
        {
            if (isStageModifier)
            {
                m_stageAttributeModifier.Add(additionalAttributeModifier);
            }

            else
            {
                m_waveAttributeModifier.Add(additionalAttributeModifier);
            }
        }
    }

    public void PrepareFactory(Queue<EnemySetupElement> enemySetup)
    {
        // Replaces any queue left from an earlier battle instead of appending to it.
        m_enemies = new Queue<EnemyModel>();
        foreach (EnemySetupElement enemy in enemySetup)
        {
            m_enemies.Enqueue(new EnemyModel { m_UnitType = enemy.m_UnitName, m_Level = enemy.m_UnitLevel });
        }

        // The first SendWaveChange raises this to 0, which matches the first wave's dialog and
        // modifier index.
        m_currentWave = -1;
        m_isPrepared = true;
    }

    private void EnemyIsKilled()
    {
        if (ControllerContainer.EventRegistry.OnEnemyKilled != null)
        {
            ControllerContainer.EventRegistry.OnEnemyKilled();
        }
    }

    private void BossIsKilled()
    {

        if (ControllerContainer.EventRegistry.OnBossKilled != null)
        {
            ControllerContainer.EventRegistry.OnBossKilled();
        }
    }

    private void ContinuePreDialog()
    {
        // Called when the last wave's post-dialog or any pre-wave dialog ends.
        m_waitForUserInput.Continue();
    }

    private void ContinuePostDialog()
    {
        m_waitForUserInput.Continue();
        // Used after a mid-battle post-wave dialog, so the game waits again once the dialog
        // closes.
        m_waitForUserInput.Wait(true);
    }

    public void GenerateNextEnemy()
    {
        if (!m_isPrepared)
            return;

        // Entered on every call after a "Wait" marker, until the battlefield has been cleared.
        if (m_waitForNextWave)
        {
            if (m_battlefield.EnemyCount > 0) // wait to kill all enemies
            {
                return;
            }

            if (m_enemies.Count == 0) //last wave kill -> show popup and stop music
            {

                // The last wave's post-dialog switches to menu music. Without a dialog, the music
                // fades out, at most once per battle through the Gamestate flag.
                bool isPostDialogPlayed = false;

                //show post story dialog
                string postDialogId;
                if (m_postStoryDialog.TryGetValue(m_currentWave, out postDialogId) && !string.IsNullOrEmpty(postDialogId))
                {
                    // m_currentWave still holds the index of the finished wave here, because
                    // SendWaveChange runs only when the next wave starts.
                    if (m_storyPopupUiScene.StartDialog(postDialogId, ContinuePreDialog, true))
                    {
                        m_root.AudioManager.PlayFromAsset("Mus_Menu");
                        m_waitForUserInput.Wait(false);
                        isPostDialogPlayed = true;
                    }
                }
                
                if (!isPostDialogPlayed && !m_root.Gamestate.StoppedMusicThisBattle)
                {
                    m_root.Gamestate.StoppedMusicThisBattle = true;
                    m_root.AudioManager.FadeOutAndStopMusic(2f);
                }
            }
            else
            {
                //give some HP for killing the wave!
                m_coreGameplay.Hero.ApplyHealthRegenerationOnWaveEnd();
                
                //show post story dialog
                string postDialogId;
                if (m_postStoryDialog.TryGetValue(m_currentWave, out postDialogId) && !string.IsNullOrEmpty(postDialogId))
                {
                    if (m_storyPopupUiScene.StartDialog(postDialogId, ContinuePostDialog, true))
                    {
                        m_waitForUserInput.Wait(false);
                    }
                }
                else
                {
                    m_waitForUserInput.Wait(true);    
                }
                
                m_battleUiScene.SetCurrentWaveDone();
                // Makes the next call that gets past the game-state wait below announce the
                // following wave.
                m_newWave = true;
            }
            m_waitForNextWave = false;
        }

        // The wave counter and spawning hold while the game state waits for the next wave or
        // sequence step.
        if (m_root.Gamestate.IsWaitingForNextWave || m_root.Gamestate.IsWaitingForNextSequenceStep)
            return;

        // try to start new wave
        if (m_newWave)
        {
            m_newWave = false;
            if (m_coreGameplay.Hero.IsInitialized)
            {
                m_coreGameplay.Hero.RemoveShadowImage();
            }
            // Runs before the coroutine, so StartPreDialog reads the new wave's index.
            SendWaveChange();
            StartCoroutine(StartPreDialog());
        }


        MonsterUnitBalancingData balancingData = null;
        // get balancing data for the unit which is shown next. so the spawn in the lower lanes is forbidden for the current wave
        if (m_enemies.Count > 0)
        {
            // Looks ahead at the next entry so the lane can be chosen before it is dequeued.
            balancingData = DIContainer.BalancingProvider.GetBalancingData<MonsterUnitBalancingData>(m_enemies.Peek().m_UnitType);
        }

        // Random.Range with ints excludes the upper bound, so lanes are 0, 1 or 2.
        int lane = Random.Range(0, 3);
        if (balancingData != null)
        {
            //fix to clean up board if last enemiy will occupy two lanes and would stop the spawner!
            if ((m_enemies.Count > 0 && balancingData.Boss) || (balancingData.LaneWidth == 2 && lane > 1) || balancingData.LaneWidth == 3)
            {
                lane = 1;
            }
        }

        // All three conditions are required; otherwise the entry stays queued and is tried again
        // on a later call.
        if (m_enemies.Count > 0 && m_nextSpawnTime < Time.time && m_battlefield.IsSpaceToSpawn(lane))
        {
            EnemyModel enemy = m_enemies.Dequeue();
            string unitType = enemy.m_UnitType;

            // wait for next wave
            if (unitType == "Wait")
            {
                m_waitForNextWave = true;
                // Returns without spawning; the next calls go through the wait branch above.
                return;
            }

            if (unitType == "SwitchTheme")
            {
                if (OnThemeSwitch != null)
                    OnThemeSwitch.Invoke();
            }

            SpawnUnit(lane, enemy);
        }
        else if (m_enemies.Count == 0)
        {
            // Reached once the queue is empty on a call that got past the waits, so
            // OnSpawningFinished fires once per prepared setup.
            m_isPrepared = false;
            if (OnSpawningFinished != null)
            {
                OnSpawningFinished.Invoke();
            }
        }
    }

    public void SummonEnemy(int level, string waveId, string summonerName = "")
    {
        // Spawning runs beside the main queue and does not change m_enemies or the wave counter.
        StartCoroutine(SummonEnemyCoroutine(level, waveId, summonerName));
    }

    IEnumerator SummonEnemyCoroutine(int level, string waveName, string summonerName)
    {
        WaveBalancingData waveData = DIContainer.BalancingProvider.GetBalancingData<WaveBalancingData>(waveName);
        // The wave's own level only affects level-based selection. The spawned units use the level
        // argument instead.
        List<EnemySetupElement> enemySetup = GetEnemiesForWave(waveData, waveData.WaveLevel);


        // Spawns at most one unit per frame, and only when the rolled lane has space. It stops for
        // good, rather than waiting, once the battlefield holds 9 enemies.
        while (enemySetup.Count > 0 && m_battlefield.EnemyCount < 9)
        {
            int lane = Random.Range(0, 3);

            if (m_battlefield.IsSpaceToSpawn(lane))
            {
                EnemySetupElement enemyToSpawn = enemySetup[0];
                enemySetup.Remove(enemyToSpawn);

                EnemyModel summonedEnemy = new EnemyModel {m_UnitType = enemyToSpawn.m_UnitName, m_Level = level};

                // The summoner's name prefixes each unit's GameObject name.
                SpawnUnit(lane, summonedEnemy, summonerName + "_");
            }
            yield return null;
        }
    }

    public GEUnit SpawnPvPShadowImage(float health, Vector3 position)
    {
        string shadowImagePrefix = "shadowImage_";
        // Always uses lane 1 and m_pvpCharacterData through the "PvPGeneric" path.
        SpawnUnit(1, new EnemyModel { m_UnitType = "PvPGeneric", m_Level = 1 }, shadowImagePrefix);
        // Finds the unit by its name prefix. Find returns the first match, which may be an earlier
        // shadow image still in lane 1.
        GEUnit unit = m_battlefield.GetAllUnitsInLane(1).Find(spawnedUnit => spawnedUnit.name.Contains(shadowImagePrefix));

        if (unit != null)
        {
            // Overrides the lane position that SpawnUnit just set.
            unit.UnitTransform.position = position;
        }

        return unit;
    }

    /// <summary>
    /// Keeps growing so every spawned GameObject gets a distinct name suffix.
    /// </summary>
    private long m_unitCount = 0;
    private int m_maxLevelScalingDifference = 0;
    private void SpawnUnit(int lane, EnemyModel enemyModel, string namePrefix = "")
    {
        // Adds the base delay plus up to a quarter more. Example: TimeToSpawn 4 allows the next
        // spawn 4 to 5 seconds from now.
        m_nextSpawnTime = Time.time + Random.Range(0f, m_balancing.TimeToSpawn / 4f) + m_balancing.TimeToSpawn;
        string enemyType = enemyModel.m_UnitType;

        //load model
        MonsterUnitBalancingData monsterUnitBalancingData = null;
        // Any type id containing "PvP" skips monster balancing and uses the PvP prefab and
        // character setup.
        if (!enemyType.Contains("PvP"))
        {
            monsterUnitBalancingData = DIContainer.BalancingProvider.GetBalancingData<MonsterUnitBalancingData>(enemyType);
        }

        GEUnit currentGEUnit;
        if (!enemyType.Contains("PvP"))
        {
            currentGEUnit = Instantiate(m_EnemyPrefab).GetComponent<GEUnit>();
        }
        else
        {
            currentGEUnit = Instantiate(m_PvPenemyPrefab).GetComponent<GEUnit>();
            m_pvpUnit = currentGEUnit;
        }
        if (currentGEUnit == null)
        {
            Debug.LogError(GetType() + ": No 'GEUnit' found on enemy prefab!");
            return;
        }

        currentGEUnit.transform.SetParent(m_enemyParent);
        // The rotation is computed from the unit's position at instantiation, before it is moved
        // to its lane below.
        currentGEUnit.transform.LookAt(transform.position + new Vector3(0, 0, -1));

        currentGEUnit.name = namePrefix + "Enemy" + enemyType + m_unitCount;
        m_unitCount++;

        GameObject meshPrefab;
        GameObject mesh;
        if (!enemyType.Contains("PvP"))
        {
            m_battlefield.IsPvP = false;

            int currentUnitLevel = enemyModel.m_Level;
            //initialize model and attributes
            currentGEUnit.Stats.Initialize(new CharacterSetupElement(enemyType, currentUnitLevel, null, null, null, null, true));
            //set model
            if (!m_assetProvider.TryCharacterPrefab(currentGEUnit.Stats.MeshName, out meshPrefab))
            {
                Debug.LogError(GetType() + ": No mesh found for unit: " + currentGEUnit.Stats.MeshName);
                return;
            }
            currentGEUnit.Stats.Party = UnitParty.Monster;
            currentGEUnit.Stats.CurrentLane = lane;
            currentGEUnit.Stats.RemoveDelayAfterDying = 5f;
            mesh = Instantiate(meshPrefab);
        }
        //PvP had its own character setup in SimplePvPController!
        else if (enemyType == "PvPGeneric")
        {
            m_battlefield.IsPvP = true;
            // Builds the opponent from m_pvpCharacterData. A null result means no character data
            // was set, and the spawn is abandoned after logging.
            CharacterSetupElement characterSetupElement = CreatePvPCharacter(out mesh, m_pvpCharacterData);

            if (characterSetupElement == null)
            {
                Debug.LogError(enemyType + ": No mesh found for unit");
                return;
            }
            currentGEUnit.Stats.Initialize(characterSetupElement);
            currentGEUnit.Stats.Party = UnitParty.PvPEnemy;
            currentGEUnit.Stats.CurrentLane = 1;
            currentGEUnit.Stats.RemoveDelayAfterDying = 5f;
        }
        else
        {
            m_battlefield.IsPvP = true;
            CharacterSetupElement characterSetupElement = CreatePvPCharacter(out mesh);
            if (characterSetupElement == null)
            {
                Debug.LogError(enemyType + ": No mesh found for unit");
                return;
            }
            currentGEUnit.Stats.Initialize(characterSetupElement);
            currentGEUnit.Stats.Party = UnitParty.PvPEnemy;
            currentGEUnit.Stats.CurrentLane = 1;
            currentGEUnit.Stats.RemoveDelayAfterDying = 5f;
        }

        // Every spawned unit reports kills to the event registry; only monsters flagged Boss also
        // report boss kills.
        currentGEUnit.Stats.OnUnitKilled += EnemyIsKilled;

        if (monsterUnitBalancingData != null && monsterUnitBalancingData.Boss)
            currentGEUnit.Stats.OnUnitKilled += BossIsKilled;



        mesh.transform.SetParent(currentGEUnit.transform);
        mesh.transform.localPosition = Vector3.zero;
        mesh.transform.localRotation = Quaternion.identity;
        if (monsterUnitBalancingData != null)
        {
            // SizeScale applies only to monster meshes; PvP meshes keep their own scale.
            mesh.transform.localScale = new Vector3(monsterUnitBalancingData.SizeScale, monsterUnitBalancingData.SizeScale, monsterUnitBalancingData.SizeScale);
        }
        currentGEUnit.m_MeshTransform = mesh.transform;
        currentGEUnit.SetAnimator(mesh.GetComponent<Animator>());

        // Lane 0, 1 and 2 map to x = -L, 0 and +L for lane size L. z sits SpawnLine ahead of the
        // hero.
        currentGEUnit.transform.position = new Vector3(-m_balancing.m_LaneSize + currentGEUnit.Stats.CurrentLane * m_balancing.m_LaneSize, 0, m_coreGameplay.Hero.GetZPosition() + m_balancing.SpawnLine);

        m_battlefield.AddUnitToLane(currentGEUnit.Stats.CurrentLane, currentGEUnit);
        
        // The Count checks skip the modifiers when no set exists for the current wave, e.g. when
        // the stage list is empty.
        if (m_stageAttributeModifier.Count > m_currentWave)
        {
            currentGEUnit.Stats.AddAttributeModifierSet(m_stageAttributeModifier[m_currentWave], "Stage");
        }

        if (m_waveAttributeModifier.Count > m_currentWave)
        {
            currentGEUnit.Stats.AddAttributeModifierSet(m_waveAttributeModifier[m_currentWave], "Wave");
        }

        GEUnitModelLinker modelLinker = mesh.GetComponent<GEUnitModelLinker>();
        if (modelLinker != null)
        {
            // Scales the health bar offset with the mesh so that enlarged monsters keep their bar
            // above the model.
            modelLinker.HealthbarOffset = Vector3.Scale(modelLinker.HealthbarOffset, mesh.transform.localScale);;
        }

        // Runs after stats, mesh, animator, lane and modifiers are in place.
        currentGEUnit.InitializeUnit(false);

        ShadowMapCollector shadowMapCollector = currentGEUnit.GetComponentInChildren<ShadowMapCollector>();
        if (shadowMapCollector != null)
        {
            shadowMapCollector.SetIndoor(m_globalAmbient.Indoor);
        }
    }

    private IEnumerator<WaitForSeconds> StartPreDialog()
    {
        // The pre-wave dialog appears 1.75 seconds after the wave is announced.
        yield return new WaitForSeconds(1.75f);
        string preDialogId;
        if (m_preStoryDialog.TryGetValue(m_currentWave, out preDialogId) && !string.IsNullOrEmpty(preDialogId))
        {
            if (m_storyPopupUiScene.StartDialog(preDialogId, ContinuePreDialog, true))
            {
                m_waitForUserInput.Wait(false);
            }
        }
    }

    private void SendWaveChange()
    {
        // Raised before listeners are called, so they receive the new zero-based index.
        m_currentWave++;
        if (OnWaveChange != null)
        {
            OnWaveChange.Invoke(m_currentWave, m_maxWaves);
        }
    }

    private CharacterSetupElement CreatePvPCharacter(out GameObject mesh, CharacterData enemySetup = null)
    {
        //the pvp enemy will go inside the normal enemy list then we actualy get multible wave in pvp
        if (enemySetup == null)
        {
            // Without character data no mesh is created, and callers treat the null return as a
            // failed spawn.
            mesh = null;
            return null;
        }

        // The final argument differs from monster setup (true there, false here).
        CharacterSetupElement characterSetupElement = new CharacterSetupElement(enemySetup.CharacterId, enemySetup.Level, enemySetup.EquippedItems, enemySetup.EquippedSkills, enemySetup.EquippedSpirits, enemySetup.Inventory, false);

        mesh = DIContainer.Character.CreateCharacter(enemySetup, null);
        return characterSetupElement;
    }
}

/// <summary>
/// Queue entry naming a unit type and level. The type can also be the "Wait" or "SwitchTheme"
/// marker that GenerateNextEnemy checks.
/// </summary>
public class EnemyModel
{
    public string m_UnitType;
    public int m_Level;
}
