// Stand-in for Unity's IUserProfile (UnityEngine.SocialPlatforms), written from what the game calls.
namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }

		string id { get; }

		Texture2D image { get; }
	}
}
