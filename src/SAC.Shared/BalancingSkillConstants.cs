namespace SAC.Shared
{
	public static class BalancingSkillConstants
	{
		public static class Names
		{
			public const string SpiritResilience = "SpiritResilience";
			public const string SpiritUltimate = "SpiritUltimate";
			public const string SpiritMagicResist = "SpiritMagicResist";
			public const string SpiritSkillDamage = "SpiritSkillDamage";
			public const string SpiritCritChance = "SpiritCritChance";
			public const string SpiritReducedCooldown = "SpiritReducedCooldown";
			public const string SpiritArmorRating = "SpiritArmorRating";
			public const string SpiritDRfromPlayers = "SpiritDRfromPlayers";
			public const string SpiritEvade = "SpiritEvade";
			public const string SpiritLifePerKill = "SpiritLifePerKill";
			public const string SpiritPenetration = "SpiritPenetration";
			public const string SpiritThorns = "SpiritThorns";
		}
	}
}
