public enum SacLocalNotificationType
{
	Expedition,
	DailyReward,
	SpecialEvent,
	PurchaseEvent
}
