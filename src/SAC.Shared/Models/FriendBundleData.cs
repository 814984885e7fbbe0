using SAC.Shared.Enums;

namespace SAC.Shared.Models
{
	public class FriendBundleData
	{
		public CharacterBundleData CharacterBundle { get; set; }
		public FriendStatus FriendStatus { get; set; }
		public long FacebookId { get; set; }
		public string GamecenterId { get; set; }
		public string GooglePlayId { get; set; }
		public int Reputation { get; set; }
		public long LastKeySendTimestamp { get; set; }
		public long LastOnlineTimestamp { get; set; }
		public long LastUsedCharacterTimestamp { get; set; }
		public int RefreshFriendCharacterAmount { get; set; }
		public int CombatPowerRank { get; set; }
		public int CombatPowerTrend { get; set; }
		public int PvpRank { get; set; }
		public int PvpTrend { get; set; }
		public int MasteryRank { get; set; }
		public int MasteryTrend { get; set; }
	}
}
