// Game server stand-in: what each endpoint that SacWebClient registers does, in the plainest way.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using SAC.Shared.DTO.Account;
using SAC.Shared.DTO.Character;
using SAC.Shared.DTO.Expedition;
using SAC.Shared.DTO.Friend;
using SAC.Shared.DTO.Leaderboard;
using SAC.Shared.DTO.Player;
using SAC.Shared.DTO.Shop;
using SAC.Shared.DTO.Story;
using SAC.Shared.Enums;
using SAC.Shared.Models;

namespace GameServerStub
{
	public class Endpoints
	{
		private readonly Dictionary<string, KeyValuePair<Type, Func<BaseRequestDTO, BaseResponseDTO>>> m_handlers = new Dictionary<string, KeyValuePair<Type, Func<BaseRequestDTO, BaseResponseDTO>>>();
		private static readonly InventorySubType[] s_paidCurrencies = { InventorySubType.Diamond, InventorySubType.CURRENCY_DIAMOND, InventorySubType.PremiumCurrency };
		private readonly AccountState m_state;
		private readonly Random m_random = new Random();
		private string m_battleStage;
		private CharacterData m_battleCharacter;
		private List<InventoryData> m_battleLoot;
		private List<FriendBundleData> m_battleAllies;
		private int m_battleExperience;
		private CharacterBundleData m_pvpEnemy;
		private readonly Dictionary<string, KeyValuePair<int, long>> m_pvpRerollsSeen = new Dictionary<string, KeyValuePair<int, long>>();
		private readonly Dictionary<string, int> m_pvpFirstEnemy = new Dictionary<string, int>();

