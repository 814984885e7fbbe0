namespace SAC.Shared.Models
{
	public class MissionData
	{
	}
}
