using System.Collections.Generic;
using UnityEngine;
using Chimera.Library.Components.Interfaces;
using SAC.Shared.Services.UnitAttributeSystem;
using SAC.Shared.BalancingData;

public class Battlefield : MonoBehaviour
{
    #region MemberVariables

    private readonly Dictionary<int, BattleLane> m_lanes = new Dictionary<int, BattleLane>();

    [SerializeField]
    private GEUnit[] m_playerUnits = new GEUnit[3];

    private bool m_isInitialized = false;

    //This indicates that the boss introduction would start (only triggered once when a boss spawns).
    private bool m_enemyIntroTriggered = false;

    private GEUnit m_currentIntroductionUnit;

    private string m_currentIntroductionUnitName = null;

    [SerializeField]
    CameraController m_cameraController;

    #endregion MemberVariables

    #region Properties

    public Dictionary<int, BattleLane> Lanes
    {
        get { return m_lanes; }
    }

    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    private MonoBehaviourRegistry m_registry
    {
        get
        {
            return m_root != null ? m_root.Registry : null;
        }
    }

    private Chimera.UI.UIRoot m_uiRoot
    {
        get
        {
            return m_registry.GetMonoBehaviour<Chimera.UI.UIRoot>();
        }
    }

    public GEUnit PlayerGeUnit
    {
        get { return m_playerUnits[1]; }
    }

    /// <summary>
    /// Pvp means the battlefield is split into an enemy field for spawning and a player field.
    /// </summary>
    public bool IsPvP { get; set; }

    public int EnemyCount
    {
        get
        {
            int enemyCount = 0;
            foreach (var lane in m_lanes.Values)
            {
                enemyCount += lane.CalcLaneEnemyCount();
            }

            return enemyCount;
        }
    }

    #endregion Properties

    #region Monobehaviour

    /// <summary>
    /// Register Battlefield to Registry
    /// </summary>
    private void Awake()
    {
        if (m_registry != null)
        {
            m_registry.AddMonoBehaviour<Battlefield>(this);
        }
    }

    /// <summary>
    /// Notify Gamestate that Battlestarted was called.(For Tutorial)
    /// </summary>
    private void Start()
    {
        if (m_root != null)
        {
            m_root.Gamestate.CallBattleStartActions();
        }

        for (int i = 0; i < 3; i++)
        {
            m_lanes.Add(i, new BattleLane());
        }
    }

    /// <summary>
    /// Update
    /// </summary>
    private void Update()
    {
        if (!m_isInitialized)
        {
            return;
        }
        var targetsOnBattlefield = DIContainer.Targeting.GetTargets(SAC.Shared.Enums.SkillTargetType.AllEnemies, m_registry.GetMonoBehaviour<CoreGameplay>().Hero, null, false);
        if (targetsOnBattlefield.Count < m_root.Balancing.MaxEnemyValueOnBattlefield)
        {
            m_registry.GetMonoBehaviour<EnemyFactory>().GenerateNextEnemy();
        }
    }

    /// <summary>
    /// Remove Battlefield from Registry
    /// </summary>
    private void OnDestroy()
    {
        if (m_registry != null)
        {
            m_registry.RemoveMonoBehaviour<Battlefield>();
        }
    }

    #endregion Monobehaviour

    #region Interface

    /// <summary>
    /// Initialize hero and hero friends and put them into commandqueue
    /// </summary>
    public void InitializeCharacters(List<CharacterSetupElement> playerUnitTypes)
    {
        if (playerUnitTypes == null)
        {
            return;
        }

        if (playerUnitTypes.Count != m_playerUnits.Length || m_playerUnits.Length != 3)
        {
            Debug.LogError("Player unit types and player units have to be each 3!");
        }
        else
        {
            for (int i = 0; i < playerUnitTypes.Count; i++)
            {
                InitializeSingleCharacter(playerUnitTypes[i], m_playerUnits[i], i, playerUnitTypes[1].m_UnitName == "Archer");
            }
        }

        m_isInitialized = true;
        m_enemyIntroTriggered = false;
    }

