namespace SAC.Shared.Enums
{
	public enum FriendStatus
	{
		MutualFriendship,
		Friends,
		Friend,
		Empty,
		IncomingRequest,
		OutgoingRequest,
		Suggested,
		Accepted,
		NOT_FRIENDS,
		PENDING_FRIEND_RECEIVED,
		PENDING_FRIEND_SENT,
		FACEBOOK_CONFIRMED,
		CONFIRMED,
		Recommended,
		ACCEPTED = Accepted
	}
}
