using System;
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using SAC.Shared.Services;

public class InventoryHelper
{
	private const int DefaultLevelsPerRarity = 10;
	private const int DefaultMaxEnhancementLevel = 40;
	private const float DefaultFusionXpPerLevel = 10f;
	private const float DefaultFusionXpPerMaterial = 20f;
	private const float DefaultEnhancerOrbFusionXp = 100f;
	private const float DefaultSameSubtypeBonusFactor = 1.5f;
	private const float DefaultEnhancementCostPerXp = 1f;

	public InventoryType GetInventoryTypeFromInventorySubType(InventorySubType inventorySubType)
	{
		switch (inventorySubType)
		{
			case InventorySubType.MainHand:
			case InventorySubType.OffHand:
			case InventorySubType.EQUIPMENT_WEAPON:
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
			case InventorySubType.CONSUMABLE_INGAME_ITEM:
			case InventorySubType.CONSUMABLE_GACHA:
				return InventoryType.Consumable;
			case InventorySubType.ActiveSkill:
			case InventorySubType.PassiveSkill:
			case InventorySubType.PLAYERSKILL_ACTIVESKILL:
			case InventorySubType.PLAYERSKILL_PASSIVESKILL:
			case InventorySubType.SkillLockedSkill:
				return InventoryType.Skill;
			case InventorySubType.PassiveSpirit:
			case InventorySubType.SpiritSpeed:
			case InventorySubType.SpiritSpeedII:
			case InventorySubType.SpiritSpeedIII:
			case InventorySubType.SpiritStrength:
			case InventorySubType.SpiritStrengthII:
			case InventorySubType.SpiritStrengthIII:
			case InventorySubType.SpiritWillpower:
			case InventorySubType.SpiritWillpowerII:
			case InventorySubType.SpiritWillpowerIII:
			case InventorySubType.SpiritVitality:
			case InventorySubType.SpiritVitalityII:
			case InventorySubType.SpiritVitalityIII:
				return InventoryType.Spirit;
			case InventorySubType.Blueprint:
			case InventorySubType.BLUEPRINT_QUEST:
			case InventorySubType.Resource_Blueprint:
			case InventorySubType.Material_Ingredient:
			case InventorySubType.ITEM_PIECE:
			case InventorySubType.ITEM_PIECE_CHANCE:
			case InventorySubType.Mythstone:
				return InventoryType.Resources;
			case InventorySubType.Coins:
			case InventorySubType.Ruby:
			case InventorySubType.Stamina:
			case InventorySubType.Gold:
			case InventorySubType.SkillPoint:
			case InventorySubType.SkillPoints:
			case InventorySubType.SpiritDust:
			case InventorySubType.Gemstone:
			case InventorySubType.SoftCurrency:
			case InventorySubType.PremiumCurrency:
			case InventorySubType.Experience:
			case InventorySubType.ChampionExperience:
			case InventorySubType.InventorySlot:
			case InventorySubType.HonorTokens:
			case InventorySubType.HonorPoints:
			case InventorySubType.Diamond:
			case InventorySubType.RealMoney:
			case InventorySubType.StageStamina:
			case InventorySubType.CharacterXp:
			case InventorySubType.CharacterReputation:
			case InventorySubType.BlitzbattleTicket:
			case InventorySubType.AdventureTokens:
				return InventoryType.Currency;
		}
		if (IsSpiritSoul(inventorySubType))
		{
			return InventoryType.Resources;
		}
		string name = inventorySubType.ToString();
		if (name.StartsWith("CURRENCY_") || name.EndsWith("Currency") || name.StartsWith("key_") || name.StartsWith("Key"))
		{
			return InventoryType.Currency;
		}
		return InventoryType.CustomTypes;
	}

	public bool IsSpiritSoul(InventorySubType inventorySubType)
	{
		string name = inventorySubType.ToString();
		return name.StartsWith("SOUL_") || name.StartsWith("SPIRIT_SOUL_") || (name.StartsWith("Spirit") && name.EndsWith("Soulstone"));
	}

	public string GetSpiritNameFromSpiritSoul(string spiritSoulName)
	{
		if (string.IsNullOrEmpty(spiritSoulName))
		{
			return string.Empty;
		}
		return spiritSoulName.Replace("SpiritSoul", "Spirit");
	}

	public int GetMaxEnhancableLevel(int rarity)
	{
		int levelsPerRarity = (int)GetGlobalNumber("EnhancementLevelsPerRarity", DefaultLevelsPerRarity);
		int maxLevel = (int)GetGlobalNumber("EnhancementMaxLevel", DefaultMaxEnhancementLevel);
		return Math.Min(levelsPerRarity * Math.Max(rarity - 1, 0), maxLevel);
	}

	public bool IsItemEnhancable(int inventoryType, int rarity, int level)
	{
		InventoryData inventoryData = new InventoryData { Type = inventoryType };
		return (inventoryData.IsEquipment() || inventoryType == (int)InventoryType.Hands || inventoryType == (int)InventoryType.Armor || inventoryType == (int)InventoryType.Jewelry)
			&& level < GetMaxEnhancableLevel(rarity);
	}

	public bool IsItemEvolvable(int rarity, int maxRarity, int level)
	{
		return rarity < maxRarity && level >= GetMaxEnhancableLevel(rarity);
	}

	public int GetFusionXpCostForItem(int level, int tier, SacBalancingDataService balancingDataService)
	{
		float xpPerLevel = GetGlobalNumber(balancingDataService, "FusionXpPerLevel", DefaultFusionXpPerLevel);
		int clampedLevel = Math.Max(level, 0);
		return (int)(xpPerLevel * Math.Max(tier, 1) * clampedLevel * (clampedLevel + 1) / 2);
	}

