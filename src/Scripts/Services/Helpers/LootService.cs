using System;
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;

public class LootService
{
	public LootBalancingData GetLootFromChest(string chestId, CharacterData characterData, List<InventoryData> inventory, int minLevel = -1, int maxLevel = -1, Dictionary<string, float> lootModifier = null)
	{
		ChestBalancingData chestBalancingData;
		if (string.IsNullOrEmpty(chestId) || !DIContainer.BalancingProvider.TryGetBalancingData(chestId, out chestBalancingData) || chestBalancingData.ChestContent == null)
		{
			return null;
		}
		int level = characterData != null ? characterData.Level : 0;
		if (minLevel >= 0)
		{
			level = Math.Max(level, minLevel);
		}
		if (maxLevel >= 0)
		{
			level = Math.Min(level, maxLevel);
		}
		LootBalancingData chosenLoot = null;
		int totalWeight = 0;
		foreach (KeyValuePair<string, int> content in chestBalancingData.ChestContent)
		{
			LootBalancingData lootBalancingData;
			if (content.Value <= 0 || !DIContainer.BalancingProvider.TryGetBalancingData(content.Key, out lootBalancingData))
			{
				continue;
			}
			if (!IsLootAvailable(lootBalancingData, characterData, inventory, level))
			{
				continue;
			}
			totalWeight += content.Value;
			if (UnityEngine.Random.Range(0, totalWeight) < content.Value)
			{
				chosenLoot = lootBalancingData;
			}
		}
		return ApplyLootModifier(chosenLoot, lootModifier);
	}

	public List<LootBalancingData> GetLootFromChests(List<string> chestIds, CharacterData characterData, List<InventoryData> inventory, int minLevel = -1, int maxLevel = -1, Dictionary<string, float> lootModifier = null)
	{
		List<LootBalancingData> lootList = new List<LootBalancingData>();
		if (chestIds == null)
		{
			return lootList;
		}
		foreach (string chestId in chestIds)
		{
			LootBalancingData loot = GetLootFromChest(chestId, characterData, inventory, minLevel, maxLevel, lootModifier);
			if (loot != null)
			{
				lootList.Add(loot);
			}
		}
		return lootList;
	}

	public InventoryData GetInventoryDataFromLootBalancingData(LootBalancingData lootBalancingData, int amountFactor = 1, string nameId = null)
	{
		if (lootBalancingData == null)
		{
			return null;
		}
		string contentName = string.IsNullOrEmpty(nameId) ? lootBalancingData.ContentName : nameId;
		return DIContainer.Inventory.CreateInventoryData(lootBalancingData.InventorySubType, contentName, lootBalancingData.Value * amountFactor);
	}

	public List<InventoryData> GetInventoryDataFromLootBalancingData(List<LootBalancingData> lootBalancingDataList, int amountFactor)
	{
		List<InventoryData> inventory = new List<InventoryData>();
		if (lootBalancingDataList == null)
		{
			return inventory;
		}
		foreach (LootBalancingData lootBalancingData in lootBalancingDataList)
		{
			InventoryData inventoryData = GetInventoryDataFromLootBalancingData(lootBalancingData, amountFactor);
			if (inventoryData != null)
			{
				inventory.Add(inventoryData);
			}
		}
		return inventory;
	}

	public KeyValuePair<IItemBalancingData, string> GetContentFromLootBalancingData(LootBalancingData lootBalancingData)
	{
		if (lootBalancingData == null || string.IsNullOrEmpty(lootBalancingData.ContentName))
		{
			return new KeyValuePair<IItemBalancingData, string>();
		}
		InventoryType inventoryType = DIContainer.InventoryHelper.GetInventoryTypeFromInventorySubType(lootBalancingData.InventorySubType);
		IItemBalancingData itemBalancingData = DIContainer.Inventory.GetItemBalancingData(inventoryType, lootBalancingData.ContentName);
		if (itemBalancingData == null)
		{
			return new KeyValuePair<IItemBalancingData, string>();
		}
		return new KeyValuePair<IItemBalancingData, string>(itemBalancingData, lootBalancingData.ContentName);
	}

	private bool IsLootAvailable(LootBalancingData lootBalancingData, CharacterData characterData, List<InventoryData> inventory, int level)
	{
		if (lootBalancingData.Requirement == null)
		{
			return true;
		}
		foreach (Requirement requirement in lootBalancingData.Requirement)
		{
			if (!DIContainer.RequirementService.IsRequirementFulfilled(requirement, characterData, inventory, level))
			{
				return false;
			}
		}
		return true;
	}

	private LootBalancingData ApplyLootModifier(LootBalancingData lootBalancingData, Dictionary<string, float> lootModifier)
	{
		float factor;
		if (lootBalancingData == null || lootModifier == null || !lootModifier.TryGetValue(lootBalancingData.NameId, out factor))
		{
			return lootBalancingData;
		}
		return new LootBalancingData
		{
			NameId = lootBalancingData.NameId,
			InventorySubType = lootBalancingData.InventorySubType,
			ContentName = lootBalancingData.ContentName,
			Value = (int)Math.Round(lootBalancingData.Value * factor),
			Span = lootBalancingData.Span,
			Requirement = lootBalancingData.Requirement,
			ShopPrice = lootBalancingData.ShopPrice
		};
	}
}
