// Replaces the NGPT path library's BezierPath: nodes with a middle control point and a back and a
// forward tangent, joined by cubic Bezier segments, measured by arc length.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NGPT
{
	public class BezierPath : Path
	{
		[Serializable]
		public struct Node
		{
			public Vector3 middle;

			public Vector3 back;

			public Vector3 forward;
		}

		// Control points are in the path object's local space; tangents are offsets from the middle point.
		public List<Node> nodes = new List<Node>();

		// Largest error allowed in a segment's measured length, in local units.
		public float localLengthError = 0.01f;

		// Per segment: the curve parameters of its samples and the arc length from the path start to each.
		private float[][] sampleT;

		private float[][] sampleLength;

		private float totalLength;

		public int nodeCount => this.nodes.Count;

		public float length
		{
			get
			{
				this.EnsureSamples();
				return this.totalLength;
			}
		}

		// A new node at index, placed halfway between its neighbours (or next to the only one).
		public void InsertNode(int index)
		{
			Node node = default(Node);
			if (this.nodes.Count > 0)
			{
				Node next = this.nodes[Mathf.Min(index, this.nodes.Count - 1)];
				Node prev = this.nodes[Mathf.Max(index - 1, 0)];
				node.middle = index > 0 && index < this.nodes.Count ? (prev.middle + next.middle) * 0.5f : next.middle;
				node.back = next.back;
				node.forward = next.forward;
			}
			this.nodes.Insert(index, node);
			this.sampleT = null;
		}

		public void SetMiddleControlPoint(int index, Vector3 point, Space space)
		{
			Node node = this.nodes[index];
			node.middle = space == Space.World ? this.transform.InverseTransformPoint(point) : point;
			this.nodes[index] = node;
			this.sampleT = null;
		}

		public void SetBackTangent(int index, Vector3 tangent, Space space)
		{
			Node node = this.nodes[index];
			node.back = space == Space.World ? this.transform.InverseTransformVector(tangent) : tangent;
			this.nodes[index] = node;
			this.sampleT = null;
		}

		public void SetForwardTangent(int index, Vector3 tangent, Space space)
		{
			Node node = this.nodes[index];
			node.forward = space == Space.World ? this.transform.InverseTransformVector(tangent) : tangent;
			this.nodes[index] = node;
			this.sampleT = null;
		}

		// Measures every segment, halving its steps until the measured length changes by less than localLengthError.
		public void ValidateSamples()
		{
			int segmentCount = Mathf.Max(this.nodes.Count - 1, 0);
			this.sampleT = new float[segmentCount][];
			this.sampleLength = new float[segmentCount][];
			float start = 0f;
			for (int s = 0; s < segmentCount; s++)
			{
				int steps = 8;
				float previous = this.PolylineLength(s, steps);
				while (steps < 4096)
				{
					float finer = this.PolylineLength(s, steps * 2);
					steps *= 2;
					bool settled = Mathf.Abs(finer - previous) < Mathf.Max(this.localLengthError, 1E-05f);
					previous = finer;
					if (settled)
					{
						break;
					}
				}
				float[] ts = new float[steps + 1];
				float[] ls = new float[steps + 1];
				Vector3 last = this.Evaluate(s, 0f);
				ls[0] = start;
				for (int i = 1; i <= steps; i++)
				{
					ts[i] = (float)i / steps;
					Vector3 p = this.Evaluate(s, ts[i]);
					ls[i] = ls[i - 1] + (p - last).magnitude;
					last = p;
				}
				this.sampleT[s] = ts;
				this.sampleLength[s] = ls;
				start = ls[steps];
			}
			this.totalLength = start;
		}

		// The location at a distance along the path from its start, clamped to the path; the search starts at segment hint when one is given.
		public Path.Location GetLocationByLength(float length, int hint = -1, Space space = Space.Self)
		{
			this.EnsureSamples();
			Path.Location location = default(Path.Location);
			int segmentCount = this.sampleT.Length;
			if (segmentCount == 0)
			{
				return location;
			}
			length = Mathf.Clamp(length, 0f, this.totalLength);
			int s = hint >= 0 && hint < segmentCount ? hint : 0;
			while (s > 0 && length < this.sampleLength[s][0])
			{
				s--;
			}
			while (s < segmentCount - 1 && length > this.sampleLength[s][this.sampleLength[s].Length - 1])
			{
				s++;
			}
			float[] ls = this.sampleLength[s];
			int hi = Array.BinarySearch(ls, length);
			if (hi < 0)
			{
				hi = ~hi;
			}
			hi = Mathf.Clamp(hi, 1, ls.Length - 1);
			int lo = hi - 1;
			float span = ls[hi] - ls[lo];
			float f = span > 0f ? (length - ls[lo]) / span : 0f;
			location.segment = s;
			location.t = Mathf.Lerp(this.sampleT[s][lo], this.sampleT[s][hi], f);
			return location;
		}

		public Path.Location GetLocationByLength(float length, Path.Location.Direction direction, Space space)
		{
			return this.GetLocationByLength(length, -1, space);
		}

		public Vector3 GetPoint(Path.Location location, Space space = Space.Self)
		{
			Vector3 p = this.nodes.Count == 1 ? this.nodes[0].middle : this.nodes.Count == 0 ? Vector3.zero : this.Evaluate(location.segment, location.t);
			return space == Space.World ? this.transform.TransformPoint(p) : p;
		}

		// The derivative of the curve by its parameter at the location.
		public Vector3 GetDerivative(Path.Location location, Space space = Space.Self)
		{
			Vector3 d = this.nodes.Count < 2 ? Vector3.zero : this.Derivative(location.segment, location.t);
			return space == Space.World ? this.transform.TransformVector(d) : d;
		}

		// The unit direction of travel at the location.
		public Vector3 GetTangent(Path.Location location, Space space = Space.Self)
		{
			return this.GetDerivative(location, space).normalized;
		}

		private void EnsureSamples()
		{
			if (this.sampleT == null)
			{
				this.ValidateSamples();
			}
		}

		private void Controls(int segment, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
		{
			Node a = this.nodes[segment];
			Node b = this.nodes[segment + 1];
			p0 = a.middle;
			p1 = a.middle + a.forward;
			p2 = b.middle + b.back;
			p3 = b.middle;
		}

		private Vector3 Evaluate(int segment, float t)
		{
			this.Controls(segment, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
			float u = 1f - t;
			return p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
		}

		private Vector3 Derivative(int segment, float t)
		{
			this.Controls(segment, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
			float u = 1f - t;
			return (p1 - p0) * (3f * u * u) + (p2 - p1) * (6f * u * t) + (p3 - p2) * (3f * t * t);
		}

		private float PolylineLength(int segment, int steps)
		{
			float sum = 0f;
			Vector3 last = this.Evaluate(segment, 0f);
			for (int i = 1; i <= steps; i++)
			{
				Vector3 p = this.Evaluate(segment, (float)i / steps);
				sum += (p - last).magnitude;
				last = p;
			}
			return sum;
		}
	}
}
