namespace SAC.Shared.Models
{
	public class CharacterData
	{
	}
}
