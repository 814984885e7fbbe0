namespace SAC.Shared.BalancingData
{
	public class DailyRankRewardBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public int HighestRank { get; set; }
		public int LowestRank { get; set; }
		public int GoldReward { get; set; }
		public int DiamondReward { get; set; }
		public int HonorTokenReward { get; set; }
	}
}
