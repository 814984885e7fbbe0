namespace SAC.Shared.Enums
{
	public enum OperationQueueType
	{
		Inventory,
		None
	}
}
