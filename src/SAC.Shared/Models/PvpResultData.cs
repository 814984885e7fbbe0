namespace SAC.Shared.Models
{
	public class PvpResultData
	{
		public string EnemyCharacterId { get; set; }
		public string PlayerName { get; set; }
		public int Level { get; set; }
		public long PvpTime { get; set; }
		public int RankChange { get; set; }
		public bool Win { get; set; }
	}
}
