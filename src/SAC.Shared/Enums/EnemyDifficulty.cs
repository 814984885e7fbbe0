namespace SAC.Shared.Enums
{
	public enum EnemyDifficulty
	{
		None,
		LowerEnemy,
		HigherEnemy,
		HighestEnemy,
		Easy
	}
}
