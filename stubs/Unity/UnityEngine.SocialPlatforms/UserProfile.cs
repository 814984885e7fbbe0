// Stand-in for Unity's UserProfile (UnityEngine.SocialPlatforms.Impl): a plain profile that the start or the tests make known to Social.
namespace UnityEngine.SocialPlatforms.Impl
{
	public class UserProfile : IUserProfile
	{
		public UserProfile(string name, string id, Texture2D image)
		{
			userName = name;
			this.id = id;
			this.image = image;
		}

		public string userName { get; private set; }

		public string id { get; private set; }

		public Texture2D image { get; private set; }
	}
}
