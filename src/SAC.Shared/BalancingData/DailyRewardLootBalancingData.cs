namespace SAC.Shared.BalancingData
{
	public class DailyRewardLootBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public string LootNameId { get; set; }
		public Requirement DoubleRequirement { get; set; }
	}
}
