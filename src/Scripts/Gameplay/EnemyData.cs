/*
 * Describes one enemy of a stage wave by combining stage, wave and monster setup balancing with
 * values derived from them. The constructor stores the three inputs, then resolves the unit
 * balancing, the monster level and the attribute system in that order. The attribute system is
 * built from the level, so InitLevel must run before InitAttributeSystem. Combat power is read
 * from that attribute system.
 */
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Services.UnitAttributeSystem;

public class EnemyData
{
    StageBalancingData m_stageBalancingData;
    /// <summary>
    /// Replacing this or the other two data objects after construction does not rerun the Init
    /// steps, so MonsterLevel, UnitBalancingData and AttributeSystem keep the values derived from
    /// the constructor's arguments.
    /// </summary>
    public StageBalancingData StageBalancingData
    {
        get { return m_stageBalancingData; }
        set { m_stageBalancingData = value; }
    }

    WaveBalancingData m_waveBalancingData;
    public WaveBalancingData WaveBalancingData
    {
        get { return m_waveBalancingData; }
        set { m_waveBalancingData = value; }
    }

    MonsterSetupData m_monsterSetupData;
    public MonsterSetupData MonsterSetupData
    {
        get { return m_monsterSetupData; }
        set { m_monsterSetupData = value; }
    }

    public int MonsterLevel { get; private set; }

    public MonsterUnitBalancingData UnitBalancingData { get; private set; }

    public UnitAttributeSystem AttributeSystem { get; private set; }

    public EnemyData(StageBalancingData stageBalancingData, WaveBalancingData waveBalancingData, MonsterSetupData monsterSetupData)
    {
        m_stageBalancingData = stageBalancingData;
        m_waveBalancingData = waveBalancingData;
        m_monsterSetupData = monsterSetupData;

        InitUnitBalancingData();
        InitLevel();
        InitAttributeSystem();
    }

    /// <summary>
    /// A missing or empty UnitName leaves UnitBalancingData null; the failure is only logged and
    /// construction carries on.
    /// </summary>
    void InitUnitBalancingData()
    {
        if (!string.IsNullOrEmpty(m_monsterSetupData.UnitName))
        {
            UnitBalancingData = DIContainer.BalancingProvider.GetBalancingData<MonsterUnitBalancingData>(m_monsterSetupData.UnitName);
        }

        if (UnitBalancingData == null)
        {
            DebugLog.Error(GetType(), "Couldn't find monster unit balancing data for unit: " + m_monsterSetupData.UnitName);
        }
    }

    /// <summary>
    /// Wave level is the default; a stage flagged IgnoreWaveLevel uses its StageLevel instead, e.g.
    /// a level-7 wave in a level-20 stage gives 20.
    /// </summary>
    void InitLevel()
    {
        MonsterLevel = m_waveBalancingData.WaveLevel;
        if(m_stageBalancingData.IgnoreWaveLevel)
        {
            MonsterLevel = m_stageBalancingData.StageLevel;
        }
    }

    /// <summary>
    /// Stage modifiers are added before wave modifiers, each set only when it has entries.
    /// </summary>
    void InitAttributeSystem()
    {
        CharacterSetupElement characterSetupElement = new CharacterSetupElement(m_monsterSetupData.UnitName, MonsterLevel, null, null, null, null, true);
        AttributeSystem = new UnitAttributeSystem(characterSetupElement, DIContainer.BalancingProvider, DIContainer.Logger);

        if(m_stageBalancingData.AttributeModifier != null && m_stageBalancingData.AttributeModifier.Count > 0)
        {
            AttributeSystem.AddAdditionalAttributeModifierSet(m_stageBalancingData.AttributeModifier, "Stage");
        }

        if (m_waveBalancingData.AttributeModifier != null && m_waveBalancingData.AttributeModifier.Count > 0)
        {
            AttributeSystem.AddAdditionalAttributeModifierSet(m_waveBalancingData.AttributeModifier, "Wave");
        }
    }

    public int GetCombatPower()
    {
        return AttributeSystem.GetCombatPower();
    }
}
