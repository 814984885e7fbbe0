namespace SAC.Shared.BalancingData
{
	public class NamesBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public int DatabaseId { get; set; }
	}
}
