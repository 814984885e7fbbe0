/*
 * Holds a battle unit's runtime stats. Initialize reads a character setup, looks up monster or
 * player balancing data, and fills in mesh, lane size, boss flag and ranged preference. It then
 * builds a UnitAttributeSystem, followed by the skill table and basic attack skills. Most combat
 * values are forwarded from that attribute system, so Initialize must succeed before MaxHealth or
 * any attribute getter is used. Current health and ultimate charge are clamped setters that raise
 * change callbacks, and health dropping to zero also raises the kill callback. Buffs and debuffs
 * are kept in two dictionaries keyed by effect, and some debuffs change movement speed and the
 * stun flag.
 */
using System;
using System.Collections.Generic;
using SAC.Shared.Models;
using SAC.Shared.BalancingData;
using UnityEngine;
using Chimera.Library.Components.Interfaces;
using SAC.Shared.Enums;
using SAC.Shared.Services.UnitAttributeSystem;
using Chimera.Library.Components.DotNet;

[Serializable()]
public class UnitStats {

    /// <summary>
    /// Set by Initialize; Inventory, EquippedWeaponIdent and skill setup read from it, so they need
    /// Initialize first.
    /// </summary>
    private CharacterSetupElement m_characterSetup;
    private string m_unitType;
    private string m_meshName;
    private int m_level;
    private bool m_preferRangeCombat;
    /// <summary>
    /// Lane width and length come from monster balancing; player units always get 1 and 1.
    /// </summary>
    private int m_laneSize;
    private float m_sizeOnLane;

    public float MovementSpeed;
    public float MirrorImageHealth;
    public float RangedAttackRange;

    private string m_meleeAttackSkill;                      // hack!
    private string m_rangeAttackSkill;                      // hack!
    private string m_weaponSkill;                           // hack!
    /// <summary>
    /// Filled with Add during Initialize, so initializing the same instance twice with the same
    /// slots throws on the duplicate key.
    /// </summary>
    private Dictionary<SkillSlot, string> m_characterSkills = new Dictionary<SkillSlot, string>();

    private UnitState m_state;

    /// <summary>
    /// Unity serializes this field, while the other private fields here are not.
    /// </summary>
    [SerializeField]
    private float m_currentHealth;

    /// <summary>
    /// Keyed by effect, so each dictionary holds at most one entry per effect.
    /// </summary>
    private Dictionary<BuffEffect, BuffValues> m_activeBuffs = new Dictionary<BuffEffect, BuffValues>();
    private Dictionary<BuffEffect, BuffValues> m_activeDebuffs = new Dictionary<BuffEffect, BuffValues>();
    private float m_currentUltiloadAmount;
    /// <summary>
    /// Receives the old and the new health value.
    /// </summary>
    public System.Action<float, float> OnCurrentHealthChange;
    /// <summary>
    /// Receives the old charge, the new charge, and whether the unit is silenced or stunned.
    /// </summary>
    public System.Action<float, float, bool> OnCurrentUltiloadAmountChange;
    public System.Action OnUnitKilled;
    public System.Action OnUnitStunned;

    /// <summary>
    /// Stays null until Initialize builds it; if no balancing data is found it is never built, and
    /// every attribute getter then throws.
    /// </summary>
    private UnitAttributeSystem m_attributeSystem;

	// Needed for Weapons!
	public CharacterSetupElement CharacterSetup { 
        get {
            return m_characterSetup;
        }
    }

    public List<InventoryData> Inventory
    {
        get
        {
            return m_characterSetup.m_FullInventory;
        }
    }

    public string EquippedWeaponIdent
    {
        get
        {
            // Returns empty when there is no equipment map, but null when the map exists without a
            // weapon entry.
            if(m_characterSetup.m_EquippedItems == null)
            {
                return string.Empty;
            }
            string equippedWeaponID;
            m_characterSetup.m_EquippedItems.TryGetValue(InventorySubType.Weapon, out equippedWeaponID);
            return equippedWeaponID;
        }
    }
    // needed for DB!
    public string UnitType { 
        get {
            return m_unitType;
        }
    }

    // needed for DB!
    public UnitParty Party { get; set; }

    public bool IsPlayersEnemy {
		get {
            return this.Party == UnitParty.Monster || this.Party == UnitParty.PvPEnemy;
        }
    }

