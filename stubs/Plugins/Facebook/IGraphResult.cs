// Stand-in for the Facebook SDK's IGraphResult (Facebook.Unity): a Graph API answer.
namespace Facebook.Unity
{
	public interface IGraphResult : IResult
	{
	}
}
