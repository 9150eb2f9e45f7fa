using System.Collections.Generic;
using System.IO;

/// <summary>
/// One connected power network: its poles and the consumers, generators, accumulators and
/// exchangers on them, with last tick's balance. Network 0 holds the consumers no pole covers.
/// </summary>
public class PowerNetwork
{
	public int id;

	public List<PowerNetworkStructures.Node> nodes = new List<PowerNetworkStructures.Node>();

	public List<int> consumers = new List<int>();

	public List<int> generators = new List<int>();

	public List<int> accumulators = new List<int>();

	public List<int> exchangers = new List<int>();

	public long energyCapacity;

	public long energyRequired;

	public long energyServed;

	public long energyAccumulated;

	public long energyExchanged;

	public long energyExchangedInputTotal;

	public long energyExchangedOutputTotal;

	public long energyExport;

	public long energyStored;

	public double consumerRatio;

	public double generaterRatio;

	/// <summary>
	/// Share of this tick's surplus that the planetary shield asks for.
	/// </summary>
	public double exportDemandRatio;

	/// <summary>
	/// Empties the network and gives it a new id; 0 marks a free slot.
	/// </summary>
	public void Reset(int _id)
	{
		this.id = _id;
		this.nodes.Clear();
		this.consumers.Clear();
		this.generators.Clear();
		this.accumulators.Clear();
		this.exchangers.Clear();
		this.energyCapacity = 0L;
		this.energyRequired = 0L;
		this.energyServed = 0L;
		this.energyAccumulated = 0L;
		this.energyExchanged = 0L;
		this.energyExchangedInputTotal = 0L;
		this.energyExchangedOutputTotal = 0L;
		this.energyExport = 0L;
		this.energyStored = 0L;
		this.consumerRatio = 0.0;
		this.generaterRatio = 0.0;
		this.exportDemandRatio = 0.0;
	}

	/// <summary>
	/// Reset must run while the lists still exist, since it clears them. After this the network
	/// cannot be reset, exported or imported.
	/// </summary>
	public void Free()
	{
		this.Reset(0);
		this.nodes = null;
		this.consumers = null;
		this.generators = null;
		this.accumulators = null;
		this.exchangers = null;
	}

	/// <summary>
	/// Writes the count, then the values: [5, 9] becomes 2, 5, 9, twelve bytes.
	/// </summary>
	private static void WriteList(BinaryWriter w, List<int> list)
	{
		w.Write(list.Count);
		for (int i = 0; i < list.Count; i++)
		{
			w.Write(list[i]);
		}
	}

	private static void ReadList(BinaryReader r, List<int> list)
	{
		// Cleared first, so reading into a list already in use replaces its contents rather than
		// appending.
		list.Clear();
		int count = r.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			list.Add(r.ReadInt32());
		}
	}

	/// <summary>
	/// Poles are written with their links as pole ids, which Import turns back into references.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		// Import reads this byte back and ignores it, so both sides must stay in step.
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.nodes.Count);
		foreach (PowerNetworkStructures.Node node in this.nodes)
		{
			w.Write(node.id);
			w.Write(node.x);
			w.Write(node.y);
			w.Write(node.z);
			w.Write(node.connDistance2);
			w.Write(node.coverRadius2);
			w.Write(node.genId);
			w.Write(node.accId);
			w.Write(node.excId);
			WriteList(w, node.consumers);
		}
		// Links go in a second pass so that Import has made every pole before it looks ids up.
		// Each linked id must be a pole of this network, or the lookup throws.
		foreach (PowerNetworkStructures.Node node in this.nodes)
		{
			w.Write(node.conns.Count);
			foreach (PowerNetworkStructures.Node conn in node.conns)
			{
				w.Write(conn.id);
			}
			w.Write(node.lines.Count);
			foreach (PowerNetworkStructures.Node line in node.lines)
			{
				w.Write(line.id);
			}
		}
		WriteList(w, this.consumers);
		WriteList(w, this.generators);
		WriteList(w, this.accumulators);
		WriteList(w, this.exchangers);
		// Only the stored energy and the two ratios are kept. Import leaves the other totals as
		// they were.
		w.Write(this.energyStored);
		w.Write(this.consumerRatio);
		w.Write(this.generaterRatio);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		int count = r.ReadInt32();
		this.nodes.Clear();
		Dictionary<int, PowerNetworkStructures.Node> byId = new Dictionary<int, PowerNetworkStructures.Node>();
		for (int i = 0; i < count; i++)
		{
			PowerNetworkStructures.Node node = new PowerNetworkStructures.Node(r.ReadInt32());
			node.x = r.ReadSingle();
			node.y = r.ReadSingle();
			node.z = r.ReadSingle();
			node.connDistance2 = r.ReadSingle();
			node.coverRadius2 = r.ReadSingle();
			node.genId = r.ReadInt32();
			node.accId = r.ReadInt32();
			node.excId = r.ReadInt32();
			ReadList(r, node.consumers);
			this.nodes.Add(node);
			// With a repeated id, the later pole wins the lookup, though both stay in the list.
			byId[node.id] = node;
		}
		foreach (PowerNetworkStructures.Node node in this.nodes)
		{
			int conns = r.ReadInt32();
			for (int i = 0; i < conns; i++)
			{
				node.conns.Add(byId[r.ReadInt32()]);
			}
			int lines = r.ReadInt32();
			for (int i = 0; i < lines; i++)
			{
				node.lines.Add(byId[r.ReadInt32()]);
			}
		}
		ReadList(r, this.consumers);
		ReadList(r, this.generators);
		ReadList(r, this.accumulators);
		ReadList(r, this.exchangers);
		this.energyStored = r.ReadInt64();
		this.consumerRatio = r.ReadDouble();
		this.generaterRatio = r.ReadDouble();
	}
}
