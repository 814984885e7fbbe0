// Stand-in for Unity's QualitySettings (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int masterTextureLimit { get; set; }

		public static int vSyncCount { get; set; }
	}
}
