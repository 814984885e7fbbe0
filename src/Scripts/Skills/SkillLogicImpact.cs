/*
 * Applies one balancing-defined skill impact from a caster unit to a target. The constructor looks
 * up SkillImpactBalancingData by name, writes the skill level onto it and resolves the
 * floating-text type. SingleHit routes to Impact, which computes a level- and chain-scaled amount
 * and switches on the impact type. Depending on that type it deals damage, heals, applies buffs or
 * debuffs, dispels, cancels or resets skills, spawns terrain effects or summons, revives, or fills
 * the ultimate. Buff and debuff impacts also apply an optional feedback effect, and FocusMark
 * debuffs additionally taunt the player units through SetTauntToFriends.
 */
using UnityEngine;
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;

public class SkillLogicImpact
{
	#region Variables

	private SkillImpactBalancingData m_skillImpactBalancing;
    private GEUnit m_unit;
    private Battlefield m_battlefield;
    private CoreGameplay m_coreGameplay;

	/// <summary>
	/// Text type used for floating numbers, resolved once in the constructor.
	/// </summary>
	private TextType m_textType;

	#endregion


	#region Properties

	public SkillImpactBalancingData SkillImpactBalancing
	{
		get { return m_skillImpactBalancing; }
	}

    public GEUnit Unit
    {
        get { return this.m_unit; }
    }

    public Battlefield Battlefield
    {
        get { return this.m_battlefield; }
    }

    public CoreGameplay CoreGameplay
    {
        get { return this.m_coreGameplay; }
    }

	#endregion


	#region Constructors

    public SkillLogicImpact(string name, GEUnit unit, Battlefield battlefield, int skillLevel)
    {
		// On a missing balancing entry the constructor returns early, leaving the unit,
		// battlefield and gameplay references unset.
		if (!DIContainer.BalancingProvider.TryGetBalancingData<SkillImpactBalancingData>(name, out m_skillImpactBalancing))
		{
			DebugLog.Error(this.GetType() + "Couldn't find impact balancing for skill impact name: " + name);
			return;
		}
        // The level is written onto the object returned by the provider; Impact and terrain spawns
        // read it back from there.
        m_skillImpactBalancing.SkillLevel = skillLevel;

        this.m_unit = unit;
        this.m_battlefield = battlefield;
        this.m_coreGameplay = Root.Instance.Registry.GetMonoBehaviour<CoreGameplay>();


		this.m_textType = m_skillImpactBalancing.TextType;
		// A Default text type resolves by the caster's side: player enemies show enemy outgoing
		// damage and all other units show friend outgoing damage.
		if (this.m_textType == TextType.Default)
		{
			this.m_textType = unit.Stats.IsPlayersEnemy ? TextType.EnemyOutgoingDmg : TextType.FriendOutgoingDmg;
		}
    }

    #endregion

	#region Functions

    public void SingleHit(GEUnit target, float chainValue = 1.0f, bool crit = false, BaseSkill skill = null)
    {
		// chainValue scales the amount; crit only changes the damage text type.
		this.Impact(target, chainValue, crit, skill);
    }

