namespace SAC.Shared.Enums
{
	public enum EventNotificationType
	{
		None,
		PurchaseAndEvent,
		Event
	}
}
