namespace SAC.Shared.Models
{
	public class CharacterLevelData
	{
	}
}
