public enum CharacterType
{
	FriendA,
	Hero,
	FriendB,
	PvPEnemy
}
