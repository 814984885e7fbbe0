namespace SAC.Shared.Models
{
	public class ExpeditionData
	{
	}
}
