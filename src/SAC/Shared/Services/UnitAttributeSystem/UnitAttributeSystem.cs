using System;
using System.Collections.Generic;
using System.Reflection;
using Chimera.Library.Components.Interfaces;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;

namespace SAC.Shared.Services.UnitAttributeSystem
{
	public class UnitAttributeSystem
	{
		private const float RatingCap = 0.8f;
		private const string AdditionalSuffix = "Additional";
		private const string FactorSuffix = "Factor";
		private const string FlatSuffix = "Flat";

		private readonly CharacterSetupElement m_characterSetup;
		private readonly SacBalancingDataService m_balancing;
		private readonly ILogger m_logger;

		public string m_WeaponSkillName;

		public UnitStatsAttribute AttackPower { get; set; }
		public UnitStatsAttribute PhysicalDamage { get; set; }
		public UnitStatsAttribute MagicalDamage { get; set; }
		public UnitStatsAttribute Health { get; set; }
		public UnitStatsAttribute Armor { get; set; }
		public UnitStatsAttribute MagicResist { get; set; }
		public UnitStatsAttribute CriticalChance { get; set; }
		public UnitStatsAttribute CritDamage { get; set; }
		public UnitStatsAttribute EvasionChance { get; set; }
		public UnitStatsAttribute HealthRegeneration { get; set; }
		public UnitStatsAttribute ResilienceRating { get; set; }
		public UnitStatsAttribute Penetration { get; set; }
		public UnitStatsAttribute Thorns { get; set; }
		public UnitStatsAttribute ThornsChance { get; set; }
		public UnitStatsAttribute LifeOnHit { get; set; }
		public UnitStatsAttribute LifeOnHitChance { get; set; }
		public UnitStatsAttribute BoostPotionHeal { get; set; }
		public UnitStatsAttribute BoostDamagevsBossCH { get; set; }
		public UnitStatsAttribute BoostDRfromBossCH { get; set; }
		public UnitStatsAttribute BoostUltimateDamageCH { get; set; }
		public UnitStatsAttribute BoostWeaponSkillCH { get; set; }
		public UnitStatsAttribute BoostRegenerationCH { get; set; }
		public UnitStatsAttribute SpiritUltimate { get; set; }
		public UnitStatsAttribute SpiritSkillDamage { get; set; }
		public UnitStatsAttribute SpiritReducedCooldown { get; set; }
		public UnitStatsAttribute SpiritDRfromPlayers { get; set; }
		public UnitStatsAttribute SpiritLifePerKill { get; set; }

		public UnitAttributeSystem(CharacterSetupElement characterSetup, SacBalancingDataService balancing, ILogger logger)
		{
			m_characterSetup = characterSetup;
			m_balancing = balancing;
			m_logger = logger;

			foreach (PropertyInfo attribute in GetAttributeProperties())
			{
				attribute.SetValue(this, new UnitStatsAttribute(AttributeCapType.None, RatingCap));
			}

			AddBaseValues();
			if (!characterSetup.m_IsMonster)
			{
				AddEquipment();
				AddSpirits();
			}
		}

		public void AddAttributeModifierSet(Dictionary<string, float> modifierSet, string nameAddon)
		{
			foreach (KeyValuePair<string, float> modifier in modifierSet)
			{
				string attributeName = modifier.Key;
				AttributeModifierType modifierType = AttributeModifierType.FlatIncrease;
				if (attributeName.EndsWith(AdditionalSuffix))
				{
					attributeName = attributeName.Substring(0, attributeName.Length - AdditionalSuffix.Length);
					modifierType = AttributeModifierType.Percent;
				}
				else if (attributeName.EndsWith(FactorSuffix))
				{
					attributeName = attributeName.Substring(0, attributeName.Length - FactorSuffix.Length);
					modifierType = AttributeModifierType.PercentileIncreaseAdditive;
				}
				else if (attributeName.EndsWith(FlatSuffix))
				{
					attributeName = attributeName.Substring(0, attributeName.Length - FlatSuffix.Length);
				}

				UnitStatsAttribute attribute = GetAttribute(attributeName);
				if (attribute == null)
				{
					m_logger.Warn(GetType(), "Unknown attribute '" + modifier.Key + "' in modifier set " + nameAddon);
					continue;
				}
				attribute.AddAttributeModifier(modifier.Key + nameAddon, new AttributeModifier(modifier.Value, modifierType));
			}
		}

		public void AddAdditionalAttributeModifierSet(Dictionary<string, float> modifierSet, string nameAddon)
		{
			Dictionary<string, float> additionalSet = new Dictionary<string, float>();
			foreach (KeyValuePair<string, float> modifier in modifierSet)
			{
				additionalSet[modifier.Key + AdditionalSuffix] = modifier.Value;
			}
			AddAttributeModifierSet(additionalSet, nameAddon);
		}

