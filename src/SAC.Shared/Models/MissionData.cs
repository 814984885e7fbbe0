namespace SAC.Shared.Models
{
	public class MissionData
	{
		public int Amount { get; set; }
		public bool IsClaimed { get; set; }
	}
}
