namespace SAC.Shared.Enums
{
	public enum ConditionType
	{
		HPMoreThan,
		HPMoreOrEqual,
		HPEqual,
		HPLessOrEqual,
		HPLessThan,
		UnitIsDead,
		HasBuff,
		HasDebuff,
		HasNoBuff,
		HasNoDebuff,
		StateIsPoison,
		MonsterEnemyInMeleeRange,
		NoMonsterEnemyInMeleeRange,
		HealthBelowMax,
		EnemyCountBelow,
		MissingHealthIntervall
	}
}
