namespace SAC.Shared.DTO.Shop
{
	public class ActivateSpecialOfferResponseDto : BaseResponseDTO
	{
	}
}