		public Endpoints(AccountState state, Func<AssetInfoResponseDTO> listAssets)
		{
			m_state = state;
			Seed d = state.Data;
			On<PingRequestDTO>("ping", r => new PingResponseDTO());
			On<MaintenanceCheckRequestDTO>("maintenance", r => new MaintenanceCheckResponseDTO { MaintenanceStatus = false });
			On<AssetInfoRequestDTO>("assets/list", r => listAssets());
			On<AccountRequestDto>("account", Login);
			On<LinkAccountRequestDto>("account/link", r =>
			{
				d.Account.FacebookId = r.FacebookId != 0 ? r.FacebookId : d.Account.FacebookId;
				d.Account.TwitterId = r.TwitterId != 0 ? r.TwitterId : d.Account.TwitterId;
				d.Account.GamecenterId = r.GamecenterId ?? d.Account.GamecenterId;
				d.Account.GooglePlayId = r.GooglePlayId ?? d.Account.GooglePlayId;
				d.Account.PublisherId = r.PublisherId ?? d.Account.PublisherId;
				return new LinkAccountResponseDto();
			});
			On<EquipCharacterRequestDTO>("character/equip", Equip);
			On<SkillUpgradeRequestDTO>("character/skillupgrades", r =>
			{
				CharacterData c = state.Character(r.CharacterId);
				foreach (KeyValuePair<string, int> upgrade in r.SkillsToUpgrade ?? new Dictionary<string, int>())
				{
					InventoryData skill = state.Item(c, upgrade.Key);
					PropertyInfo column = typeof(UpgradeCostBalancingData).GetProperty(skill.Subtype == (int)InventorySubType.PassiveSpirit ? state.Balancing.NameOf(skill.Name) : "ActiveSkills");
					for (int i = 0; i < upgrade.Value; i++, skill.Value++)
					{
						foreach (KeyValuePair<InventorySubType, int> cost in (Dictionary<InventorySubType, int>)column.GetValue(state.Balancing.Get<UpgradeCostBalancingData>((skill.Value + 1).ToString())))
						{
							state.Spend(c, cost.Key, cost.Value);
						}
					}
				}
				return new SkillUpgradeResponseDTO { Character = c, InventoryBlob = state.Blob(c) };
			});
			On<CharactersRequestDto>("characters", r => new CharactersResponseDto { Characters = Bundles(r.AccountAndCharacter) });
			On<SetStoryProgressRequestDto>("character/setstoryprogress", r =>
			{
				state.Character(r.CharacterId).CharacterStatsData.LastStoryStepFinished = r.LastStoryStepFinished;
				return new SetStoryProgressResponseDto();
			});
			On<UpsightMilestoneRequestDto>("character/upsightmilestone", r =>
			{
				state.Character(r.CharacterId).CharacterStatsData.UpsightMilestones.Add(r.MilestoneName);
				return new UpsightMilestoneResponseDto();
			});
			On<AddInventoryRequestDTO>("inventory/add", r =>
			{
				CharacterData c = state.Character(r.CharacterId);
				if (r.InventoryListToAdd != null && r.InventoryListToAdd.Exists(i => i.Value > 0 && s_paidCurrencies.Contains((InventorySubType)i.Subtype)))
				{
					throw AccountState.Wrong("paid currency is only had by a purchase");
				}
				state.Add(c, r.InventoryListToAdd);
				return new AddInventoryResponseDTO { Character = c, InventoryBlob = state.Blob(c) };
			});
			On<SellInventoryItemRequestDTO>("shop/sellinventoryitems", r =>
			{
				CharacterData c = state.Character(r.CharacterId);
				foreach (KeyValuePair<string, int> sale in r.InventoryItemsToSell ?? new Dictionary<string, int>())
				{
					int value;
					int name = state.Item(c, sale.Key).Name;
					state.Remove(c, sale.Key, sale.Value);
					state.Earn(c, InventorySubType.Gold, (d.SellValues.TryGetValue(name, out value) ? value : 1) * sale.Value);
				}
				return new SellInventoryItemResponseDTO { Character = c, InventoryBlob = state.Blob(c) };
			});
			On<BuyShopOfferRequestDTO>("shop/buyshopoffer", BuyShopOffer);
			On<GetShopOfferLootRequestDto>("shop/getshopofferloot", r =>
			{
				CharacterData c = state.Character(r.CharacterId);
				if (!string.IsNullOrEmpty(r.RestockShopCategoryId))
				{
					int restocks;
					d.Restocks.TryGetValue(r.RestockShopCategoryId, out restocks);
					ShopCategoryBalancingData category = state.Balancing.Get<ShopCategoryBalancingData>(r.RestockShopCategoryId);
					state.Spend(c, category.RestockPrice.Key, (int)(category.RestockPrice.Value + restocks * category.RestockPriceIncrease.Value));
					d.Restocks[r.RestockShopCategoryId] = restocks + 1;
					foreach (ShopOfferBalancingData offer in state.Balancing.All<ShopOfferBalancingData>().Where(o => o.CategoryId == r.RestockShopCategoryId))
					{
						c.CharacterStatsData.BoughtShopOffer.Remove(offer.NameId);
					}
				}
				return new GetShopOfferLootResponseDto
				{
					InventoryBlob = state.Blob(c),
					ShopOfferLoot = d.ShopOffers.Where(o => o.Value.Loot != null).ToDictionary(o => o.Key, o => o.Value.Loot),
					NumberOfRestocks = d.Restocks,
					Timers = c.Timers
				};
			});
			On<ClaimPurchaseEventRequestDto>("shop/claimpurchaseevent", r =>
			{
				CharacterData c = state.Character(r.CharacterId);
				PurchaseEventData purchaseEvent;
				if (r.PurchaseEventNameId == null || !d.PurchaseEvents.TryGetValue(r.PurchaseEventNameId, out purchaseEvent) || purchaseEvent.IsClaimed)
				{
					throw AccountState.Wrong("purchase event '" + r.PurchaseEventNameId + "' is not reached or already claimed");
				}
				purchaseEvent.IsClaimed = true;
				state.Add(c, state.Balancing.Loots(state.Balancing.Get<EventBalancingData>(r.PurchaseEventNameId).CurrencyRewards));
				return new ClaimPurchaseEventResponseDto { InventoryBlob = state.Blob(c), PurchaseEvents = d.PurchaseEvents };
			});
			On<InAppPurchaseRequestDto>("shop/iap", r =>
			{
				throw new GameServerException(RESTResultEnum.GeneralServerError, "app-store purchases are not paid on the stand-in", "popup_notification_txt_inapppurchase_failed");
			});
			On<ActivateSpecialOfferRequestDto>("shop/activatespecialoffer", r =>
			{
				state.Character(r.CharacterId);
				foreach (string offer in r.SpecialOfferNameIds ?? new List<string>())
				{
					if (!state.Balancing.Has<SpecialOfferBalancingData>(offer))
					{
						throw AccountState.Wrong("unknown special offer '" + offer + "'");
					}
					if (!d.SpecialOffers.ContainsKey(offer))
					{
						d.SpecialOffers[offer] = new SpecialOfferData { Character = r.CharacterId, OfferActivationTimeStamp = AccountState.Now };
					}
				}
				return new ActivateSpecialOfferResponseDto();
			});
			On<BattleStartRequestDTO>("battle/start", BattleStart);
			On<BattleEndRequestDTO>("battle/end", BattleEnd);
			On<GachaRequestDto>("gacha/use", Gacha);
			On<GetAllMissionsRequestDto>("mission/getall", r =>
			{
				state.Character(r.CharacterId);
				return new GetAllMissionsResponseDto();
			});
			On<MissionFinishedRequestDto>("mission/finished", MissionFinished);
			On<FetchMessagesRequestDTO>("message/getall", r =>
			{
				state.Character(r.CharacterId);
				return new FetchMessagesResponseDTO { Messages = d.Messages.Where(m => m.LifeTime > AccountState.Now).ToList() };
			});
			On<OpenMessagesRequestDTO>("message/open", r =>
			{
				CharacterData c = state.Character(r.CharacterId);
				foreach (string id in r.MessagesId ?? new string[0])
				{
					MessageData message = AccountState.Find(d.Messages, m => m.MessageId == id, "message '" + id + "'");
					if (!message.IsRead)
					{
						message.IsRead = true;
						state.Add(c, AccountState.Items(message.Attach));
					}
				}
				return new OpenMessagesResponseDTO { InventoryBlob = state.Blob(c) };
			});
			On<FusionEnhanceRequestDto>("fusion/enhance", r =>
			{
				CharacterData c = state.Character(r.CharacterId);
				InventoryData target = state.Item(c, r.ItemToEnhance);
				EquipmentBalancingData equipment = Equipment(target);
				float gained = 0;
				foreach (string id in r.FusionItems ?? new List<string>())
				{
					InventoryData material = state.Item(c, id);
					if (material == target)
					{
						throw AccountState.Wrong("an item cannot enhance itself");
					}
					float xp = material.Subtype == (int)InventorySubType.EnhancerOrb ? Global("EnhancerOrbFusionXp")
						: Global("FusionXpPerMaterial") * (Equipment(material).Rarity + 1) * Math.Max(Equipment(material).Tier, 1) + material.FusionXp;
					gained += xp * (material.Subtype == target.Subtype ? Global("EnhancementSameTypeBonusFactor") : 1f);
					state.Remove(c, id, material.IsStackable() ? 1 : material.Value);
				}
				state.Spend(c, InventorySubType.Gemstone, (int)Math.Ceiling(gained * Global("EnhancementCostPerXp")));
				target.FusionXp += (int)gained;
				int maxLevel = Math.Min((int)Global("EnhancementLevelsPerRarity") * Math.Max(equipment.Rarity - 1, 0), (int)Global("EnhancementMaxLevel"));
				while (target.Value < maxLevel && Global("FusionXpPerLevel") * Math.Max(equipment.Tier, 1) * (target.Value + 1) * (target.Value + 2) / 2 <= target.FusionXp)
				{
					target.Value++;
				}
				return new FusionEnhanceResponseDto { Character = c, InventoryBlob = state.Blob(c) };
			});
			On<FusionEvolveRequestDto>("fusion/evolve", r =>
			{
				CharacterData c = state.Character(r.CharacterId);
				InventoryData item = state.Item(c, r.ItemToEvolve);
				int next;
				if (!d.Evolutions.TryGetValue(item.Name, out next))
				{
					throw AccountState.Wrong("item '" + item.Id + "' cannot evolve");
				}
				EquipmentBalancingData equipment = Equipment(item);
				EvolutionBalancingData evolution = state.Balancing.Get<EvolutionBalancingData>("Tier" + equipment.Tier + "_" + ((ItemRarity)(equipment.Rarity + 1)).ToString().ToLower());
				state.Spend(c, InventorySubType.Gold, evolution.GoldCost);
				Take(c, Balancing.TypeOf((InventorySubType)item.Subtype) == InventoryType.Armor ? evolution.EvolveResourcesArmor
					: Balancing.TypeOf((InventorySubType)item.Subtype) == InventoryType.Jewelry ? evolution.EvolveResourcesJewelry : evolution.EvolveResourcesWeapon, 1);
				item.Name = next;
				item.FusionXp = 0;
				return new FusionEvolveResponseDto { Character = c, InventoryBlob = state.Blob(c) };
			});
			On<FusionForgeRequestDto>("fusion/forge", r =>
			{
				CharacterData c = state.Character(r.CharacterId);
				InventoryData blueprint = state.Item(c, r.BlueprintItemId);
				CatalogEntry recipe = AccountState.Entry(d.Forge, blueprint.Name, "blueprint");
				int amount = Math.Max(1, r.Amount);
				state.Spend(c, recipe.CostType, recipe.Cost * amount);
				Take(c, state.Balancing.Get<BlueprintBalancingData>(state.Balancing.NameOf(blueprint.Name)).NeededResources, amount);
				state.Remove(c, blueprint.Id, amount);
				state.Add(c, recipe.Items, amount);
				return new FusionForgeResponseDto { InventoryBlob = state.Blob(c) };
			});
			On<PvpRequestDto>("pvp/enemies", r =>
			{
				KeyValuePair<int, long> bought, seen;
				int first;
				state.Character(r.CharacterId).CharacterStatsData.BoughtShopOffer.TryGetValue("RerollPvPEnemies", out bought);
				m_pvpFirstEnemy.TryGetValue(r.CharacterId, out first);
				if (m_pvpRerollsSeen.TryGetValue(r.CharacterId, out seen) && !seen.Equals(bought))
				{
					first = m_pvpFirstEnemy[r.CharacterId] = (first + 3) % d.PvpEnemies.Count;
				}
				m_pvpRerollsSeen[r.CharacterId] = bought;
				List<CharacterBundleData> e = d.PvpEnemies.Skip(first).Take(3).OrderByDescending(b => b.Character.PvpRank).ToList();
				return new PvpResponseDto
				{
					Enemies = new List<PvpEnemyData>
					{
						new PvpEnemyData
						{
							LowerEnemy = Key(e[0]), HigherEnemy = Key(e[1]), HighestEnemy = Key(e[2]),
							LowerCharacterBundle = e[0], HigherCharacterBundle = e[1], HighestCharacterBundle = e[2]
						}
					}
				};
			});
			On<PvpStartRequestDto>("pvp/start", r =>
			{
				CharacterData c = state.Character(r.CharacterId);
				m_pvpEnemy = AccountState.Find(d.PvpEnemies, b => b.AccountId == r.EnemyAccountId && b.Character.CharacterId == r.EnemyCharacterId, "pvp enemy");
				c.CharacterStatsData.NumberOfPvpTriesToday++;
				return new PvpStartResponseDto();
			});
			On<PvpEndRequestDto>("pvp/end", PvpEnd);
			On<ClaimPvpRewardsRequestDto>("pvp/claim", r =>
			{
				CharacterData c = state.Character(r.CharacterId);
				CharacterStatsData stats = c.CharacterStatsData;
				foreach (string id in r.Rewards ?? new List<string>())
				{
					CatalogEntry reward = AccountState.Entry(d.PvpRewards, id, "pvp reward");
					if (stats.PvpRewardsClaimed.Contains(id) || stats.PvpRewardPoints < reward.Points)
					{
						throw AccountState.Wrong("pvp reward '" + id + "' is claimed or not reached");
					}
					stats.PvpRewardsClaimed.Add(id);
					state.Add(c, reward.Items);
				}
				return new ClaimPvpRewardsResponseDto { Character = c, InventoryBlob = state.Blob(c) };
			});
			On<PvpResultsRequestDto>("pvp/results", r =>
			{
				state.Character(r.CharacterId);
				return new PvpResultsResponseDto { PvpResults = d.PvpResults };
			});
			On<GetPvpRanksRequestDto>("pvp/ranks", r => new GetPvpRanksResponseDto { Ranks = Bundles(r.AccountAndCharacter).Select(b => Rank(b, b.Character.PvpRank)).ToList() });
			On<DailyLoginRewardsRequestDto>("dailyloginrewards", r => new DailyLoginRewardsResponseDto { DailyLoginRewards = d.DailyLoginRewards });
			On<ClaimDailyLoginRewardRequestDto>("dailyloginrewards/claim", r =>
			{
				Dictionary<string, DailyLoginRewardDayData> days = d.DailyLoginRewards.Days;
				int day = Enumerable.Range(0, d.DailyRewards.Count).FirstOrDefault(i => days[i.ToString()].ClaimTime == 0, -1);
				if (day < 0 || days.Values.Any(c => c.ClaimTime / 86400 == AccountState.Now / 86400))
				{
					throw AccountState.Wrong("today's login reward is already claimed or all are claimed");
				}
				days[day.ToString()].ClaimTime = AccountState.Now;
				d.Messages.Add(new MessageData { MessageId = "daily_" + day, Type = (int)MessageType.Gift, Sender = "dailyloginreward", SendTime = AccountState.Now, LifeTime = AccountState.Now + 7 * 86400, Attach = AccountState.Blob(d.DailyRewards[day].Items) });
				return new ClaimDailyLoginRewardResponseDto();
			});
			On<PlayerNameRequestDto>("player/name", r =>
			{
				if (string.IsNullOrWhiteSpace(r.PlayerName))
				{
					throw AccountState.Wrong("empty player name");
				}
				d.PlayerName = r.PlayerName.Trim();
				return new PlayerNameResponseDto();
			});
			On<TutorialTaskFinishedRequestDto>("player/tutorial", r =>
			{
				if (!d.TutorialProgress.Contains(r.FinishedTutorialTask))
				{
					d.TutorialProgress.Add(r.FinishedTutorialTask);
				}
				return new TutorialTaskFinishedResponseDto();
			});
			On<GetPlayerVipRequestDto>("player/vip", r => new GetPlayerVipResponseDto());
			On<ExpeditionStartRequestDto>("expedition/start", r =>
			{
				CharacterData c = state.Character(r.CharacterId);
				CharacterStatsData stats = c.CharacterStatsData;
				CatalogEntry expedition = AccountState.Entry(d.Expeditions, r.ExpeditionNameId, "expedition");
				if (stats.CurrentExpedition != null && stats.CurrentExpedition.Status != ExpeditionStatus.Claimed)
				{
					throw AccountState.Wrong("an expedition is still running");
				}
				state.Spend(c, expedition.CostType, expedition.Cost);
				stats.CurrentExpedition = new ExpeditionData { NameId = r.ExpeditionNameId, StartTime = AccountState.Now, Status = ExpeditionStatus.Started, Rewards = new List<InventoryData>() };
				return new ExpeditionStartResponseDto { CurrentExpedition = stats.CurrentExpedition };
			});
			On<ExpeditionUpdateRequestDto>("expedition/update", r => new ExpeditionUpdateResponseDto { CharacterData = UpdateExpedition(r.CharacterId) });
			On<ClaimExpeditionRequestDto>("expedition/claim", r =>
			{
				CharacterData c = UpdateExpedition(r.CharacterId);
				ExpeditionData expedition = c.CharacterStatsData.CurrentExpedition;
				if (expedition == null || expedition.Status == ExpeditionStatus.Claimed)
				{
					throw AccountState.Wrong("no expedition to claim");
				}
				expedition.Status = ExpeditionStatus.Claimed;
				state.Add(c, expedition.Rewards);
				return new ClaimExpeditionResponseDto { Character = c, InventoryBlob = state.Blob(c) };
			});
			On<LeaderboardTopRanksRequestDto>("leaderboard/topranks", TopRanks);
			On<InviteFriendRequestDto>("friend/add", r =>
			{
				FriendBundleData player = AccountState.Find(d.OtherPlayers, p => p.CharacterBundle.AccountId == r.FriendId || p.FacebookId.ToString() == r.FriendId, "player '" + r.FriendId + "'");
				player.FriendStatus = FriendStatus.OutgoingRequest;
				d.OtherPlayers.Remove(player);
				d.Friends.Add(player);
				return new InviteFriendResponseDto();
			});
			On<AcceptFriendRequestDto>("friend/accept", r =>
			{
				foreach (FriendBundleData friend in (r.Friends ?? new List<string>()).Select(state.Friend).ToList())
				{
					if (friend.FriendStatus != FriendStatus.IncomingRequest)
					{
						throw AccountState.Wrong("no friend request from '" + friend.CharacterBundle.AccountId + "'");
					}
					friend.FriendStatus = FriendStatus.Friend;
				}
				return new AcceptFriendResponseDto();
			});
			On<DeclineFriendRequestDto>("friend/decline", r =>
			{
				foreach (FriendBundleData friend in (r.FriendIds ?? new List<string>()).Select(state.Friend).ToList())
				{
					friend.FriendStatus = FriendStatus.Suggested;
					d.Friends.Remove(friend);
					d.OtherPlayers.Add(friend);
				}
				return new DeclineFriendResponseDto();
			});
			On<SendResourcesRequestDto>("friend/sendresources", r =>
			{
				foreach (FriendBundleData friend in (r.FriendIds ?? new List<string>()).Select(state.Friend).ToList())
				{
					friend.LastKeySendTimestamp = AccountState.Now;
				}
				return new SendResourcesResponseDto();
			});
			On<AskStaminaRequestDto>("friend/askstamina", r =>
			{
				d.Social.LastAskStaminaTimestamp = AccountState.Now;
				return new AskStaminaResponseDto();
			});
			On<GiveStaminaRequestDto>("friend/givestamina", r =>
			{
				(r.Friends ?? new List<string>()).Select(state.Friend).ToList();
				return new GiveStaminaResponseDto();
			});
			On<GetFriendsRequestDto>("friend/getfriends", r => new GetFriendsResponseDto { Friends = d.Friends, NumberOfFriendReferalCodesUsed = d.UsedReferralCodes.Count });
			On<FindFacebookFriendsRequestDto>("friend/findfbfriends", r => new FindFacebookFriendsResponseDto
			{
				FacebookFriends = d.Friends.Concat(d.OtherPlayers).Where(p => p.FacebookId != 0 && (r.FacebookIds ?? new List<string>()).Contains(p.FacebookId.ToString()))
					.ToDictionary(p => p.FacebookId.ToString(), p => p)
			});
			On<GetSuggestedFriendsRequestDto>("friend/getsuggestedfriends", r => new GetSuggestedFriendsResponseDto { SuggestedFriends = d.OtherPlayers });
			On<FindByReferralCodeRequestDto>("friend/findbyreferralcode", FindByReferralCode);
			On<InviteRewardRequestDto>("friend/invitereward", r =>
			{
				string accountId;
				if (r.ReferralCode == null || !d.ReferralCodes.TryGetValue(r.ReferralCode, out accountId) || d.UsedReferralCodes.Contains(r.ReferralCode))
				{
					throw AccountState.Wrong("unknown or used referral code '" + r.ReferralCode + "'");
				}
				d.UsedReferralCodes.Add(r.ReferralCode);
				return new InviteRewardResponseDto();
			});
		}