    // needed for GPSManager!
    public string MeshName { 
        get {
            return m_meshName;
        }
    }

    // needed for Research!
    public int Level {
        get {
            return m_level;
        }
    }
    
    public bool PreferRangedCombat { 
        get {
            // Units in the Friend party never report ranged preference, while HasNoMeleeAttack
            // below uses the raw flag for every party.
            return Party != UnitParty.Friend && m_preferRangeCombat;
        }
    }
    public bool HasNoMeleeAttack { 
        get {
            return m_preferRangeCombat;
        }
    }
    public int LaneSize { 
        get {
            return m_laneSize;
        }
    }
    public float SizeOnLane { 
        get {
            return m_sizeOnLane;
        }
    }
    public string MeleeAttackSkill { 
        get {
            return m_meleeAttackSkill;
        }
    }
    public string RangeAttackSkill { 
        get {
            return m_rangeAttackSkill;
        }
    }
    public string WeaponSkill { 
        get {
            return m_weaponSkill;
        }
    }
    public Dictionary<SkillSlot, string> CharacterSkills {
        get {
            return m_characterSkills;
        }
    }
    public float RemoveDelayAfterDying { get; set; }

    public UnitState State
    { 
        get {
            return m_state;	
        }
    }

    public float MaxHealth {
        get {
            // Read fresh from the Health attribute on each call, so modifiers take effect at once.
            return m_attributeSystem.Health.GetAttributeValue();
        }
    }

    public float CurrentHealth {
        get {
            return m_currentHealth;
        }
        set {
            float oldValue = m_currentHealth;
            // Example with MaxHealth 100: setting -20 from 30 stores 0 and fires OnUnitKilled
            // before the change callback. Setting 0 again does not fire it, because the old value
            // is already 0.
            m_currentHealth = Mathf.Clamp(value, 0, MaxHealth);
            if(oldValue > 0 && m_currentHealth == 0)
            {
                if (OnUnitKilled != null)
                {
                    OnUnitKilled();
                }
            }
            if (OnCurrentHealthChange != null)
                OnCurrentHealthChange(oldValue, m_currentHealth);
        }
    }

    public float CurrentUltiloadAmount
    {
        get
        {
            return m_currentUltiloadAmount;
        }
        set
        {
            float oldValue = m_currentUltiloadAmount;
            // The change is scaled by SpiritUltimate in both directions. Example with attribute
            // 0.5: 40 to 50 stores 55, and 40 to 20 stores 10, then the result is clamped to
            // 0..1000.
            float addValue = (value - oldValue) * SpiritUltimate.GetAttributeValue();
            m_currentUltiloadAmount = Mathf.Clamp(value + addValue, 0, 1000f);

            bool m_IsStunned = ActiveDebuffs.ContainsKey(BuffEffect.Silenced) || ActiveDebuffs.ContainsKey(BuffEffect.Stunned);
            if (OnCurrentUltiloadAmountChange != null)
                OnCurrentUltiloadAmountChange(oldValue, m_currentUltiloadAmount, m_IsStunned);
        }
    }

    public float MaxSpeed {
        get {
            float m_MaxSpeed = 0;
            // Only the three moving states get a speed; every other state returns 0.
            switch(m_state) {
                case UnitState.ChangeLane:
                case UnitState.MoveForward:
                case UnitState.UseSkillWithMotion:
                    // Walk range takes priority over running, so the result is 1.25, 5 or 2.
                    m_MaxSpeed = (IsInWalkRange)? 1.25f : (HasToRun)? 5f : 2f;
                    // Frozen or Slowed only flip the sign, for example running gives -5.
                    m_MaxSpeed = (ActiveDebuffs.ContainsKey(BuffEffect.Frozen) || ActiveDebuffs.ContainsKey(BuffEffect.Slowed)) ? -m_MaxSpeed : m_MaxSpeed;
                    break;
            }
            return m_MaxSpeed;
        }
    }
    public bool IsInWalkRange { get; set; }
    public bool HasToRun { get; set; }
    public int CurrentLane { get; set; }
    public int NextLane { get; set; }

    public bool IsBoss { get; set; }

