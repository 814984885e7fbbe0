// Game server stand-in: builds what the server sells and hands out from the balancing data, and checks the seed against it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;

namespace GameServerStub
{
	public static class Catalog
	{
		public static void Fill(Seed seed, Balancing balancing)
		{
			foreach (string currency in seed.Currencies.Values)
			{
				balancing.DatabaseId(currency);
			}
			HashSet<string> purchasable = new HashSet<string>(balancing.All<PurchasableUnitBalancingData>().Select(p => p.NameId));
			seed.ShopOffers = balancing.All<ShopOfferBalancingData>().ToDictionary(o => o.NameId, o => new CatalogEntry
			{
				CostType = purchasable.Contains(o.NameId) ? InventorySubType.RealMoney : o.Price.Key,
				Cost = o.Price.Key == InventorySubType.None && !purchasable.Contains(o.NameId) ? 0 : (int)Math.Ceiling(o.Price.Value),
				Loot = (o.OfferChests ?? new List<string>()).Concat(new[] { o.CurrencyOfferContent }).FirstOrDefault(l => !string.IsNullOrEmpty(l)),
				Items = balancing.Loots((o.OfferChests ?? new List<string>()).Concat(new[] { o.CurrencyOfferContent }))
			});
			seed.Gachas = balancing.All<GachaBalancingData>().ToDictionary(g => g.NameId, g => new CatalogEntry
			{
				CostType = g.Cost != null && g.Cost.Count > 0 ? g.Cost.First().Key : InventorySubType.None,
				Cost = g.Cost != null && g.Cost.Count > 0 ? g.Cost.First().Value : 0,
				Items = balancing.Loots(Pool(seed, g.NameId))
			});
			seed.Stages = balancing.All<StageBalancingData>().ToDictionary(s => s.NameId, s => new CatalogEntry
			{
				CostType = InventorySubType.Stamina,
				Cost = s.StaminaCost,
				Items = balancing.Loots(s.FixedChest),
				Chances = s.VariableChest ?? new Dictionary<string, int>()
			});
			foreach (string loot in seed.Stages.Values.SelectMany(s => s.Chances.Keys))
			{
				balancing.Loot(loot);
			}
			seed.Expeditions = balancing.All<ExpeditionBalancingData>().ToDictionary(e => e.NameId, e => new CatalogEntry
			{
				CostType = InventorySubType.None,
				Duration = (int)e.Duration,
				UpdateFrequency = (int)e.UpdateFrequency,
				Items = balancing.Loots(Pool(seed, e.NameId))
			});
			seed.Missions = balancing.All<MissionBalancingData>().ToDictionary(m => m.NameId, m => new CatalogEntry { Items = balancing.Loots(new[] { m.RewardChestId }) });
			seed.PvpRewards = balancing.All<PvpRewardBalancingData>().ToDictionary(p => p.NameId, p => new CatalogEntry
			{
				Points = int.TryParse(p.NameId, out int points) ? points : 0,
				Items = new[]
				{
					Currency(seed, balancing, InventorySubType.Gold, p.GoldReward),
					Currency(seed, balancing, InventorySubType.HonorTokens, p.HonorTokenReward),
					Currency(seed, balancing, p.AdditionalReward.Key, p.AdditionalReward.Value)
				}.Where(i => i != null).ToList()
			});
			DailyLoginRewardBalancingData daily = balancing.Get<DailyLoginRewardBalancingData>(seed.DailyLoginRewards.NameId);
			seed.DailyRewards = daily.RewardNameId.Select(r => new CatalogEntry { Items = balancing.Loots(new[] { balancing.Get<DailyRewardLootBalancingData>(r).LootNameId }) }).ToList();
			seed.DailyLoginRewards.StartDay = seed.DailyLoginRewards.StartDay > 0 ? seed.DailyLoginRewards.StartDay : AccountState.Now / 86400 * 86400;
			seed.DailyLoginRewards.Days = seed.DailyLoginRewards.Days ?? new Dictionary<string, DailyLoginRewardDayData>();
			for (int day = 0; day < seed.DailyRewards.Count; day++)
			{
				if (!seed.DailyLoginRewards.Days.ContainsKey(day.ToString()))
				{
					seed.DailyLoginRewards.Days[day.ToString()] = new DailyLoginRewardDayData();
				}
			}
			seed.SellValues = balancing.All<EquipmentBalancingData>().Select(e => new KeyValuePair<string, int>(e.NameId, e.SellValue))
				.Concat(balancing.All<ConsumablesBalancingData>().Select(c => new KeyValuePair<string, int>(c.NameId, c.SellValue)))
				.ToDictionary(i => balancing.DatabaseId(i.Key), i => i.Value);
			seed.Evolutions = balancing.All<EquipmentBalancingData>().Where(e => !string.IsNullOrEmpty(e.EvolveInto)).ToDictionary(e => balancing.DatabaseId(e.NameId), e => balancing.DatabaseId(e.EvolveInto));
			seed.Forge = balancing.All<BlueprintBalancingData>().ToDictionary(b => balancing.DatabaseId(b.NameId), b => new CatalogEntry
			{
				CostType = InventorySubType.Gold,
				Cost = b.GoldCost,
				Items = balancing.Loots(balancing.All<LootBalancingData>().Where(l => l.ContentName == b.Product).Select(l => l.NameId).Take(1))
			});
			seed.Vip.RefillStaminaTimestamp = seed.Vip.RefillStaminaTimestamp ?? new List<long>();
			seed.Vip.RefreshSkillPointsTimestamp = seed.Vip.RefreshSkillPointsTimestamp ?? new List<long>();
			seed.Vip.ResetLimitedTriesVeteranTimestamp = seed.Vip.ResetLimitedTriesVeteranTimestamp ?? new List<long>();
			seed.Vip.ResetLimitedTriesEliteTimestamp = seed.Vip.ResetLimitedTriesEliteTimestamp ?? new List<long>();
			seed.Social = seed.Social ?? new SocialRequestsData();
			seed.PurchaseEvents = seed.PurchaseEvents ?? new Dictionary<string, PurchaseEventData>();
			seed.SpecialOffers = seed.SpecialOffers ?? new Dictionary<string, SpecialOfferData>();
			foreach (CharacterData character in seed.Characters)
			{
				Complete(character, balancing);
				foreach (string mission in character.ActiveMissions.Keys)
				{
					balancing.Get<MissionBalancingData>(mission);
				}
			}
			foreach (CharacterBundleData bundle in (seed.Friends ?? new List<FriendBundleData>()).Concat(seed.OtherPlayers ?? new List<FriendBundleData>()).Select(f => f.CharacterBundle).Concat(seed.PvpEnemies))
			{
				Complete(bundle.Character, balancing);
				bundle.InventoryBlob = AccountState.Blob(bundle.Character.Inventory);
			}
			foreach (MessageData message in seed.Messages)
			{
				Check(AccountState.Items(message.Attach), balancing, "message '" + message.MessageId + "'");
			}
		}