		public bool Has(string path)
		{
			return m_handlers.ContainsKey(path);
		}

		public BaseRequestDTO Read(string path, string body)
		{
			BaseRequestDTO request = (BaseRequestDTO)JsonConvert.DeserializeObject(body, m_handlers[path].Key);
			if (request == null)
			{
				throw AccountState.Wrong("empty request");
			}
			return request;
		}

		public BaseResponseDTO Answer(string path, BaseRequestDTO request)
		{
			return m_handlers[path].Value(request);
		}

		private void On<TRequest>(string path, Func<TRequest, BaseResponseDTO> handler) where TRequest : BaseRequestDTO
		{
			m_handlers[path] = new KeyValuePair<Type, Func<BaseRequestDTO, BaseResponseDTO>>(typeof(TRequest), r => handler((TRequest)r));
		}

		private BaseResponseDTO Login(AccountRequestDto r)
		{
			AccountData account = m_state.Data.Account;
			if (!string.IsNullOrEmpty(r.AccountId) && r.AccountId != account.AccountId)
			{
				throw AccountState.Wrong("unknown account '" + r.AccountId + "'");
			}
			if (!r.AppMaximize || string.IsNullOrEmpty(account.Usertoken))
			{
				account.Usertoken = Guid.NewGuid().ToString("N");
				account.TokenExpiresAt = AccountState.Now + 86400;
			}
			account.Culture = string.IsNullOrEmpty(r.Culture) ? account.Culture : r.Culture;
			return new AccountResponseDto { Account = account, IsNewAccount = false };
		}

