// Stand-in for Unity's RectOffset (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public class RectOffset
	{
		public int left { get; set; }

		public int right { get; set; }

		public int top { get; set; }

		public int bottom { get; set; }
	}
}
