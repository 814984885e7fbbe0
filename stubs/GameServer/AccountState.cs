// Game server stand-in: the account's state in memory and the plain operations on it (find, add, spend, remove).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;

namespace GameServerStub
{
	public class AccountState
	{
		public const string ErrorLocaIdent = "txt_server_error";

		public AccountState(Seed seed, Balancing balancing)
		{
			Data = seed;
			Balancing = balancing;
		}

		public Seed Data { get; private set; }

		public Balancing Balancing { get; private set; }

		public static long Now
		{
			get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
		}

		public static GameServerException Wrong(string message)
		{
			return new GameServerException(RESTResultEnum.GeneralServerError, message, ErrorLocaIdent);
		}

		public static T Find<T>(IEnumerable<T> list, Func<T, bool> match, string what)
		{
			foreach (T entry in list ?? Enumerable.Empty<T>())
			{
				if (match(entry))
				{
					return entry;
				}
			}
			throw Wrong("unknown " + what);
		}

		public static CatalogEntry Entry<TKey>(Dictionary<TKey, CatalogEntry> catalog, TKey key, string what)
		{
			CatalogEntry entry;
			if (key == null || catalog == null || !catalog.TryGetValue(key, out entry))
			{
				throw Wrong("unknown " + what + " '" + key + "'");
			}
			return entry;
		}

		public CharacterData Character(string characterId)
		{
			CharacterData character = Find(Data.Characters, c => c.CharacterId == characterId, "character '" + characterId + "'");
			Regeneration.Settle(character, Balancing);
			return character;
		}

		public InventoryData Item(CharacterData character, string itemId)
		{
			return Find(character.Inventory, i => i.Id == itemId, "item '" + itemId + "'");
		}

		public List<InventoryData> Add(CharacterData character, IEnumerable<InventoryData> items, int times = 1)
		{
			List<InventoryData> added = new List<InventoryData>();
			foreach (InventoryData item in items ?? Enumerable.Empty<InventoryData>())
			{
				InventoryData copy = JsonConvert.DeserializeObject<InventoryData>(JsonConvert.SerializeObject(item));
				copy.Value *= times;
				if (copy.Subtype == (int)InventorySubType.CURRENCY_XP)
				{
					copy.Subtype = (int)InventorySubType.Experience;
				}
				if (copy.Subtype == (int)InventorySubType.MainHand && copy.WeaponSkill == 0)
				{
					copy.WeaponSkill = Balancing.WeaponSkill(copy.Name);
				}
				InventoryData stack = copy.IsStackable() ? character.Inventory.Find(i => i.Name == copy.Name && i.Type == copy.Type && i.Subtype == copy.Subtype) : null;
				if (stack != null)
				{
					stack.Value += copy.Value;
					copy.Id = stack.Id;
				}
				else
				{
					character.LastInventoryId++;
					copy.Id = character.CharacterId + "_" + character.LastInventoryId;
					character.Inventory.Add(copy);
				}
				added.Add(copy);
				if (copy.Subtype == (int)InventorySubType.Experience)
				{
					LevelUp(character, stack ?? copy);
				}
			}
			return added;
		}

		private void LevelUp(CharacterData character, InventoryData experience)
		{
			UserProgressBalancingData next;
			while ((next = Balancing.All<UserProgressBalancingData>().FirstOrDefault(p => p.NameId == (character.Level + 1).ToString())) != null && experience.Value >= next.CharacterXP)
			{
				experience.Value -= next.CharacterXP;
				character.Level++;
				character.UnlockedFeatures.AddRange(next.UnlockedFeatures.Except(character.UnlockedFeatures).ToList());
				Add(character, Balancing.Loots(next.ChestRewards));
				foreach (KeyValuePair<InventorySubType, int> reward in next.CurrencyRewards)
				{
					Earn(character, reward.Key, reward.Value);
				}
			}
		}

		public void Spend(CharacterData character, InventorySubType currency, int amount)
		{
			if (amount <= 0)
			{
				return;
			}
			InventoryData stack = character.Inventory.Find(i => i.Subtype == (int)currency && i.IsStackable());
			if (stack == null || stack.Value < amount)
			{
				throw Wrong("not enough " + currency + ": " + amount + " needed, " + (stack != null ? stack.Value : 0) + " owned");
			}
			Regeneration regeneration = Regeneration.Of(currency);
			if (regeneration != null)
			{
				regeneration.Spending(character, Balancing);
			}
			stack.Value -= amount;
		}

		public void Earn(CharacterData character, InventorySubType currency, int amount)
		{
			if (amount <= 0)
			{
				return;
			}
			InventoryData stack = character.Inventory.Find(i => i.Subtype == (int)currency && i.IsStackable());
			if (stack == null)
			{
				InventoryData item = Catalog.Currency(Data, Balancing, currency, amount);
				if (item == null)
				{
					throw Wrong("cannot hand out " + amount + " " + currency);
				}
				Add(character, new[] { item });
				return;
			}
			stack.Value += amount;
		}

		public void Remove(CharacterData character, string itemId, int amount)
		{
			InventoryData item = Item(character, itemId);
			if (amount <= 0 || item.Value < amount)
			{
				throw Wrong("cannot take " + amount + " of item '" + itemId + "'");
			}
			item.Value -= amount;
			if (item.Value == 0 || !item.IsStackable())
			{
				character.Inventory.Remove(item);
			}
		}

		public static byte[] Blob(IEnumerable<InventoryData> items)
		{
			return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(items ?? new List<InventoryData>()));
		}

		public static List<InventoryData> Items(byte[] blob)
		{
			return blob == null || blob.Length == 0 ? new List<InventoryData>() : JsonConvert.DeserializeObject<List<InventoryData>>(Encoding.UTF8.GetString(blob));
		}

		public byte[] Blob(CharacterData character)
		{
			Regeneration.Settle(character, Balancing);
			return Blob(character.Inventory);
		}

		public CharacterBundleData Bundle(CharacterData character)
		{
			return new CharacterBundleData
			{
				AccountId = Data.Account.AccountId,
				PlayerName = Data.PlayerName,
				Character = character,
				InventoryBlob = Blob(character),
				TutorialProgress = Data.TutorialProgress,
				VipData = Data.Vip,
				SocialData = Data.Social,
				PurchaseEvents = Data.PurchaseEvents,
				SpecialOffers = Data.SpecialOffers,
				LastRealMoneyPurchasedTimestamp = Data.LastRealMoneyPurchasedTimestamp
			};
		}

		public IEnumerable<CharacterBundleData> OtherBundles()
		{
			IEnumerable<FriendBundleData> known = (Data.Friends ?? new List<FriendBundleData>()).Concat(Data.OtherPlayers ?? new List<FriendBundleData>());
			return known.Select(f => f.CharacterBundle).Concat(Data.PvpEnemies ?? new List<CharacterBundleData>()).Where(b => b != null && b.Character != null);
		}

		public FriendBundleData Player(string accountId)
		{
			return Find((Data.Friends ?? new List<FriendBundleData>()).Concat(Data.OtherPlayers ?? new List<FriendBundleData>()),
				f => f.CharacterBundle != null && f.CharacterBundle.AccountId == accountId, "player '" + accountId + "'");
		}

		public FriendBundleData Friend(string accountId)
		{
			return Find(Data.Friends, f => f.CharacterBundle != null && f.CharacterBundle.AccountId == accountId, "friend '" + accountId + "'");
		}
	}
}
