// Stands in for Unity's rigid bodies: settings and velocities kept; there is no simulation that moves them.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		bool sleeping;

		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public float maxAngularVelocity = 7f;
		public float maxDepenetrationVelocity = 1e10f;
		public Vector3 centerOfMass;
		public bool isKinematic;
		public RigidbodyConstraints constraints;
		public RigidbodyInterpolation interpolation;
		public CollisionDetectionMode collisionDetectionMode;

		public Vector3 position
		{
			get { return this.transform.position; }
			set { this.transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return this.transform.rotation; }
			set { this.transform.rotation = value; }
		}

		// A velocity change applies at once; the other modes would need a physics step.
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (mode == ForceMode.VelocityChange)
				this.velocity += force;
			this.sleeping = false;
		}

		public void Sleep()
		{
			this.sleeping = true;
		}

		public void WakeUp()
		{
			this.sleeping = false;
		}

		public bool IsSleeping()
		{
			return this.sleeping;
		}
	}

	public enum RigidbodyConstraints
	{
		None = 0,
		FreezeRotation = 112,
		FreezeAll = 126
	}

	public enum RigidbodyInterpolation
	{
		None = 0,
		Interpolate = 1
	}

	public enum CollisionDetectionMode
	{
		Discrete = 0,
		Continuous = 1,
		ContinuousSpeculative = 3
	}
}