		private EquipmentBalancingData Equipment(InventoryData item)
		{
			return m_state.Balancing.Get<EquipmentBalancingData>(m_state.Balancing.NameOf(item.Name));
		}

		private float Global(string nameId)
		{
			return m_state.Balancing.Get<GlobalBalancingData>(nameId).NumberValue;
		}

		private void Take(CharacterData c, Dictionary<string, int> resources, int times)
		{
			foreach (KeyValuePair<string, int> resource in resources ?? new Dictionary<string, int>())
			{
				int name = m_state.Balancing.DatabaseId(resource.Key);
				InventoryData stack = AccountState.Find(c.Inventory, i => i.Name == name && i.IsStackable(), resource.Key);
				m_state.Remove(c, stack.Id, resource.Value * times);
			}
		}

		private BaseResponseDTO Equip(EquipCharacterRequestDTO r)
		{
			CharacterData c = m_state.Character(r.CharacterId);
			IEnumerable<string> ids = (r.EquippedItems ?? new Dictionary<InventorySubType, string>()).Values
				.Concat((r.EquippedSkills ?? new Dictionary<SkillSlot, string>()).Values)
				.Concat((r.EquippedSpirits ?? new Dictionary<SpiritSlot, string>()).Values);
			foreach (string id in ids.Where(i => !string.IsNullOrEmpty(i)))
			{
				m_state.Item(c, id);
			}
			c.EquippedItems = r.EquippedItems ?? c.EquippedItems;
			c.EquippedSkills = r.EquippedSkills ?? c.EquippedSkills;
			c.EquippedSpirits = r.EquippedSpirits ?? c.EquippedSpirits;
			return new EquipCharacterResponseDTO();
		}

