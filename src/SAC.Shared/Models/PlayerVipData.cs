namespace SAC.Shared.Models
{
	public class PlayerVipData
	{
	}
}
