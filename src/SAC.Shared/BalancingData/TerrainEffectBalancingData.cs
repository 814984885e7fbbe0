using System.Collections.Generic;

namespace SAC.Shared.BalancingData
{
	public class TerrainEffectBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public List<string> Impacts { get; set; }
		public bool Trap { get; set; }
		public float TrapLifeTime { get; set; }
		public float EffectDuration { get; set; }
		public float EffectUpdateInterval { get; set; }
		public bool EffectSingleApply { get; set; }
		public float RadiusOfEffect { get; set; }
		public float RadiusOfTrigger { get; set; }
		public float PlacemedForwardDistance { get; set; }
	}
}
