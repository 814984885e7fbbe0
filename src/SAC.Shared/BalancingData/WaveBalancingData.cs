using System.Collections.Generic;

namespace SAC.Shared.BalancingData
{
	public class WaveBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public int WaveLevel { get; set; }
		public int Strength { get; set; }
		public List<MonsterSetupData> MonsterSetup { get; set; }
		public string PreStoryDialog { get; set; }
		public string PostStoryDialog { get; set; }
		public Dictionary<string, float> AttributeModifier { get; set; }
	}
}
