namespace SAC.Shared.Enums
{
	public enum SocialType
	{
		Facebook,
		Gamecenter,
		Googleplay,
		None
	}
}
