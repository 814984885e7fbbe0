namespace SAC.Shared.BalancingData
{
	public class FriendsBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public string LocaId { get; set; }
		public int RequiredReputation { get; set; }
		public int PlayerBattleKeys { get; set; }
		public int SendKeysAmount { get; set; }
		public int ReputationBattleIncrease { get; set; }
		public int GamecenterReputationBattleIncrease { get; set; }
		public int GooglePlayReputationBattleIncrease { get; set; }
	}
}
