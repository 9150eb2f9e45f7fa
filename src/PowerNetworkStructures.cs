using System.Collections.Generic;

/// <summary>
/// The graph power networks are worked out on.
/// </summary>
public class PowerNetworkStructures
{
	/// <summary>
	/// A pole in a network: its place, reach, the poles it links to (conns), the wires drawn to
	/// some of them (lines), the consumers it covers and the generator, accumulator or exchanger
	/// built into it. Lists are kept sorted by id.
	/// </summary>
	public class Node
	{
		public int id;

		public float x;

		public float y;

		public float z;

		public float connDistance2;

		public float coverRadius2;

		public int genId;

		public int accId;

		public int excId;

		public List<Node> conns = new List<Node>();

		public List<Node> lines = new List<Node>();

		public List<int> consumers = new List<int>();

		/// <summary>
		/// Visit mark for flood fills.
		/// </summary>
		public bool flag;

		public Node(int _id)
		{
			this.id = _id;
		}
	}
}
