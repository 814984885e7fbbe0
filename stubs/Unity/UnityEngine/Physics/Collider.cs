// Stand-in for Unity's Collider (UnityEngine): an axis-aligned unit box around its object unless a subclass says otherwise.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, transform.localScale); }
		}
	}
}
