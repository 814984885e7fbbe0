// Stand-in for Unity's RectOffset (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public class RectOffset
	{
		public int right { get; set; }
	}
}
