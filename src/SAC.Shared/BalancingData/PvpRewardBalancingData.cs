using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class PvpRewardBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public int GoldReward { get; set; }
		public int HonorTokenReward { get; set; }
		public KeyValuePair<InventorySubType, int> AdditionalReward { get; set; }
	}
}