    private void Impact(GEUnit target, float chainValue = 1.0f, bool crit = false, BaseSkill skill = null)
    {
        // unit not ready or target dead => no effect
        if (m_unit == null || !m_unit.IsInitialized || (m_skillImpactBalancing.ImpactType != ImpactType.Spawn && target != null && target.Stats.CurrentHealth <= 0.0f && m_skillImpactBalancing.ImpactType != ImpactType.Revive))
        {
            // Dead targets are skipped for every impact type except Spawn and Revive; a null
            // target passes this check.
            return;
        }

        // scale of effect amount
        float impactEffectAmount = chainValue * (m_skillImpactBalancing.Value + (m_skillImpactBalancing.SkillLevel - 1) * m_skillImpactBalancing.RankupValue);
        

		// Example amount: Value 10, RankupValue 2, SkillLevel 3 and chainValue 0.5 give 0.5 * (10
		// + 2 * 2) = 7 before attribute scaling. Target balancing comes from monster data for
		// monsters and player data otherwise, and only the debuff elite check reads it.
		IUnitBalancingData unitBalancing = null;
		if (target != null) 
		{
			if (target.Stats.Party == UnitParty.Monster) 
			{
				unitBalancing = DIContainer.BalancingProvider.GetBalancingData<MonsterUnitBalancingData> (target.Stats.UnitType);
			} 
			else
			{
				unitBalancing = DIContainer.BalancingProvider.GetBalancingData<PlayerUnitBalancingData> (target.Stats.UnitType);
			}
		}

        // Attribute scaling adds the caster's AttackPower or MaxHealth times ScaleValue, and
        // chainValue does not scale it.
        if (m_skillImpactBalancing.ScaleAttribute == ScaleAttribute.AttackPower)
        {
			impactEffectAmount += m_unit.Stats.AttackPower.GetAttributeValue(0.0f) * m_skillImpactBalancing.ScaleValue;
        }
        else if (m_skillImpactBalancing.ScaleAttribute == ScaleAttribute.MaxHealth)
        {
            impactEffectAmount += m_unit.Stats.MaxHealth * m_skillImpactBalancing.ScaleValue;
        }
        // evaluate skill impact type
        switch (m_skillImpactBalancing.ImpactType) 
		{
			// Damage types hand the balancing and chainValue to the target, so impactEffectAmount
			// is not used here.
			case ImpactType.RangeAttack:
			case ImpactType.MeleeAttack:
			case ImpactType.MeleeSpiderAttack:
			case ImpactType.RangeSpiderAttack:
			case ImpactType.RangeGremlinAttack:
			{
					TextType damageTextType = this.m_textType;
					if (crit) 
					{
						// A crit maps friend outgoing damage to friend crit, and any other text
						// type to enemy crit.
						damageTextType = (this.m_textType == TextType.FriendOutgoingDmg) ? TextType.FriendOutgoingCrit : TextType.EnemyOutgoingCrit;
					}
					if (target != null) {
						target.ReceiveDamage (m_unit, m_skillImpactBalancing, damageTextType, chainValue);
					}
					break;
				}
				case ImpactType.RestoreHealth:
				{
					// Heals cast by a hero from impacts whose NameId starts with Consumable add
					// the BoostPotionHeal attribute.
					if (m_unit.Stats.Party == UnitParty.Hero && m_skillImpactBalancing.NameId.StartsWith("Consumable")) 
					{
						// increase potion heal amount
						impactEffectAmount += m_unit.Stats.BoostPotionHeal.GetAttributeValue(0.0f);
					}
					if (target != null) 
					{
						target.HealUnit (m_unit, impactEffectAmount, this.m_textType);
					}
					break;
				}
				case ImpactType.ApplyBuffEffect:
				{
					// try if buff is applicable
					float randValue = Random.Range (0.0f, 1.0f);
					// BuffChance is compared against a roll in 0..1, so a chance of 0 never
					// applies.
					if (randValue < m_skillImpactBalancing.BuffChance) 
					{
						BuffEffect buffEffect, buffEffectFeedback;

						DIContainer.Buffs.GetBuffEffectsForBuffType (m_skillImpactBalancing.BuffType, out buffEffect, out buffEffectFeedback);

						BuffValues buffValues = new BuffValues ();
						buffValues.Duration = m_skillImpactBalancing.BuffDuration;
						buffValues.DamageType = m_skillImpactBalancing.DamageType;

						// With AttackPower scaling, chainValue multiplies only Value and rank-ups
						// are added afterward: chain 0.5, Value 10, level 3 and RankupValue 2 give
						// 5 + 4 = 9, and attribute scaling is left out.
						if (m_skillImpactBalancing.ScaleAttribute == ScaleAttribute.AttackPower) 
						{
							// multiplicative
							buffValues.Value = chainValue * m_skillImpactBalancing.Value + (m_skillImpactBalancing.SkillLevel - 1) * m_skillImpactBalancing.RankupValue;
						} 
						else 
						{
							// additive
							buffValues.Value = impactEffectAmount;
						}

						// apply buff
						if (buffEffect != BuffEffect.Undefined && target != null) 
						{
							target.AddBuffEffect (buffEffect, buffValues);
							// Skills implementing ISkillCanCancelBuff record the target and the
							// applied effect.
							if(skill is ISkillCanCancelBuff)
							{
								(skill as ISkillCanCancelBuff).SetBuffForCancel(target, buffEffect);
							}
						}

						// The feedback effect uses ScaleValue as its value and is applied to the
						// same target.
						BuffValues buffValuesFeedback = new BuffValues ();
						buffValuesFeedback.Duration = m_skillImpactBalancing.BuffDuration;
						buffValuesFeedback.Value = m_skillImpactBalancing.ScaleValue;

						if (buffEffectFeedback != BuffEffect.Undefined && target != null) 
						{
							target.AddBuffEffect (buffEffectFeedback, buffValuesFeedback);
						}
					}
					break;
				}
				case ImpactType.ApplyDebuffEffect:
				{
					// try if buff is applicable
					float randValue = Random.Range (0.0f, 1.0f);
					List<BuffEffect> enemySpecialDebuffList = new List<BuffEffect>(){ BuffEffect.Stunned, BuffEffect.Slowed, BuffEffect.Root };
					if (randValue < m_skillImpactBalancing.BuffChance) 
					{
						BuffEffect debuffEffect, debuffEffectFeedback;

						DIContainer.Buffs.GetBuffEffectsForBuffType(m_skillImpactBalancing.BuffType, out debuffEffect, out debuffEffectFeedback);

						// Silence and stun cancel the target's skills before the elite check, so
						// the cancellation still happens when the debuff itself is then skipped.
						if ((debuffEffect == BuffEffect.Silenced || debuffEffect == BuffEffect.Stunned) && target != null) 
						{
							// cancel all ccurrent skills on target
							target.CancelAllSkills (true, true);
						}

						// Monsters with StunableStopSlowRoot ignore Stunned, Slowed and Root;
						// break leaves the switch and skips both the debuff and its feedback.
						if (unitBalancing is MonsterUnitBalancingData && ((unitBalancing as MonsterUnitBalancingData).PassiveAttribute.Contains(PassiveAttribute.StunableStopSlowRoot) && enemySpecialDebuffList.Contains(debuffEffect))) 
						{
							// elite enemy reduce debuff effect
							break;
						}

						if (debuffEffect == BuffEffect.FocusMark)
						{
							// Player units are taunted toward the marked target before the mark
							// itself is applied.
							this.SetTauntToFriends(target, impactEffectAmount);
						}

						BuffValues debuffValues = new BuffValues ();
						debuffValues.Duration = m_skillImpactBalancing.BuffDuration;
						debuffValues.Value = impactEffectAmount;
						debuffValues.DamageType = m_skillImpactBalancing.DamageType;
						// FocusMark, Slowed and DoT debuffs carry the caster as their BuffMarker.
						if (m_skillImpactBalancing.BuffType == SkillBuffType.FocusMark) 
						{
							// save buff marker when the focus marker is applied
							debuffValues.BuffMarker = m_unit;
						}
						if (m_skillImpactBalancing.BuffType == SkillBuffType.Slowed || m_skillImpactBalancing.BuffType == SkillBuffType.DoT) 
						{
							// set buff marker for damage over time and slow effect visualization
							debuffValues.BuffMarker = m_unit;
						}

						// apply buff
						if (debuffEffect != BuffEffect.Undefined && target != null) 
						{
							// The caster's level is passed along with every debuff.
							target.AddDebuffEffect(debuffEffect, debuffValues, m_unit.Stats.Level);
						}

						BuffValues feedBackDebuffValues = new BuffValues ();
						feedBackDebuffValues.Duration = m_skillImpactBalancing.BuffDuration;
						feedBackDebuffValues.Value = m_skillImpactBalancing.ScaleValue;

						if (debuffEffectFeedback != BuffEffect.Undefined && target != null) 
						{
							target.AddDebuffEffect (debuffEffectFeedback, feedBackDebuffValues, m_unit.Stats.Level);
						}
					} 
					break;
				}
				case ImpactType.GlobalDebuffRemove:
				{
					// Ignores the target and clears debuffs from every friendly unit that the
					// targeting service returns for the caster.
					List<GEUnit> targetsInRange = DIContainer.Targeting.GetTargets(SkillTargetType.AllFriendlyUnits, m_unit);
					foreach (GEUnit t in targetsInRange) 
					{
						t.RemoveAllDebuffs();
					}

					break;
				}
				case ImpactType.DispellBuff:
				{
					if (target != null) {
						// Same-side targets lose their debuffs and opposite-side targets lose
						// their buffs; monsters and PvP enemies count as one side.
						if (m_unit.Stats.IsPlayersEnemy) {
							if (target.Stats.Party == UnitParty.Monster || target.Stats.Party == UnitParty.PvPEnemy) 
							{
								target.RemoveAllDebuffs ();
							} else 
							{
								// monster uses debuff => remove player buffs
								target.RemoveAllBuffs ();
							}
						} else if (target.Stats.Party == UnitParty.Monster || target.Stats.Party == UnitParty.PvPEnemy) 
						{
							// player used buff => target will be a enemy
							target.RemoveAllBuffs ();
						} else 
						{
							target.RemoveAllDebuffs ();
						}
					}
					break;
				}
				case ImpactType.CancelSkill:
					{
						if (target != null) {
							target.CancelAllSkills (true, true);
						}
						break;
					}
				case ImpactType.ResetCooldowns:
					{
						if (target != null) {
							target.ResetAllSkillCooldown ();
						}
						break;
					}
				case ImpactType.Spawn:
				{
					if (m_unit == null)
					{
						return;
					}

					TerrainEffectBalancingData terrainBalancingData;
					// The impact's NameId also keys the terrain effect balancing and the spawned
					// object.
					if (DIContainer.BalancingProvider.TryGetBalancingData<TerrainEffectBalancingData>(m_skillImpactBalancing.NameId, out terrainBalancingData))
					{
						GameObject spawnedTerrainEffectGO = m_battlefield.SpawnTerrainEffect(m_skillImpactBalancing.NameId);
						if (spawnedTerrainEffectGO != null) 
						{
							TerrainEffectObject terrainEffecObject = spawnedTerrainEffectGO.GetComponent<TerrainEffectObject>();
							if (terrainEffecObject)
							{
								// EffectToMonster is inverted when the caster is a player enemy.
								bool effectToMonster = m_unit.Stats.IsPlayersEnemy ? !terrainEffecObject.EffectToMonster : terrainEffecObject.EffectToMonster;

								// Fixed effects are attached to the caster at zero local offset
								// and receive its transform in Init.
								if (terrainEffecObject.m_fixedOnUnit)
								{
									spawnedTerrainEffectGO.transform.parent = m_unit.transform;
									spawnedTerrainEffectGO.transform.localPosition = Vector3.zero;
									spawnedTerrainEffectGO.transform.localRotation = Quaternion.identity;

									terrainEffecObject.Init(terrainBalancingData, effectToMonster, m_battlefield, m_unit, m_skillImpactBalancing.SkillLevel, m_unit.transform);
								}
								else
								{
									// Free effects are placed PlacemedForwardDistance ahead along
									// Z, negated for player enemies: a distance of 3 gives +3, or
									// -3 for an enemy caster.
									float t = ((terrainBalancingData.PlacemedForwardDistance) * (m_unit.Stats.IsPlayersEnemy ? -1 : 1));
									spawnedTerrainEffectGO.transform.parent = Root.Instance.GarbageCollector;
									spawnedTerrainEffectGO.transform.position = m_unit.transform.position;

									// This local position replaces the world position set above,
									// using the caster's local coordinates inside the
									// GarbageCollector parent.
									spawnedTerrainEffectGO.transform.localPosition = new Vector3(m_unit.transform.localPosition.x, 
										m_unit.transform.localPosition.y, m_unit.transform.localPosition.z + t);
									spawnedTerrainEffectGO.transform.localRotation = Quaternion.identity;

									terrainEffecObject.Init(terrainBalancingData, effectToMonster, m_battlefield, m_unit, m_skillImpactBalancing.SkillLevel);
								}
							}
						}
					}
					else
					{
						Debug.LogError("TerrainEffect " + m_skillImpactBalancing.NameId + " is not defined in balancing!");
					}

					break;
				}
				case ImpactType.Revive:
				{
					// Revive reaches this point for dead targets because the guard exempts it;
					// living targets are left unchanged.
					if (target != null && target.Stats.CurrentHealth <= 0.0f) 
					{
						target.Revive ();
					}

					break;
				}
				case ImpactType.Ulti:
				{
					if (target != null) 
					{
						// Sets the ultimate load directly to 1000.
						target.Stats.CurrentUltiloadAmount = 1000.0f;
					}
					break;
				}
				case ImpactType.SpawnGremlins:
				{
					// Summons SummonGremlinWave at the caster's level with the target's name, or
					// an empty string when there is no target. With a target and a skill, the
					// skill must be a SkillMonsterGremlinLegion, or the cast throws.
					Root.Instance.Registry.GetMonoBehaviour<EnemyFactory>().SummonEnemy(m_unit.Stats.Level, "SummonGremlinWave", target != null ? target.name : string.Empty);
					if (target != null && skill != null) 
					{
						target.StartCoroutine(((SkillMonsterGremlinLegion)skill).PositionSummonedUnits());
					}
					break;
				}
				case ImpactType.SpawnAshens:
				{
					// Same flow as the gremlin case, using SummonAshenWave and
					// SkillMonsterAshenHellraiser.
					Root.Instance.Registry.GetMonoBehaviour<EnemyFactory>().SummonEnemy(m_unit.Stats.Level, "SummonAshenWave", target != null ? target.name : string.Empty);
					if (target != null && skill != null) 
					{
						target.StartCoroutine(((SkillMonsterAshenHellraiser)skill).PositionSummonedUnits());
					}
					break;
				}
			}
		}

	#endregion


	// HELPER

	#region FocusMark

	private void SetTauntToFriends(GEUnit target, float value)
	{
		// Each player unit returned for the caster gets a Taunt buff with the marked target as
		// BuffMarker and the impact's duration, amount and damage type.
		BuffValues buffValues = new BuffValues();
		buffValues.Duration = m_skillImpactBalancing.BuffDuration;
		buffValues.Value = value;
		buffValues.DamageType = m_skillImpactBalancing.DamageType;
		buffValues.BuffMarker = target;

		// 1. get valid targets
		List<GEUnit> targetsInRange = DIContainer.Targeting.GetTargets(SkillTargetType.PlayerUnits, m_unit);

		// 2. try to apply taunt effect
		foreach (GEUnit t in targetsInRange) 
		{
			t.AddBuffEffect (BuffEffect.Taunt, buffValues, false);
		}
	}

	#endregion
}
