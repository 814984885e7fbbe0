using System.Collections.Generic;

namespace SAC.Shared.BalancingData
{
	public class VIPBalancingData : IBalancingData
	{
		public string NameId { get; set; }
		public int DiamondsPurchased { get; set; }
		public int InventoryUnlocks { get; set; }
		public int StaminaRefill { get; set; }
		public int SkillPointRefresh { get; set; }
		public int RefreshLimitedTriesVeteran { get; set; }
		public int RefreshLimitedTriesElite { get; set; }
		public bool MultiBlitz { get; set; }
		public float XPperCentIncrease { get; set; }
		public float SCperCentIncrease { get; set; }
		public float BonusHCForAnyPayment { get; set; }
		public float BonusScForHcPaidBundle { get; set; }
		public Dictionary<string, int> DailyPayOutFreeConsumables { get; set; }
	}
}
