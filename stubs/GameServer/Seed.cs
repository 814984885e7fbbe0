// Game server stand-in: the one account it keeps in memory, as read from seed.json, and the catalog built from the balancing data.
using System.Collections.Generic;
using Newtonsoft.Json;
using SAC.Shared.Enums;
using SAC.Shared.Models;

namespace GameServerStub
{
	public class Seed
	{
		public AccountData Account { get; set; }
		public string PlayerName { get; set; }
		public List<string> TutorialProgress { get; set; }
		public PlayerVipData Vip { get; set; }
		public List<CharacterData> Characters { get; set; }
		public List<MessageData> Messages { get; set; }
		public List<FriendBundleData> Friends { get; set; }
		public List<FriendBundleData> OtherPlayers { get; set; }
		public Dictionary<string, string> ReferralCodes { get; set; }
		public List<string> UsedReferralCodes { get; set; }
		public List<CharacterBundleData> PvpEnemies { get; set; }
		public List<PvpResultData> PvpResults { get; set; }
		public DailyLoginRewardData DailyLoginRewards { get; set; }
		public SocialRequestsData Social { get; set; }
		public Dictionary<string, PurchaseEventData> PurchaseEvents { get; set; }
		public Dictionary<string, SpecialOfferData> SpecialOffers { get; set; }
		public long LastRealMoneyPurchasedTimestamp { get; set; }
		public Dictionary<string, int> Restocks { get; set; }
		public Dictionary<InventorySubType, string> Currencies { get; set; }
		public Dictionary<string, List<string>> Pools { get; set; }
		public int PvpWinPoints { get; set; }
		public int PvpWinHonor { get; set; }
		[JsonIgnore]
		public Dictionary<string, CatalogEntry> ShopOffers { get; set; }
		[JsonIgnore]
		public Dictionary<string, CatalogEntry> Gachas { get; set; }
		[JsonIgnore]
		public Dictionary<string, CatalogEntry> Stages { get; set; }
		[JsonIgnore]
		public Dictionary<string, CatalogEntry> Expeditions { get; set; }
		[JsonIgnore]
		public Dictionary<string, CatalogEntry> Missions { get; set; }
		[JsonIgnore]
		public Dictionary<string, CatalogEntry> PvpRewards { get; set; }
		[JsonIgnore]
		public List<CatalogEntry> DailyRewards { get; set; }
		[JsonIgnore]
		public Dictionary<int, int> SellValues { get; set; }
		[JsonIgnore]
		public Dictionary<int, int> Evolutions { get; set; }
		[JsonIgnore]
		public Dictionary<int, CatalogEntry> Forge { get; set; }
	}
}
