// Stand-in for Unity's SleepTimeout (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}
}