		public static InventoryData Currency(Seed seed, Balancing balancing, InventorySubType currency, int amount)
		{
			string name;
			if (amount <= 0 || !seed.Currencies.TryGetValue(currency, out name))
			{
				return null;
			}
			return balancing.Item(name, currency, amount);
		}

		private static List<string> Pool(Seed seed, string nameId)
		{
			List<string> pool;
			return seed.Pools != null && seed.Pools.TryGetValue(nameId, out pool) ? pool : new List<string>();
		}

		private static void Complete(CharacterData c, Balancing balancing)
		{
			c.Inventory = c.Inventory ?? new List<InventoryData>();
			Check(c.Inventory, balancing, "character '" + c.CharacterId + "'");
			c.EquippedItems = c.EquippedItems ?? new Dictionary<InventorySubType, string>();
			c.EquippedSkills = c.EquippedSkills ?? new Dictionary<SkillSlot, string>();
			c.EquippedSpirits = c.EquippedSpirits ?? new Dictionary<SpiritSlot, string>();
			foreach (string id in c.EquippedItems.Values.Concat(c.EquippedSkills.Values).Concat(c.EquippedSpirits.Values))
			{
				AccountState.Find(c.Inventory, i => i.Id == id, "equipped item '" + id + "' of character '" + c.CharacterId + "'");
			}
			c.ActiveMissions = c.ActiveMissions ?? new Dictionary<string, MissionData>();
			c.ProgressIdentsConfirmed = c.ProgressIdentsConfirmed ?? new List<string>();
			c.ProgressIdentsUnconfirmed = c.ProgressIdentsUnconfirmed ?? new List<string>();
			c.Timers = c.Timers ?? new Dictionary<TimerType, long>();
			foreach (TimerType timer in Enum.GetValues(typeof(TimerType)))
			{
				if (!c.Timers.ContainsKey(timer))
				{
					c.Timers[timer] = c.CreationTime;
				}
			}
			c.UnlockedFeatures = c.UnlockedFeatures ?? balancing.All<UserProgressBalancingData>()
				.Where(p => int.TryParse(p.NameId, out int level) && level <= c.Level)
				.SelectMany(p => p.UnlockedFeatures ?? new List<FeatureType>()).Distinct().ToList();
			CharacterStatsData s = c.CharacterStatsData = c.CharacterStatsData ?? new CharacterStatsData();
			s.MapProgress = s.MapProgress ?? new Dictionary<string, StageStatsData>();
			s.BoughtShopOffer = s.BoughtShopOffer ?? new Dictionary<string, KeyValuePair<int, long>>();
			s.OpenedGachaChestType = s.OpenedGachaChestType ?? new Dictionary<int, int>();
			s.OpenedGacha = s.OpenedGacha ?? new Dictionary<string, int>();
			s.DungeonChancesUsedToday = s.DungeonChancesUsedToday ?? new Dictionary<string, int>();
			s.PvpRewardsClaimed = s.PvpRewardsClaimed ?? new List<string>();
			s.UpsightMilestones = s.UpsightMilestones ?? new List<string>();
			s.LastStoryStepFinished = s.LastStoryStepFinished ?? string.Empty;
		}

		private static void Check(IEnumerable<InventoryData> items, Balancing balancing, string owner)
		{
			foreach (InventoryData item in items)
			{
				if (!balancing.IsName(item.Name) || item.Type != (int)Balancing.TypeOf((InventorySubType)item.Subtype))
				{
					throw new InvalidDataException("seed item '" + item.Id + "' of " + owner + " has a name or type the balancing data does not define");
				}
			}
		}
	}
}
