using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class FriendInviteRewardBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public KeyValuePair<InventorySubType, int> Reward { get; set; }
	}
}