	public bool CalculateEnhancementCost(InventoryData itemToUpgrade, SacBalancingDataService balancingDataService, List<InventoryData> materials, ref int cost, ref int newFusionXp, ref int levelUps, ref Dictionary<InventoryData, float> bonusFactors)
	{
		EquipmentBalancingData itemBalancingData;
		if (itemToUpgrade == null || materials == null || !balancingDataService.TryGetBalancingData(balancingDataService.DatabaseIdToNameId(itemToUpgrade.Name), out itemBalancingData))
		{
			return false;
		}
		if (bonusFactors == null)
		{
			bonusFactors = new Dictionary<InventoryData, float>();
		}
		float gainedXp = 0f;
		foreach (InventoryData material in materials)
		{
			float materialXp;
			if (material.Subtype == (int)InventorySubType.EnhancerOrb)
			{
				materialXp = GetGlobalNumber(balancingDataService, "EnhancerOrbFusionXp", DefaultEnhancerOrbFusionXp);
			}
			else
			{
				EquipmentBalancingData materialBalancingData;
				if (!balancingDataService.TryGetBalancingData(balancingDataService.DatabaseIdToNameId(material.Name), out materialBalancingData))
				{
					return false;
				}
				materialXp = GetGlobalNumber(balancingDataService, "FusionXpPerMaterial", DefaultFusionXpPerMaterial) * (materialBalancingData.Rarity + 1) * Math.Max(materialBalancingData.Tier, 1) + material.FusionXp;
			}
			float bonusFactor = material.Subtype == itemToUpgrade.Subtype ? GetGlobalNumber(balancingDataService, "EnhancementSameTypeBonusFactor", DefaultSameSubtypeBonusFactor) : 1f;
			bonusFactors[material] = bonusFactor;
			gainedXp += materialXp * bonusFactor;
		}
		newFusionXp = itemToUpgrade.FusionXp + (int)gainedXp;
		cost = (int)Math.Ceiling(gainedXp * GetGlobalNumber(balancingDataService, "EnhancementCostPerXp", DefaultEnhancementCostPerXp));
		int maxLevel = GetMaxEnhancableLevel(itemBalancingData.Rarity);
		int reachedLevel = itemToUpgrade.Value;
		while (reachedLevel < maxLevel && GetFusionXpCostForItem(reachedLevel + 1, itemBalancingData.Tier, balancingDataService) <= newFusionXp)
		{
			reachedLevel++;
		}
		levelUps = reachedLevel - itemToUpgrade.Value;
		return true;
	}

	public bool CanItemBePutOnAStack(List<InventoryData> inventory, InventoryData itemToAdd)
	{
		if (inventory == null || itemToAdd == null || !itemToAdd.IsStackable())
		{
			return false;
		}
		return inventory.Exists(inventoryData => inventoryData.Name == itemToAdd.Name && inventoryData.Subtype == itemToAdd.Subtype);
	}

	public int GetMasteryFromInventory(List<InventoryData> inventory)
	{
		int mastery = 0;
		if (inventory == null)
		{
			return mastery;
		}
		foreach (InventoryData inventoryData in inventory)
		{
			InventoryType inventoryType = (InventoryType)inventoryData.Type;
			if (inventoryType == InventoryType.Skill || inventoryType == InventoryType.Spirit)
			{
				mastery += inventoryData.Value;
			}
		}
		return mastery;
	}

	public Dictionary<InventorySubType, InventoryData> GetEquippedItemsAsInventoryData(CharacterData characterData, List<InventoryData> inventory)
	{
		Dictionary<InventorySubType, InventoryData> equippedItems = new Dictionary<InventorySubType, InventoryData>();
		if (characterData == null || characterData.EquippedItems == null || inventory == null)
		{
			return equippedItems;
		}
		foreach (KeyValuePair<InventorySubType, string> equippedItem in characterData.EquippedItems)
		{
			InventoryData inventoryData = inventory.Find(item => item.Id == equippedItem.Value);
			if (inventoryData != null)
			{
				equippedItems[equippedItem.Key] = inventoryData;
			}
		}
		return equippedItems;
	}

	public Dictionary<SpiritSlot, InventoryData> GetEquippedSpiritsAsInventoryData(CharacterData characterData, List<InventoryData> inventory)
	{
		Dictionary<SpiritSlot, InventoryData> equippedSpirits = new Dictionary<SpiritSlot, InventoryData>();
		if (characterData == null || characterData.EquippedSpirits == null || inventory == null)
		{
			return equippedSpirits;
		}
		foreach (KeyValuePair<SpiritSlot, string> equippedSpirit in characterData.EquippedSpirits)
		{
			InventoryData inventoryData = inventory.Find(item => item.Id == equippedSpirit.Value);
			if (inventoryData != null)
			{
				equippedSpirits[equippedSpirit.Key] = inventoryData;
			}
		}
		return equippedSpirits;
	}

	private float GetGlobalNumber(string nameId, float defaultValue)
	{
		return GetGlobalNumber(DIContainer.BalancingProvider, nameId, defaultValue);
	}

	private float GetGlobalNumber(SacBalancingDataService balancingDataService, string nameId, float defaultValue)
	{
		GlobalBalancingData globalBalancingData;
		if (balancingDataService != null && balancingDataService.TryGetBalancingData(nameId, out globalBalancingData))
		{
			return globalBalancingData.NumberValue;
		}
		return defaultValue;
	}
}
