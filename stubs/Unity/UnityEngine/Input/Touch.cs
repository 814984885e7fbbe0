// Stand-in for Unity's Touch (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public struct Touch
	{
		public Vector2 position { get; set; }
	}
}
