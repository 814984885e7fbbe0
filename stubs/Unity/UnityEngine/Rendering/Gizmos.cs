// Stand-in for Unity's Gizmos (UnityEngine), written from what the game calls: draws nothing.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawCube(Vector3 center, Vector3 size)
		{
		}
	}
}
