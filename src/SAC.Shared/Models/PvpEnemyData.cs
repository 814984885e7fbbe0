namespace SAC.Shared.Models
{
	public class PvpEnemyData
	{
	}
}
