namespace SAC.Shared.Enums
{
	public enum FriendStatus
	{
		Empty,
		Friend,
		IncomingRequest,
		OutgoingRequest,
		Suggested,
		FACEBOOK_CONFIRMED,
		Friends = Friend,
		Accepted = Friend,
		ACCEPTED = Friend,
		MutualFriendship = Friend,
		CONFIRMED = Friend,
		NOT_FRIENDS = Empty,
		PENDING_FRIEND_RECEIVED = IncomingRequest,
		PENDING_FRIEND_SENT = OutgoingRequest,
		Recommended = Suggested
	}
}
