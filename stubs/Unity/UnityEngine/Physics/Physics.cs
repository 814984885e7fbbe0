// Stand-in for Unity's Physics (UnityEngine), written from what the game calls: rays against the bounds of the enabled colliders.
namespace UnityEngine
{
	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			Ray ray = new Ray(origin, direction);
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (Collider collider in Object.FindObjectsOfType<Collider>())
			{
				float distance;
				Bounds bounds = collider.bounds;
				if (!collider.enabled || !collider.gameObject.activeInHierarchy || (layerMask & (1 << collider.gameObject.layer)) == 0
					|| !bounds.IntersectRay(ray, out distance) || distance > maxDistance || (found && distance >= hitInfo.distance))
				{
					continue;
				}
				Vector3 point = ray.GetPoint(distance);
				Vector3 min = bounds.min;
				Vector3 size = bounds.size;
				hitInfo.collider = collider;
				hitInfo.distance = distance;
				hitInfo.point = point;
				hitInfo.textureCoord2 = new Vector2(size.x > 0f ? (point.x - min.x) / size.x : 0f, size.z > 0f ? (point.z - min.z) / size.z : 0f);
				found = true;
			}
			return found;
		}
	}
}
