// Stand-in for the Facebook SDK's ILoginResult (Facebook.Unity): a sign-in answer.
namespace Facebook.Unity
{
	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}
}
