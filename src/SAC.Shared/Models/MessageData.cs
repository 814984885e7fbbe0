namespace SAC.Shared.Models
{
	public class MessageData
	{
	}
}
