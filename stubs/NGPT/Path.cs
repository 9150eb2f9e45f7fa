// Replaces the NGPT path library: a path is a chain of cubic Bezier segments; a location on it is
// a segment and the curve parameter inside that segment.
using UnityEngine;

namespace NGPT
{
	public abstract class Path : MonoBehaviour
	{
		public struct Location
		{
			// Which way along the path a location is sought from; Undefined searches the whole path.
			public enum Direction
			{
				Undefined = -1
			}

			public int segment;

			public float t;
		}
	}
}
