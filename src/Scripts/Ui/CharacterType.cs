public enum CharacterType
{
	Hero,
	FriendA,
	FriendB,
	PvPEnemy
}
