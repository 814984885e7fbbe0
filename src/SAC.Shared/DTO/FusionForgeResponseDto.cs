namespace SAC.Shared.DTO
{
	public class FusionForgeResponseDto : BaseResponseDTO
	{
		public byte[] InventoryBlob { get; set; }
	}
}
