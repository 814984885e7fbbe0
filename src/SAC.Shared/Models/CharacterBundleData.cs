using System.Collections.Generic;

namespace SAC.Shared.Models
{
	public class CharacterBundleData
	{
		public string AccountId { get; set; }
		public string PlayerName { get; set; }
		public CharacterData Character { get; set; }
		public byte[] InventoryBlob { get; set; }
		public List<string> TutorialProgress { get; set; }
		public PlayerVipData VipData { get; set; }
		public SocialRequestsData SocialData { get; set; }
		public Dictionary<string, PurchaseEventData> PurchaseEvents { get; set; }
		public Dictionary<string, SpecialOfferData> SpecialOffers { get; set; }
		public long LastRealMoneyPurchasedTimestamp { get; set; }
	}
}