    public UnitStatsAttribute AttackPower
    {
        get
        {
            return m_attributeSystem.AttackPower;
        }
    }
    public UnitStatsAttribute PhysicalDamage
    {
        get
        {
            return m_attributeSystem.PhysicalDamage;
        }
    }
    public UnitStatsAttribute MagicalDamage
    {
        get
        {
            return m_attributeSystem.MagicalDamage;
        }
    }
    public UnitStatsAttribute Health
    {
        get
        {
            return m_attributeSystem.Health;
        }
    }
    public UnitStatsAttribute Armor
    {
        get
        {
            return m_attributeSystem.Armor;
        }
    }
    public UnitStatsAttribute MagicResist
    {
        get
        {
            return m_attributeSystem.MagicResist;
        }
    }
    public UnitStatsAttribute CriticalChance
    {
        get
        {
            return m_attributeSystem.CriticalChance;
        }
    }
    public UnitStatsAttribute CritDamage
    {
        get
        {
            return m_attributeSystem.CritDamage;
        }
    }
    public UnitStatsAttribute EvasionChance
    {
        get
        {
            return m_attributeSystem.EvasionChance;
        }
    }
    public UnitStatsAttribute HealthRegeneration
    {
        get
        {
            return m_attributeSystem.HealthRegeneration;
        }
    }
    public UnitStatsAttribute ResilienceRating
    {
        get
        {
            return m_attributeSystem.ResilienceRating;
        }
    }
    public UnitStatsAttribute Penetration
    {
        get
        {
            return m_attributeSystem.Penetration;
        }
    }
    public UnitStatsAttribute Thorns
    {
        get
        {
            return m_attributeSystem.Thorns;
        }
    }
    public UnitStatsAttribute ThornsChance
    {
        get
        {
            return m_attributeSystem.ThornsChance;
        }
    }
    public UnitStatsAttribute LifeOnHit
    {
        get
        {
            return m_attributeSystem.LifeOnHit;
        }
    }
    public UnitStatsAttribute LifeOnHitChance
    {
        get
        {
            return m_attributeSystem.LifeOnHitChance;
        }
    }
    public UnitStatsAttribute BoostPotionHeal
    {
        get
        {
            return m_attributeSystem.BoostPotionHeal;
        }
    }
    public UnitStatsAttribute BoostDamageVsBossCH
    {
        get
        {
            return m_attributeSystem.BoostDamagevsBossCH;
        }
    }
    public UnitStatsAttribute BoostDRfromBossCH
    {
        get
        {
            return m_attributeSystem.BoostDRfromBossCH;
        }
    }
    public UnitStatsAttribute BoostUltimateDamageCH
    {
        get
        {
            return m_attributeSystem.BoostUltimateDamageCH;
        }
    }
    public UnitStatsAttribute BoostWeaponSkillCH
    {
        get
        {
            return m_attributeSystem.BoostWeaponSkillCH;
        }
    }
    public UnitStatsAttribute BoostRegenerationCH
    {
        get
        {
            return m_attributeSystem.BoostRegenerationCH;
        }
    }
    public UnitStatsAttribute SpiritUltimate
    {
        get
        {
            return m_attributeSystem.SpiritUltimate;
        }
    }
    public UnitStatsAttribute SpiritSkillDamage
    {
        get
        {
            return m_attributeSystem.SpiritSkillDamage;
        }
    }
    public UnitStatsAttribute SpiritReducedCooldown
    {
        get
        {
            return m_attributeSystem.SpiritReducedCooldown;
        }
    }
    public UnitStatsAttribute SpiritDRfromPlayers
    {
        get
        {
            return m_attributeSystem.SpiritDRfromPlayers;
        }
    }
    public UnitStatsAttribute SpiritLifePerKill
    {
        get
        {
            return m_attributeSystem.SpiritLifePerKill;
        }
    }
    public Dictionary<BuffEffect, BuffValues> ActiveBuffs
    {
        get { return m_activeBuffs; }
    }
    public Dictionary<BuffEffect, BuffValues> ActiveDebuffs
    {
        get { return m_activeDebuffs; }
    }


