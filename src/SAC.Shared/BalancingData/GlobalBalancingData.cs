namespace SAC.Shared.BalancingData
{
	public class GlobalBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public float NumberValue { get; set; }
		public string StringValue { get; set; }
	}
}
