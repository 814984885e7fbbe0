namespace SAC.Shared.BalancingData
{
	public interface IBalancingData
	{
		string NameId { get; }
	}
}
