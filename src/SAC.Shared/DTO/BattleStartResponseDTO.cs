namespace SAC.Shared.DTO
{
	public class BattleStartResponseDTO : BaseResponseDTO
	{
		public byte[] StageLootInventoryBlob { get; set; }
	}
}