    /// <summary>
    /// Initialize single character
    /// </summary>
    public void InitializeSingleCharacter(CharacterSetupElement playerUnitType, GEUnit playerUnit, int unitIndex, bool isHeroArcher, bool isBattleRunning = false)
    {
        playerUnit.IsInitialized = false;

        if (playerUnitType == null)
        {
            return;
        }

        //Fill stats
        playerUnit.Stats.Initialize(playerUnitType);

        if (!isBattleRunning)
        {
            //Set mesh
            playerUnit.m_MeshTransform = m_root.Registry.GetMonoBehaviour<CharacterSlotHandler>().GetCharacterTransform((CharacterType)(unitIndex)); // 0 = helper_left, 1 = hero, 2 = helper_right

            if (playerUnit.m_MeshTransform == null)
            {
                DebugLog.Error(GetType(), "Unit mesh has not been initialized! Couldn't continue initializing unit for battle!");
                return;
            }
        }

        var mesh = playerUnit.m_MeshTransform.gameObject;
        playerUnit.m_MeshTransform = mesh.transform;

        mesh.transform.SetParent(playerUnit.transform);
        mesh.transform.localPosition = Vector3.zero;
        mesh.transform.rotation = Quaternion.LookRotation(playerUnit.transform.forward);

        playerUnit.SetAnimator(mesh.GetComponent<Animator>());
        playerUnit.Stats.Party = (unitIndex == 1) ? UnitParty.Hero : UnitParty.Friendlies;

        //CharacterSlotHandler contains the index of its children in the order left, center, right
        //But in arena or costumes, the archer unit is on the first place (so center)
        if (unitIndex != 1 && isHeroArcher && playerUnitType.m_UnitName != "Archer")
        {
            playerUnit.transform.localPosition += new Vector3(0f, 0f, 0.0f);
        }

        // units die at the end of stage wait for 5 seconds before they are removed from lane
        playerUnit.Stats.RemoveDelayAfterDying = 5f;
        playerUnit.Stats.CurrentLane = unitIndex;
        playerUnit.InitializeUnit(isBattleRunning);

        var shadowMapCollector = playerUnit.GetComponentInChildren<ShadowMapCollector>();
        if (shadowMapCollector != null)
        {
            // Set shadow state during initialisation
            shadowMapCollector.SetIndoor(m_root.Registry.GetMonoBehaviour<GlobalAmbient>().Indoor);
        }
    }

    /// <summary>
    /// Adds an unit to a lane array and register it as actualUnit
    /// </summary>
    /// <param name="lane">The lane the Unit gets inserted on</param>
    public void AddUnitToLane(int lane, IGridElement unit)
    {
        if (!m_lanes.ContainsKey(lane))
        {
            Debug.LogError("Lane " + lane + " don't exist");
            return;
        }

        if (unit is GEUnit && !(unit as GEUnit).Stats.IsPlayersEnemy)
        {
            m_lanes[lane].m_PlayerSlot = unit as GEUnit;
        }
        else
        {
            if (!(unit is GEUnit) || (unit as GEUnit).Stats.LaneSize == 1)
            {
                m_lanes[lane].AddElementToLane(unit);
            }
            else if ((unit as GEUnit).Stats.LaneSize == 2)
            {
                m_lanes[lane].AddElementToLane(unit);
                if (m_lanes.ContainsKey(lane + 1))
                {
                    m_lanes[lane + 1].AddElementToLane(unit);
                }
                else if (m_lanes.ContainsKey(lane - 1))
                {
                    m_lanes[lane - 1].AddElementToLane(unit);
                }
                else
                {
                    Debug.LogError("Battlefield AddUnitToLane lane not valid. (1)");
                }

            }
            else if ((unit as GEUnit).Stats.LaneSize == 3)
            {
                foreach (KeyValuePair<int, BattleLane> laneContainer in m_lanes)
                {
                    laneContainer.Value.AddElementToLane(unit);
                }
            }
            else
            {
                Debug.LogError("Battlefield AddUnitToLane lane not valid. (2)");
            }
        }

        if (unit is GEUnit && (unit as GEUnit).Stats.IsPlayersEnemy)
        {
            if (string.IsNullOrEmpty((unit as GEUnit).Stats.UnitType))
            {
                return;
            }
            var monsterFactoryDataProvider = DIContainer.BalancingProvider.GetBalancingData<MonsterUnitBalancingData>((unit as GEUnit).Stats.UnitType);
            if (monsterFactoryDataProvider != null && monsterFactoryDataProvider.Boss && !m_enemyIntroTriggered)
            {
                m_enemyIntroTriggered = true;
                m_root.Gamestate.IsWaitingForNextWave = true;
                InitializeBossIntroduction(unit as GEUnit, monsterFactoryDataProvider);

            }
        }
    }

    /// <summary>
    /// Removes an unit from the actual lane array
    /// </summary>
    public void RemoveUnitFromLane(IGridElement unit)
    {
        foreach (KeyValuePair<int, BattleLane> laneContainer in m_lanes)
        {
            laneContainer.Value.RemoveElementFromLane(unit);
        }
    }

