public enum UnitParty
{
	Hero,
	Friend,
	Friendlies = Friend,
	Monster,
	PvPEnemy
}
