namespace SAC.Shared.DTO
{
	public class PvpStartRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public string EnemyAccountId { get; set; }
		public string EnemyCharacterId { get; set; }
	}
}