    public void Initialize(CharacterSetupElement characterSetup)
    {
        m_characterSetup = characterSetup;

        m_unitType      = characterSetup.m_UnitName;
        m_level         = characterSetup.m_UnitLevel;
        IUnitBalancingData unitBalancingData = null;
        // Monsters and players use different balancing types, both looked up by unit name.
        if ( characterSetup.m_IsMonster )
            unitBalancingData = DIContainer.BalancingProvider.GetBalancingData<MonsterUnitBalancingData>( characterSetup.m_UnitName );
        else
            unitBalancingData = DIContainer.BalancingProvider.GetBalancingData<PlayerUnitBalancingData>( characterSetup.m_UnitName );

        // This early return leaves mesh, lane size, attribute system, skills and ranged range
        // unset.
        if ( unitBalancingData == null) {
            Debug.LogError(this.GetType() + ": Couldn't find unit balancing data for unit: " + characterSetup.m_UnitName);
            return;
        }

        if ( unitBalancingData is MonsterUnitBalancingData ) {
            MonsterUnitBalancingData monsterBalancingData = unitBalancingData as MonsterUnitBalancingData;
            m_meshName  = monsterBalancingData.UnitMesh;

            IsBoss = monsterBalancingData.Boss;

            m_laneSize      = monsterBalancingData.LaneWidth;
            m_sizeOnLane    = monsterBalancingData.LaneLength;
        }
        else {
            // For players the balancing NameId also serves as the mesh name.
            m_meshName  = unitBalancingData.NameId;

            IsBoss = false;

            m_laneSize      = 1;
            m_sizeOnLane    = 1;
        }

        m_preferRangeCombat = unitBalancingData.PreferRangedCombat;
        MovementSpeed       = 1.0f;

        m_attributeSystem = new UnitAttributeSystem( characterSetup, DIContainer.BalancingProvider, DIContainer.Logger );
        // Hooks the Health attribute's change action so current health is rescaled whenever Health
        // changes.
        m_attributeSystem.Health.SetChangeValueAction( AdjustCurrentToMaxHealth );

		HasToRun = false;

		// Both calls need the attribute system built above; InitializePartySpecificSettings reads
		// its weapon skill name.
		InitializeActiveSkills();
		InitializePartySpecificSettings( unitBalancingData );
    }
	


    /// <summary>
    /// Replaces Health with a new attribute whose flat base is maxHealth and sets current health
    /// directly, so no callbacks fire. The new attribute does not get the AdjustCurrentToMaxHealth
    /// hook.
    /// </summary>
    public void SetMaxHealtForShadowImage(float maxHealth)
    {
        m_attributeSystem.Health  = new UnitStatsAttribute(AttributeCapType.None, 0.8f);
        m_attributeSystem.Health.AddAttributeModifier("BaseFlat", new AttributeModifier(maxHealth, AttributeModifierType.Flat));
        m_currentHealth     = maxHealth;
    }

