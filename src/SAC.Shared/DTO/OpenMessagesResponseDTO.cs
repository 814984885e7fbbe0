namespace SAC.Shared.DTO
{
	public class OpenMessagesResponseDTO : BaseResponseDTO
	{
		public byte[] InventoryBlob { get; set; }
	}
}