		private BaseResponseDTO BuyShopOffer(BuyShopOfferRequestDTO r)
		{
			CharacterData c = m_state.Character(r.CharacterId);
			CatalogEntry offer = AccountState.Entry(m_state.Data.ShopOffers, r.ShopOfferNameId, "shop offer");
			if (offer.CostType == InventorySubType.RealMoney)
			{
				throw AccountState.Wrong("shop offer '" + r.ShopOfferNameId + "' is sold through the app store only");
			}
			List<long> vipRefills = VipRefills(r);
			string[] ids;
			FriendBundleData ally = r.TriggerParameters != null && r.TriggerParameters.TryGetValue(FunctionTriggerType.AccountId, out ids) ? m_state.Friend(ids[0]) : null;
			string[] daily = { "ReviveScrollInBattle", "RerollPvPEnemies", "ResetLimitedPvPTries", "StaminaBundleLarge", "SkillPointsLarge" };
			KeyValuePair<int, long> bought;
			Dictionary<string, KeyValuePair<int, long>> history = c.CharacterStatsData.BoughtShopOffer;
			int count = history.TryGetValue(r.ShopOfferNameId, out bought) && !(daily.Contains(r.ShopOfferNameId) && AccountState.Now - bought.Value >= 86400) ? bought.Key : 0;
			bool repeatPriced = daily.Concat(new[] { "ExpandInventorySlots", "ResetLimitedTries", "ResetLimitedDungeonTries" }).Contains(r.ShopOfferNameId);
			m_state.Spend(c, offer.CostType, offer.Cost * (ally != null ? ally.RefreshFriendCharacterAmount + 1 : repeatPriced ? count + 1 : 1));
			vipRefills?.Add(AccountState.Now);
			m_state.Add(c, offer.Items);
			Func<int, int> refill = used => r.ShopOfferNameId.StartsWith("Reduce") ? Math.Max(0, used - 1) : 0;
			StageStatsData tries;
			if (ally != null)
			{
				ally.LastUsedCharacterTimestamp = 0;
				ally.RefreshFriendCharacterAmount++;
			}
			else if (r.ShopOfferNameId.Contains("LimitedPvPTries"))
			{
				c.CharacterStatsData.NumberOfPvpTriesToday = refill(c.CharacterStatsData.NumberOfPvpTriesToday);
			}
			else if (r.TriggerParameters != null && r.TriggerParameters.TryGetValue(FunctionTriggerType.EnterPVP, out ids) && c.CharacterStatsData.DungeonChancesUsedToday.ContainsKey(ids[0]))
			{
				c.CharacterStatsData.DungeonChancesUsedToday[ids[0]] = refill(c.CharacterStatsData.DungeonChancesUsedToday[ids[0]]);
			}
			else if (r.TriggerParameters != null && r.TriggerParameters.TryGetValue(FunctionTriggerType.EnterWorldMapStage, out ids) && c.CharacterStatsData.MapProgress.TryGetValue(ids[0], out tries))
			{
				tries.NumberOfTriesToday = refill(tries.NumberOfTriesToday);
			}
			history[r.ShopOfferNameId] = new KeyValuePair<int, long>(count + 1, AccountState.Now);
			string category = m_state.Balancing.Get<ShopOfferBalancingData>(r.ShopOfferNameId).CategoryId;
			foreach (EventBalancingData e in m_state.Balancing.All<EventBalancingData>().Where(e => (e.ActiveInShopOffers != null && e.ActiveInShopOffers.Contains(r.ShopOfferNameId)) || (!string.IsNullOrEmpty(e.ActiveInShopCategory) && e.ActiveInShopCategory == category)))
			{
				if (!m_state.Data.PurchaseEvents.ContainsKey(e.NameId))
				{
					m_state.Data.PurchaseEvents[e.NameId] = new PurchaseEventData { EventStartTimestamp = AccountState.Now };
				}
			}
			return new BuyShopOfferResponseDTO { Character = c, InventoryBlob = m_state.Blob(c), VipData = m_state.Data.Vip, PurchaseEvents = m_state.Data.PurchaseEvents };
		}

