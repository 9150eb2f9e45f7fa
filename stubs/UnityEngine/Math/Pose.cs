// Stands in for Unity's engine: a position with a rotation.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Pose
	{
		public Vector3 position;
		public Quaternion rotation;

		public Pose(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		public Pose GetTransformedBy(Pose lhs)
		{
			return new Pose(lhs.position + lhs.rotation * this.position, lhs.rotation * this.rotation);
		}

		public static Pose identity
		{
			get { return new Pose(Vector3.zero, Quaternion.identity); }
		}

		public Vector3 forward
		{
			get { return this.rotation * Vector3.forward; }
		}

		public Vector3 up
		{
			get { return this.rotation * Vector3.up; }
		}

		public Vector3 right
		{
			get { return this.rotation * Vector3.right; }
		}
	}
}
