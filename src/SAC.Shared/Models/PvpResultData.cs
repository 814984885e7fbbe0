namespace SAC.Shared.Models
{
	public class PvpResultData
	{
	}
}
