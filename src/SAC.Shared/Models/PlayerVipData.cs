using System.Collections.Generic;

namespace SAC.Shared.Models
{
	public class PlayerVipData
	{
		public int Diamonds { get; set; }
		public List<long> RefillStaminaTimestamp { get; set; }
		public List<long> RefreshSkillPointsTimestamp { get; set; }
		public List<long> ResetLimitedTriesVeteranTimestamp { get; set; }
		public List<long> ResetLimitedTriesEliteTimestamp { get; set; }
	}
}
