using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class EventBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public EventType EventType { get; set; }
		public string Headline { get; set; }
		public string Description { get; set; }
		public string ListName { get; set; }
		public string IconName { get; set; }
		public string NotificationLocaIdent { get; set; }
		public EventNotificationType NotificationType { get; set; }
		public int RunningDays { get; set; }
		public string ActiveInShopCategory { get; set; }
		public List<string> ActiveInShopOffers { get; set; }
		public List<string> CurrencyRewards { get; set; }
		public Dictionary<string, float> LootModifier { get; set; }
	}
}
