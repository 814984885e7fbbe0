// Stand-in for the Facebook SDK's FacebookDelegate (Facebook.Unity).
namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;
}
