namespace SAC.Shared.BalancingData
{
	public interface IUnitBalancingData : IBalancingData
	{
		string BaseMeleeAttack { get; }
		string BaseRangeAttack { get; }
		bool PreferRangedCombat { get; }
	}
}
