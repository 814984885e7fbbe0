namespace SAC.Shared.Security
{
	public static class Keys
	{
		public const string Secret = "sac-shared-request-signing-secret";
	}
}
