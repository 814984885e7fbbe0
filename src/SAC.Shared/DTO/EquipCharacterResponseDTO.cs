namespace SAC.Shared.DTO
{
	public class EquipCharacterResponseDTO : BaseResponseDTO
	{
	}
}
