namespace SAC.Shared.DTO
{
	public class GachaRequestDto : BaseRequestDTO
	{
		public string AccountId { get; set; }
		public string CharacterId { get; set; }
		public string GachaNameId { get; set; }
		public int Amount { get; set; }
		public string AdId { get; set; }
	}
}
