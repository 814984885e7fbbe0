// Stand-in for Unity's RaycastHit (UnityEngine), written from what the game calls.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Collider collider { get; internal set; }

		public Vector3 point { get; internal set; }

		public float distance { get; internal set; }

		public Vector2 textureCoord2 { get; internal set; }

		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}
}
