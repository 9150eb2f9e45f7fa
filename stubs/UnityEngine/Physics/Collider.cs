// Stands in for Unity's colliders: shape settings kept; there is no physics world, so a ray finds nothing but a sphere,
// which it meets by plain geometry.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			return false;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = new Vector3(1f, 1f, 1f);
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		// The ray's first meeting with the sphere's surface, from outside or inside, within maxDistance.
		public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			Vector3 s = this.transform.lossyScale;
			float r = this.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			Vector3 c = this.transform.TransformPoint(this.center);
			Vector3 d = ray.direction;
			Vector3 oc = ray.origin - c;
			float b = Vector3.Dot(oc, d);
			float disc = b * b - (oc.sqrMagnitude - r * r);
			if (disc < 0f)
				return false;
			float q = Mathf.Sqrt(disc);
			float t = -b - q >= 0f ? -b - q : -b + q;
			if (t < 0f || t > maxDistance)
				return false;
			hitInfo.distance = t;
			hitInfo.point = ray.origin + d * t;
			hitInfo.normal = (hitInfo.point - c).normalized;
			hitInfo.collider = this;
			return true;
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		public bool convex;
	}
}
