// Stands in for Unity's rigid bodies: settings and velocities kept; at the fixed step a body moves by its velocity
// and stops on the solid colliders that no body carries, losing its velocity into them (no friction, joints or
// collisions between bodies).
using System;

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

		internal Rigidbody()
		{
			Physics.bodies.Add(this);
		}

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

		// Moves as a point: put back on the surface it meets, it slides on along it with what is left of the step.
		internal void Move(float dt)
		{
			// Frozen in x, y and z, it stays.
			if (((int)this.constraints & 14) == 14)
				return;
			Vector3 p = this.transform.position;
			Vector3 move = this.velocity * dt;
			for (int i = 0; i < 3 && move.sqrMagnitude > 1e-12f; i++)
			{
				float length = move.magnitude;
				Vector3 dir = move / length;
				RaycastHit hit;
				if (!Physics.Cast(p, dir, 0f, length + Physics.skin, -1, QueryTriggerInteraction.Ignore, this, out hit))
				{
					p += move;
					break;
				}
				Vector3 n = hit.normal;
				p = hit.point + n * Physics.skin;
				float into = Vector3.Dot(this.velocity, n);
				if (into < 0f)
					this.velocity -= n * into;
				move = dir * Math.Max(length - hit.distance, 0f);
				move -= n * Vector3.Dot(move, n);
			}
			this.transform.position = p;
		}

		// A body put to sleep stops.
		public void Sleep()
		{
			this.sleeping = true;
			this.velocity = Vector3.zero;
			this.angularVelocity = Vector3.zero;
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
