namespace SAC.Shared.Models
{
	public class PlayerVipData
	{
		public int Diamonds { get; set; }
		public long RefillStaminaTimestamp { get; set; }
		public long RefreshSkillPointsTimestamp { get; set; }
		public long ResetLimitedTriesVeteranTimestamp { get; set; }
		public long ResetLimitedTriesEliteTimestamp { get; set; }
	}
}
