namespace SAC.Shared.Models
{
	public enum MessageType
	{
		Achievement,
		Questmasterholiday,
		Message,
		Gift,
		Request
	}
}
