namespace SAC.Shared.Models
{
	public class CharacterStatsData
	{
	}
}
