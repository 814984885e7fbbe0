namespace SAC.Shared.Models
{
	public class AccountData
	{
	}
}
