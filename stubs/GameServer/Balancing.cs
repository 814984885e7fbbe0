// Game server stand-in: the balancing data of src/Data/Balancing as the server reads it (lists by type, names to database ids, loot to items).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;

namespace GameServerStub
{
	public class Balancing
	{
		private readonly Dictionary<string, int> m_databaseIds = new Dictionary<string, int>();

		public Balancing(string balancingDir)
		{
			AllBalancingData = new Dictionary<string, string>();
			foreach (string file in Directory.Exists(balancingDir) ? Directory.GetFiles(balancingDir, "*.json").OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>())
			{
				AllBalancingData[Path.GetFileNameWithoutExtension(file)] = File.ReadAllText(file);
			}
			foreach (NamesBalancingData name in All<NamesBalancingData>())
			{
				m_databaseIds[name.NameId] = name.DatabaseId;
			}
		}

		public Dictionary<string, string> AllBalancingData { get; private set; }

		public List<T> All<T>() where T : class, IBalancingData
		{
			string json;
			return AllBalancingData.TryGetValue(typeof(T).Name, out json) ? JsonConvert.DeserializeObject<List<T>>(json) ?? new List<T>() : new List<T>();
		}

		public T Get<T>(string nameId) where T : class, IBalancingData
		{
			T data = All<T>().FirstOrDefault(b => b.NameId == nameId);
			if (data == null)
			{
				throw new InvalidDataException(typeof(T).Name + " '" + nameId + "' is not in the balancing data");
			}
			return data;
		}

		public bool Has<T>(string nameId) where T : class, IBalancingData
		{
			return All<T>().Any(b => b.NameId == nameId);
		}

		public int DatabaseId(string nameId)
		{
			int id;
			if (nameId == null || !m_databaseIds.TryGetValue(nameId, out id))
			{
				throw new InvalidDataException("NamesBalancingData has no '" + nameId + "'");
			}
			return id;
		}

		public string NameOf(int databaseId)
		{
			foreach (KeyValuePair<string, int> name in m_databaseIds)
			{
				if (name.Value == databaseId)
				{
					return name.Key;
				}
			}
			throw new InvalidDataException("NamesBalancingData has no database id " + databaseId);
		}

		public bool IsName(int databaseId)
		{
			return m_databaseIds.ContainsValue(databaseId);
		}

		public InventoryData Item(string nameId, InventorySubType subtype, int value)
		{
			return new InventoryData { Name = DatabaseId(nameId), Type = (int)TypeOf(subtype), Subtype = (int)subtype, Value = value };
		}

		public int WeaponSkill(int weaponName)
		{
			// a new weapon carries its class's weapon skill: the SkillHero<Class> skill of MainHand_<Class>_… whose impact is a weapon skill
			string heroClass = NameOf(weaponName).Split('_')[1];
			HashSet<string> impacts = new HashSet<string>(All<SkillImpactBalancingData>().Where(i => i.SkillType == SkillType.WeaponSkill).Select(i => i.NameId));
			SkillBalancingData skill = All<SkillBalancingData>().FirstOrDefault(s => s.NameId.StartsWith("SkillHero" + heroClass) && s.EnemyImpact.Any(impacts.Contains) && m_databaseIds.ContainsKey(s.NameId));
			return skill != null ? m_databaseIds[skill.NameId] : 0;
		}

		public InventoryData Loot(string lootNameId)
		{
			LootBalancingData loot = Get<LootBalancingData>(lootNameId);
			return Item(loot.ContentName, loot.InventorySubType, loot.Value);
		}

		public List<InventoryData> Loots(IEnumerable<string> lootNameIds)
		{
			return (lootNameIds ?? Enumerable.Empty<string>()).Where(l => !string.IsNullOrEmpty(l)).Select(Loot).ToList();
		}

		public static InventoryType TypeOf(InventorySubType subtype)
		{
			switch (subtype)
			{
				case InventorySubType.MainHand:
				case InventorySubType.OffHand:
					return InventoryType.Hands;
				case InventorySubType.Helmet:
				case InventorySubType.Chest:
				case InventorySubType.Shoes:
				case InventorySubType.Cape:
					return InventoryType.Armor;
				case InventorySubType.Ring:
				case InventorySubType.Necklace:
					return InventoryType.Jewelry;
				case InventorySubType.Potion:
				case InventorySubType.Scroll:
				case InventorySubType.EnhancerOrb:
					return InventoryType.Consumable;
				case InventorySubType.ActiveSkill:
				case InventorySubType.PassiveSkill:
					return InventoryType.Skill;
				case InventorySubType.PassiveSpirit:
					return InventoryType.Spirit;
				case InventorySubType.Blueprint:
				case InventorySubType.Material_Ingredient:
				case InventorySubType.Resource_Blueprint:
					return InventoryType.Resources;
				case InventorySubType.StaminaGain:
				case InventorySubType.SkillGain:
					return InventoryType.Timer;
				default:
					return InventoryType.Currency;
			}
		}
	}
}