		private List<long> VipRefills(BuyShopOfferRequestDTO r)
		{
			PlayerVipData vip = m_state.Data.Vip;
			VIPBalancingData level = m_state.Balancing.All<VIPBalancingData>().Where(v => v.DiamondsPurchased <= vip.Diamonds).OrderBy(v => v.DiamondsPurchased).Last();
			string[] ids;
			Func<bool> veteran = () => r.TriggerParameters != null && r.TriggerParameters.TryGetValue(FunctionTriggerType.EnterWorldMapStage, out ids) && m_state.Balancing.Get<StageBalancingData>(ids[0]).Difficulty == ChapterDifficulty.Veteran;
			(List<long> used, int allowed) = r.ShopOfferNameId switch
			{
				"StaminaBundleLarge" => (vip.RefillStaminaTimestamp, level.StaminaRefill),
				"SkillPointsLarge" => (vip.RefreshSkillPointsTimestamp, level.SkillPointRefresh),
				"ResetLimitedTries" => veteran() ? (vip.ResetLimitedTriesVeteranTimestamp, level.RefreshLimitedTriesVeteran) : (vip.ResetLimitedTriesEliteTimestamp, level.RefreshLimitedTriesElite),
				_ => (null, 0)
			};
			used?.RemoveAll(t => AccountState.Now - t > 86400);
			if (used != null && used.Count >= allowed)
			{
				throw AccountState.Wrong("VIP level " + level.NameId + " has no '" + r.ShopOfferNameId + "' refill left today");
			}
			return used;
		}

		private BaseResponseDTO BattleStart(BattleStartRequestDTO r)
		{
			CharacterData c = m_state.Character(r.CharacterId);
			CatalogEntry stage = AccountState.Entry(m_state.Data.Stages, r.Stage, "stage");
			int runs = Math.Max(1, r.BlitzAmount);
			if (!string.IsNullOrEmpty(r.DungeonNameId))
			{
				DungeonBalancingData dungeon = m_state.Balancing.All<DungeonBalancingData>().FirstOrDefault(d => d.NameId == r.DungeonNameId) ?? throw AccountState.Wrong("no dungeon '" + r.DungeonNameId + "'");
				c.CharacterStatsData.DungeonChancesUsedToday.TryGetValue(dungeon.NameId, out int usedToday);
				if (usedToday >= dungeon.Chances || dungeon.DifficultyStages.Values.All(stages => !stages.Contains(r.Stage)))
				{
					throw AccountState.Wrong("dungeon '" + dungeon.NameId + "' has no chance left today or no stage '" + r.Stage + "'");
				}
			}
			m_state.Spend(c, stage.CostType, stage.Cost * runs);
			m_battleAllies = m_state.Data.Friends.Where(f => f.FriendStatus == FriendStatus.Friend && r.CharactersOfOtherPlayers != null && r.CharactersOfOtherPlayers.ContainsKey(f.CharacterBundle.AccountId)).ToList();
			foreach (FriendBundleData ally in m_battleAllies)
			{
				ally.RefreshFriendCharacterAmount = ally.LastUsedCharacterTimestamp > 0 && ally.LastUsedCharacterTimestamp + Global("BattleFriendsCooldown") <= AccountState.Now ? 0 : ally.RefreshFriendCharacterAmount;
				ally.LastUsedCharacterTimestamp = AccountState.Now;
			}
			if (!string.IsNullOrEmpty(r.DungeonNameId))
			{
				c.CharacterStatsData.DungeonChancesUsedToday[r.DungeonNameId] = c.CharacterStatsData.DungeonChancesUsedToday.TryGetValue(r.DungeonNameId, out int used) ? used + 1 : 1;
			}
			m_battleStage = r.Stage;
			m_battleCharacter = c;
			m_battleLoot = new List<InventoryData>();
			m_battleExperience = stage.Cost * runs;
			for (int i = 0; i < runs; i++)
			{
				m_battleLoot.AddRange(stage.Items);
				m_battleLoot.AddRange(stage.Chances.Where(c => m_random.Next(100) < c.Value).Select(c => m_state.Balancing.Loot(c.Key)));
			}
			if (r.BlitzAmount > 0)
			{
				m_battleLoot.AddRange(new[] { Catalog.Currency(m_state.Data, m_state.Balancing, InventorySubType.Experience, m_battleExperience) }.Where(i => i != null));
				m_battleExperience = 0;
			}
			return new BattleStartResponseDTO { StageLootInventoryBlob = AccountState.Blob(m_battleLoot) };
		}

