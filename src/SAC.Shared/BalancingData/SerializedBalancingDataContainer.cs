using System.Collections.Generic;

namespace SAC.Shared.BalancingData
{
	public class SerializedBalancingDataContainer
	{
		public Dictionary<string, string> AllBalancingData { get; set; }
	}
}
