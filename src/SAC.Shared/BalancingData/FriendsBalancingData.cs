namespace SAC.Shared.BalancingData
{
	public class FriendsBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public int RequiredReputation { get; set; }
		public int PlayerBattleKeys { get; set; }
		public int SendKeysAmount { get; set; }
		public float ReputationBattleIncrease { get; set; }
		public float GamecenterReputationBattleIncrease { get; set; }
		public float GooglePlayReputationBattleIncrease { get; set; }
	}
}