		private BaseResponseDTO BattleEnd(BattleEndRequestDTO r)
		{
			if (m_battleCharacter == null || m_battleStage != r.Stage)
			{
				throw AccountState.Wrong("no battle was started on stage '" + r.Stage + "'");
			}
			CharacterData c = m_battleCharacter;
			m_battleCharacter = null;
			foreach (KeyValuePair<string, int> consumed in r.ConsumedItems ?? new Dictionary<string, int>())
			{
				m_state.Remove(c, consumed.Key, consumed.Value);
			}
			if (r.Reason == BattleEndReason.Won)
			{
				m_state.Add(c, m_battleLoot);
				m_state.Add(c, new[] { Catalog.Currency(m_state.Data, m_state.Balancing, InventorySubType.Experience, m_battleExperience) }.Where(i => i != null));
				StageStatsData stats;
				if (!c.CharacterStatsData.MapProgress.TryGetValue(r.Stage, out stats))
				{
					stats = new StageStatsData { StarsByChapterDifficulty = new Dictionary<ChapterDifficulty, int>() };
					c.CharacterStatsData.MapProgress[r.Stage] = stats;
				}
				int stars;
				ChapterDifficulty difficulty = m_state.Balancing.Get<StageBalancingData>(r.Stage).Difficulty;
				stats.StarsByChapterDifficulty[difficulty] = Math.Max(r.Stars, stats.StarsByChapterDifficulty.TryGetValue(difficulty, out stars) ? stars : 0);
				stats.NumberOfTriesToday++;
				foreach (FriendBundleData ally in m_battleAllies)
				{
					FriendsBalancingData friendship = m_state.Balancing.All<FriendsBalancingData>().Where(f => f.RequiredReputation <= ally.Reputation).OrderBy(f => f.RequiredReputation).Last();
					ally.Reputation += string.IsNullOrEmpty(ally.GamecenterId) ? friendship.ReputationBattleIncrease : friendship.GamecenterReputationBattleIncrease;
				}
			}
			return new BattleEndResponseDTO { Character = c, InventoryBlob = m_state.Blob(c) };
		}

		private BaseResponseDTO Gacha(GachaRequestDto r)
		{
			CharacterData c = m_state.Character(r.CharacterId);
			CatalogEntry gacha = AccountState.Entry(m_state.Data.Gachas, r.GachaNameId, "gacha");
			int amount = Math.Max(1, r.Amount);
			if (gacha.Items.Count == 0)
			{
				throw AccountState.Wrong("gacha '" + r.GachaNameId + "' has no loot");
			}
			GachaBalancingData balancing = m_state.Balancing.Get<GachaBalancingData>(r.GachaNameId);
			if (string.IsNullOrEmpty(r.AdId))
			{
				GachaCosts.Pay(m_state, c, balancing, amount);
			}
			else
			{
				GachaCosts.PayWithAd(m_state, c, balancing);
			}
			List<InventoryData> won = new List<InventoryData>();
			for (int i = 0; i < amount; i++)
			{
				won.AddRange(m_state.Add(c, new[] { gacha.Items[m_random.Next(gacha.Items.Count)] }));
			}
			int opened;
			c.CharacterStatsData.OpenedGacha[r.GachaNameId] = (c.CharacterStatsData.OpenedGacha.TryGetValue(r.GachaNameId, out opened) ? opened : 0) + amount;
			c.CharacterStatsData.OpenedGachaChestType[(int)balancing.ChestType] = (c.CharacterStatsData.OpenedGachaChestType.TryGetValue((int)balancing.ChestType, out opened) ? opened : 0) + amount;
			return new GachaResponseDto { Character = c, InventoryBlob = m_state.Blob(c), GachaLootBlob = AccountState.Blob(won) };
		}

		private BaseResponseDTO MissionFinished(MissionFinishedRequestDto r)
		{
			CharacterData c = m_state.Character(r.CharacterId);
			foreach (KeyValuePair<string, MissionResult> finished in r.FinishedMissions ?? new List<KeyValuePair<string, MissionResult>>())
			{
				MissionData mission;
				if (!c.ActiveMissions.TryGetValue(finished.Key, out mission))
				{
					mission = new MissionData();
					c.ActiveMissions[finished.Key] = mission;
				}
				if (finished.Value == MissionResult.IncreaseCurrentAmount || finished.Value == MissionResult.MetaMissionClaimed)
				{
					mission.Amount++;
				}
				else if (finished.Value == MissionResult.Claimed)
				{
					if (mission.IsClaimed)
					{
						throw AccountState.Wrong("mission '" + finished.Key + "' is already claimed");
					}
					mission.IsClaimed = true;
					CatalogEntry reward;
					if (m_state.Data.Missions.TryGetValue(finished.Key, out reward))
					{
						m_state.Add(c, reward.Items);
					}
				}
			}
			return new MissionFinishedResponseDto { Character = c, InventoryBlob = m_state.Blob(c) };
		}

