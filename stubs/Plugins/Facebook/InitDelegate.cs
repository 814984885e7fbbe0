// Stand-in for the Facebook SDK's InitDelegate (Facebook.Unity).
namespace Facebook.Unity
{
	public delegate void InitDelegate();
}