    /// <summary>
    /// True if there is space to spawn a character
    /// </summary>
    /// <param name="lane">The Lane which is checked for available space</param>
    /// <returns>true if there is space</returns>
    public bool IsSpaceToSpawn(int lane)
    {
        if (!m_lanes.ContainsKey(lane))
        {
            Debug.LogError("Lane " + lane + " doesn't exist!");
            return false;
        }

        return m_lanes[lane].IsSpaceToSpawn();
    }

    /// <summary>
    /// Scans every lane for the next obstacle of the given unit and its distance.
    /// </summary>
    /// <returns>All BattlefieldScan of all lanes</returns>
    /// <param name="element">the unit that want to move</param>
    public Dictionary<int, BattlefieldScan> ScanBattlefieldForMove(GEUnit element)
    {
        Dictionary<int, BattlefieldScan> scan = new Dictionary<int, BattlefieldScan>();

        foreach (KeyValuePair<int, BattleLane> lane in m_lanes)
        {
            IGridElement nextObstacle = lane.Value.GetNextObstacleInLane(element);

            if (nextObstacle != null)
            {
                float distance = Mathf.Abs(element.GetZPosition() - nextObstacle.GetZPosition());
                scan.Add(lane.Key, new BattlefieldScan(distance, nextObstacle));
            }
            else // no obstacle in lane
            {
                float distance = (element.Stats.IsPlayersEnemy)
                    ? Mathf.Abs(element.GetZPosition() - m_registry.GetMonoBehaviour<CoreGameplay>().Hero.GetZPosition())
                    : 15.0f; // space out of view

                scan.Add(lane.Key, new BattlefieldScan(distance, null));
            }
        }

        return scan;
    }

    /// <summary>
    /// Spawns the terrain effect.
    /// </summary>
    /// <returns>The spawned terrain effect</returns>
    /// <param name="effectName">Effect asset name</param>
    public GameObject SpawnTerrainEffect(string effectName)
    {
        Object o;
        if (m_root.TerrainEffectAssignment.TryGetData<GameObject>(effectName, out o))
        {
            return Instantiate(o) as GameObject;
        }
        return null;
    }

    /// <summary>
    /// Returns all units in Battlefield in a list
    /// </summary>
    /// <returns>A list of all units</returns>
    public List<GEUnit> GetAllUnits()
    {
        List<GEUnit> units = new List<GEUnit>();
        foreach (BattleLane battleLane in m_lanes.Values)
        {
            foreach (IGridElement gridElement in battleLane.GridElementsOnLane)
            {
                if (gridElement is GEUnit && !units.Contains(gridElement as GEUnit))
                {
                    units.Add(gridElement as GEUnit);
                }
            }
        }
        return units;
    }

    /// <summary>
    /// Returns all units in the given lane in a list
    /// </summary>
    /// <returns>A list of all units in the lane</returns>
    public List<GEUnit> GetAllUnitsInLane(int lane)
    {
        List<GEUnit> units = new List<GEUnit>();
        BattleLane battleLane;
        if (m_lanes.TryGetValue(lane, out battleLane))
        {
            foreach (IGridElement gridElement in battleLane.GridElementsOnLane)
            {
                if (gridElement is GEUnit && !units.Contains(gridElement as GEUnit))
                {
                    units.Add(gridElement as GEUnit);
                }
            }
        }
        return units;
    }

    /// <summary>
    /// Initializes the introduction (for boss battles).
    /// </summary>
    private void InitializeBossIntroduction(GEUnit bossUnit, MonsterUnitBalancingData monsterUnitBalancingData)
    {
        if (m_uiRoot == null)
        {
            return;
        }

        m_currentIntroductionUnit = bossUnit;

        m_currentIntroductionUnitName = DIContainer.LocaService.Tr(monsterUnitBalancingData.LocaId + "_name");

        m_cameraController.enabled = false;
        m_cameraController.TriggerCameraAnimation(CamAnimType.Enemy_Intro);
        m_root.Gamestate.IsBossFightRunning = true;
        //play boss music
        m_root.AudioManager.PlayFromAsset("Mus_Boss");

        m_uiRoot.SwitchUiState("Menu_EnemyIntro");
    }

    public string TriggerEnemyIntroductionSkill()
    {
        if (m_currentIntroductionUnit != null)
        {
            m_currentIntroductionUnit.PlayIntroAnimation();
        }

        return !string.IsNullOrEmpty(m_currentIntroductionUnitName) ? m_currentIntroductionUnitName : null;
    }

    #endregion Interface
}
