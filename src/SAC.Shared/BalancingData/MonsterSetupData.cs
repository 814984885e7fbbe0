using SAC.Shared.Enums;

namespace SAC.Shared.BalancingData
{
	public class MonsterSetupData
	{
		public string UnitName { get; set; }
		public SpawnType SpawnType { get; set; }
		public int SpawnChance { get; set; }

		public void CopyFrom(MonsterSetupData other)
		{
			UnitName = other.UnitName;
			SpawnType = other.SpawnType;
			SpawnChance = other.SpawnChance;
		}
	}
}
