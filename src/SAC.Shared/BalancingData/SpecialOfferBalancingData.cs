using System.Collections.Generic;

namespace SAC.Shared.BalancingData
{
	public class SpecialOfferBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public bool IsUpsightSO { get; set; }
		public int MinLevelRange { get; set; }
		public int MaxLevelRange { get; set; }
		public string BackgroundArtworkName { get; set; }
		public string ButtonSpriteName { get; set; }
		public Dictionary<int, string> ContentSlots { get; set; }
		public Dictionary<int, string> IconSlots { get; set; }
		public int DisplayPrio { get; set; }
		public long DisplayEndTimestamp { get; set; }
		public int DurationInMinutes { get; set; }
		public string CampOfferIconName { get; set; }
		public string LocaHeaderIdent { get; set; }
		public string LocaDescIdent { get; set; }
		public string LocaButtonIdent { get; set; }
	}
}
