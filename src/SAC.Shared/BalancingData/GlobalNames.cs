namespace SAC.Shared.BalancingData
{
	public static class GlobalNames
	{
		public const string CharacterMaxLevel = "CharacterMaxLevel";
	}
}
