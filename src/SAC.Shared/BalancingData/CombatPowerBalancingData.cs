namespace SAC.Shared.BalancingData
{
	public class CombatPowerBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public float PointValue { get; set; }
	}
}
