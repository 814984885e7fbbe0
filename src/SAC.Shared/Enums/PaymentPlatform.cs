namespace SAC.Shared.Enums
{
	public enum PaymentPlatform
	{
		GooglePlayStore
	}
}
