namespace SAC.Client
{
	public static class DateConst
	{
		public const int ONE_DAY_IN_SECONDS = 86400;
	}
}