    /// <summary>
    /// For players, each equipped skill id is matched to an inventory item by Id, and the item's
    /// Name is converted to a skill name id; missing items are logged and skipped. For monsters, at
    /// most the first three MonsterSkill entries fill Skill1 to Skill3, and any further entries are
    /// only logged.
    /// </summary>
    void InitializeActiveSkills()
    {
        if(m_characterSetup.m_IsMonster == false)
        {
            if (m_characterSetup.m_EquippedSkills != null)
            {
                // go through skills
                foreach (KeyValuePair<SkillSlot, string> equippedSkillIdent in m_characterSetup.m_EquippedSkills)
                {
                    // check if there is a skill item to these equipped skill ident in the inventory
                    InventoryData skillInventoryItem = m_characterSetup.m_FullInventory.Find(inventoryData => inventoryData.Id == equippedSkillIdent.Value);
                    // Items are searched for in m_FullInventory, which must not be null for
                    // players with equipped skills.
                    if (skillInventoryItem == null)
                    {
                        // couldn't find a skill to this equipped skill ident in the inventory
                        DebugLog.Error(this.GetType(), "There is a skill equipped that doesn't exist in the inventory!");
                    }
                    else
                    {
                        // get the name Id of the skill
						string skillNameId = DIContainer.BalancingProvider.DatabaseIdToNameId( skillInventoryItem.Name );
                        // Skills whose name id comes back empty are left out of the table.
                        if (!string.IsNullOrEmpty(skillNameId))
                        {
                            // add to the currently used skills set skill ident and icon (ident used for evaluation while acting, icon used for battle UI)
							m_characterSkills.Add( equippedSkillIdent.Key, skillNameId );
                        }
                    }
                   
                }
            }
        }
        else if (m_characterSetup.m_IsMonster == true)
        {
            // init monster skills
            string monsterName = m_characterSetup.m_UnitName;
            if (string.IsNullOrEmpty(monsterName))
            {
                DebugLog.Error(this.GetType(), "Unit name couldn't be found!");
                return;
            }
            MonsterUnitBalancingData monsterUnitBalancing = DIContainer.BalancingProvider.GetBalancingData<MonsterUnitBalancingData>(monsterName);
            if (monsterUnitBalancing == null)
            {
                DebugLog.Error(this.GetType(), "Couldn't find monster unit balancing data for unit name: " + monsterName);
                return;
            }
            if(monsterUnitBalancing.MonsterSkill == null)
            {
                return;
            }
            if(monsterUnitBalancing.MonsterSkill.Count > 0)
            {
                m_characterSkills.Add(SkillSlot.Skill1, monsterUnitBalancing.MonsterSkill[0]);
            }
            if (monsterUnitBalancing.MonsterSkill.Count > 1)
            {
                m_characterSkills.Add(SkillSlot.Skill2, monsterUnitBalancing.MonsterSkill[1]);
            }
            if (monsterUnitBalancing.MonsterSkill.Count > 2)
            {
                m_characterSkills.Add(SkillSlot.Skill3, monsterUnitBalancing.MonsterSkill[2]);
            }
            if (monsterUnitBalancing.MonsterSkill.Count > 3)
            {
                UnityEngine.Debug.LogError(monsterUnitBalancing.NameId + " has more than 3 skills");
            }
        }
    }

	/// <summary>
	/// Basic melee and ranged attacks always come from balancing, while the weapon skill is set
	/// only for players. Monster range comes from their own balancing, and player range from the
	/// global "HeroesAttackRange" entry.
	/// </summary>
	void InitializePartySpecificSettings( IUnitBalancingData unitBalancingData ) {
		m_meleeAttackSkill         = unitBalancingData.BaseMeleeAttack;
		m_rangeAttackSkill         = unitBalancingData.BaseRangeAttack;

        if (m_characterSetup.m_IsMonster == false)
        {
            m_weaponSkill = m_attributeSystem.m_WeaponSkillName;
        }

        if ( unitBalancingData is MonsterUnitBalancingData ) {
            RangedAttackRange   = ( unitBalancingData as MonsterUnitBalancingData ).RangeAttackRange;
        }
        else {
			GlobalBalancingData globalBalancingData = DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>( "HeroesAttackRange" );
            // If the global entry is missing, RangedAttackRange keeps its earlier value. A range
            // below 1 is logged but still used.
            if ( globalBalancingData != null ) {
                RangedAttackRange = globalBalancingData.NumberValue;
                if ( RangedAttackRange < 1 ) {
                    DebugLog.Error(this.GetType(), "Attack range is very small (" + RangedAttackRange + "). This could lead to unexpected behaviours.");
                }
            }
            else {
                DebugLog.Error( this.GetType(), "Couldn't find 'HeroesAttackRange' in global balancing." );
            }
        }
    }


    public void SetState(UnitState value) {
        // Setting the same state again changes nothing.
        if (m_state == value)
            return;

        m_state = value;
    }

    public void AddAttributeModifierSet(Dictionary<string, float> modifier, string nameAddon = "") 
    {
        // nameAddon defaults to empty and is handed to the attribute system unchanged.
        m_attributeSystem.AddAttributeModifierSet( modifier, nameAddon );
    }
    public void AdjustCurrentToMaxHealth(float value) 
    {
        // Treats the value as a factor on current health and goes through the setter, so clamping
        // and callbacks apply. Example: 50 times 1.2 gives 60, capped at MaxHealth.
        CurrentHealth = value * CurrentHealth;
    }
		
	/// <summary>
	/// hack for mirrow images, because attack power is used for spells
	/// </summary>
	public void NoAttackPower() 
	{
		// Replaces AttackPower with a new attribute that has no modifiers; it is skipped when the
		// attribute system has not been built.
		if ( m_attributeSystem != null )
			m_attributeSystem.AttackPower  = new UnitStatsAttribute(AttributeCapType.None, 0.8f);
	}
}
