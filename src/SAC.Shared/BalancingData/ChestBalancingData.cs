using System.Collections.Generic;

namespace SAC.Shared.BalancingData
{
	public class ChestBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public Dictionary<string, int> ChestContent { get; set; }
	}
}
