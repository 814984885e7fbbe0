// Stand-in for the Fyber SDK's AdStatus (FyberPlugin).
namespace FyberPlugin
{
	public enum AdStatus
	{
		OK,
		Error
	}
}
