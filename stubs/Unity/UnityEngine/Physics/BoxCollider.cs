// Stand-in for Unity's BoxCollider (UnityEngine): a box of the given centre and size, axis-aligned in the world.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }

		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds
		{
			get { return new Bounds(transform.position + center, Vector3.Scale(size, transform.localScale)); }
		}
	}
}