		private BaseResponseDTO PvpEnd(PvpEndRequestDto r)
		{
			CharacterData c = m_state.Character(r.CharacterId);
			CharacterBundleData enemy = m_pvpEnemy;
			if (enemy == null || enemy.AccountId != r.EnemyAccountId || enemy.Character.CharacterId != r.EnemyCharacterId)
			{
				throw AccountState.Wrong("no pvp fight was started against '" + r.EnemyAccountId + "'");
			}
			m_pvpEnemy = null;
			int rankChange = 0;
			if (r.Win)
			{
				c.CharacterStatsData.TotalPvpWins++;
				c.CharacterStatsData.PvpRewardPoints += m_state.Data.PvpWinPoints;
				m_state.Earn(c, InventorySubType.HonorTokens, m_state.Data.PvpWinHonor);
				if (enemy.Character.PvpRank < c.PvpRank)
				{
					rankChange = c.PvpRank - enemy.Character.PvpRank;
					int rank = c.PvpRank;
					c.PvpRank = enemy.Character.PvpRank;
					enemy.Character.PvpRank = rank;
				}
			}
			m_state.Data.PvpResults.Add(new PvpResultData { EnemyCharacterId = r.EnemyCharacterId, PlayerName = enemy.PlayerName, Level = enemy.Character.Level, PvpTime = AccountState.Now, RankChange = rankChange, Win = r.Win });
			return new PvpEndResponseDto { Character = c, InventoryBlob = m_state.Blob(c) };
		}

		private CharacterData UpdateExpedition(string characterId)
		{
			CharacterData c = m_state.Character(characterId);
			c.Timers[TimerType.ExpeditionUpdateTimestamp] = AccountState.Now;
			ExpeditionData expedition = c.CharacterStatsData.CurrentExpedition;
			if (expedition == null || expedition.Status != ExpeditionStatus.Started)
			{
				return c;
			}
			CatalogEntry entry = AccountState.Entry(m_state.Data.Expeditions, expedition.NameId, "expedition");
			long shares = entry.Duration / entry.UpdateFrequency;
			long gathered = Math.Min((AccountState.Now - expedition.StartTime) / entry.UpdateFrequency, shares);
			expedition.Rewards = entry.Items.Select(i => new InventoryData { Name = i.Name, Type = i.Type, Subtype = i.Subtype, Value = (int)(i.Value * gathered / shares) }).Where(i => i.Value > 0).ToList();
			if (AccountState.Now >= expedition.StartTime + entry.Duration)
			{
				expedition.Status = ExpeditionStatus.Finished;
			}
			return c;
		}

		private BaseResponseDTO TopRanks(LeaderboardTopRanksRequestDto r)
		{
			CharacterBundleData own = m_state.Bundle(m_state.Character(r.CharacterId));
			Func<CharacterData, int> score;
			switch (r.LeaderboardType)
			{
				case LeaderboardType.PvpRanking:
					score = c => -c.PvpRank;
					break;
				case LeaderboardType.MasterRanking:
					score = c => c.Mastery;
					break;
				default:
					score = c => c.CombatPower;
					break;
			}
			List<CharacterBundleData> board = m_state.OtherBundles().Where(b => b.Character.CharacterId == r.CharacterId).GroupBy(b => b.AccountId).Select(g => g.First())
				.Concat(new[] { own }).OrderByDescending(b => score(b.Character)).ToList();
			return new LeaderboardTopRanksResponseDto
			{
				Ranks = board.Select((b, i) => Rank(b, i + 1)).ToList(),
				CharacterRank = board.IndexOf(own) + 1,
				CharacterTrend = 0
			};
		}

		private BaseResponseDTO FindByReferralCode(FindByReferralCodeRequestDto r)
		{
			string accountId;
			if (r.ReferralCode == null || !m_state.Data.ReferralCodes.TryGetValue(r.ReferralCode, out accountId))
			{
				return new FindByReferralCodeResponseDto { FoundReferralCode = false };
			}
			FriendBundleData player = m_state.Player(accountId);
			return new FindByReferralCodeResponseDto
			{
				FoundReferralCode = true,
				AccountId = accountId,
				PlayerName = player.CharacterBundle.PlayerName,
				CharacterData = player.CharacterBundle.Character,
				InventoryBlob = player.CharacterBundle.InventoryBlob,
				FacebookId = player.FacebookId,
				GamecenterId = player.GamecenterId,
				GooglePlayId = player.GooglePlayId,
				LastOnlineTimestamp = player.LastOnlineTimestamp,
				WarriorLevel = player.CharacterBundle.Character.CharacterId == "Warrior" ? player.CharacterBundle.Character.Level : 0,
				ArcherLevel = player.CharacterBundle.Character.CharacterId == "Archer" ? player.CharacterBundle.Character.Level : 0,
				SeraphimLevel = player.CharacterBundle.Character.CharacterId == "Seraphim" ? player.CharacterBundle.Character.Level : 0
			};
		}

		private List<CharacterBundleData> Bundles(List<KeyValuePair<string, string>> wanted)
		{
			if (wanted == null || wanted.Count == 0)
			{
				return m_state.Data.Characters.Select(m_state.Bundle).ToList();
			}
			List<CharacterBundleData> known = m_state.Data.Characters.Select(m_state.Bundle).Concat(m_state.OtherBundles()).ToList();
			return wanted.Select(w => known.FirstOrDefault(b => b.AccountId == w.Key && b.Character.CharacterId == w.Value)).Where(b => b != null).ToList();
		}

		private static KeyValuePair<string, string> Key(CharacterBundleData bundle)
		{
			return new KeyValuePair<string, string>(bundle.AccountId, bundle.Character.CharacterId);
		}

		private static LeaderboardRankData Rank(CharacterBundleData bundle, int rank)
		{
			CharacterData c = bundle.Character;
			return new LeaderboardRankData
			{
				AccountId = bundle.AccountId,
				CharacterId = c.CharacterId,
				Playername = bundle.PlayerName,
				Level = c.Level,
				ChampionLevel = c.ChampionLevel,
				Combatpower = c.CombatPower,
				Mastery = c.Mastery,
				PvpWins = c.CharacterStatsData != null ? c.CharacterStatsData.TotalPvpWins : 0,
				Rank = rank,
				Trend = 0
			};
		}
	}
}