		public int GetCombatPower()
		{
			float combatPower = 0f;
			foreach (PropertyInfo property in GetAttributeProperties())
			{
				CombatPowerBalancingData combatPowerBalancingData;
				if (m_balancing.TryGetBalancingData(property.Name + FlatSuffix, out combatPowerBalancingData))
				{
					UnitStatsAttribute attribute = (UnitStatsAttribute)property.GetValue(this);
					combatPower += combatPowerBalancingData.PointValue * attribute.GetAttributeValueWithoutCap();
				}
			}
			return (int)Math.Round(combatPower);
		}

		private void AddBaseValues()
		{
			string prefix = m_characterSetup.m_IsMonster ? "Monster" : "Hero";
			foreach (PropertyInfo property in GetAttributeProperties())
			{
				float baseValue = GetGlobalValue(prefix + property.Name) + GetGlobalValue(prefix + property.Name + "PerLevel") * Math.Max(0, m_characterSetup.m_UnitLevel - 1);
				if (baseValue != 0f)
				{
					((UnitStatsAttribute)property.GetValue(this)).AddAttributeModifier("Base", new AttributeModifier(baseValue, AttributeModifierType.Flat));
				}
			}
		}

		private void AddEquipment()
		{
			if (m_characterSetup.m_EquippedItems == null)
			{
				return;
			}

			float levelFactor = GetGlobalValue("EnhancementLevelFactor");
			foreach (KeyValuePair<InventorySubType, string> equippedItem in m_characterSetup.m_EquippedItems)
			{
				InventoryData item = m_characterSetup.m_FullInventory.Find(inventoryData => inventoryData.Id == equippedItem.Value);
				if (item == null)
				{
					m_logger.Warn(GetType(), "Equipped item " + equippedItem.Value + " is not in the inventory");
					continue;
				}

				if (equippedItem.Key == InventorySubType.Weapon && item.WeaponSkill > 0)
				{
					m_WeaponSkillName = m_balancing.DatabaseIdToNameId(item.WeaponSkill);
				}

				if (!item.IsEquipment())
				{
					continue;
				}

				EquipmentBalancingData equipment;
				if (!m_balancing.TryGetBalancingData(m_balancing.DatabaseIdToNameId(item.Name), out equipment))
				{
					m_logger.Warn(GetType(), "No equipment balancing for item " + item.Name);
					continue;
				}

				if (equipment.PrimaryStats != null)
				{
					Dictionary<string, float> primaryStats = new Dictionary<string, float>();
					foreach (KeyValuePair<string, float> stat in equipment.PrimaryStats)
					{
						primaryStats.Add(stat.Key, stat.Value + stat.Value * item.Value * levelFactor);
					}
					AddAttributeModifierSet(primaryStats, equippedItem.Key + "Primary");
				}
				if (equipment.AdditionalStats != null)
				{
					AddAttributeModifierSet(equipment.AdditionalStats, equippedItem.Key + "Secondary");
				}
			}
		}

		private void AddSpirits()
		{
			if (m_characterSetup.m_EquippedSpirits == null)
			{
				return;
			}

			foreach (KeyValuePair<SpiritSlot, string> equippedSpirit in m_characterSetup.m_EquippedSpirits)
			{
				InventoryData spirit = m_characterSetup.m_FullInventory.Find(inventoryData => inventoryData.Id == equippedSpirit.Value);
				PassiveSkillBalancingData passiveSkill;
				if (spirit == null || !m_balancing.TryGetBalancingData(m_balancing.DatabaseIdToNameId(spirit.Name), out passiveSkill) || string.IsNullOrEmpty(passiveSkill.BonusAttribute))
				{
					m_logger.Warn(GetType(), "No spirit bonus for equipped spirit " + equippedSpirit.Value);
					continue;
				}
				AddAttributeModifierSet(new Dictionary<string, float> { { passiveSkill.BonusAttribute, passiveSkill.BonusPerLevel * spirit.Value } }, equippedSpirit.Key + "Spirit");
			}
		}

		private float GetGlobalValue(string nameId)
		{
			GlobalBalancingData globalBalancingData;
			return m_balancing.TryGetBalancingData(nameId, out globalBalancingData) ? globalBalancingData.NumberValue : 0f;
		}

		private UnitStatsAttribute GetAttribute(string attributeName)
		{
			PropertyInfo property = GetType().GetProperty(attributeName);
			return property != null && property.PropertyType == typeof(UnitStatsAttribute) ? (UnitStatsAttribute)property.GetValue(this) : null;
		}

		private IEnumerable<PropertyInfo> GetAttributeProperties()
		{
			foreach (PropertyInfo property in GetType().GetProperties())
			{
				if (property.PropertyType == typeof(UnitStatsAttribute))
				{
					yield return property;
				}
			}
		}
	}
}
