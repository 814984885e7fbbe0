public enum PopupType
{
	AllySelection,
	Blitz,
	Confirmation,
	DailyLoginReward,
	FriendInfo,
	LevelUp,
	MissingCurrency,
	Notification,
	Rating,
	Refresh,
	Revive,
	Incentive
}
