namespace SAC.Shared.Models
{
	public class LeaderboardRankData
	{
	}
}
