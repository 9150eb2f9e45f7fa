using System.Collections.Generic;
using System.IO;
using UnityEngine;

// A node of a Dyson sphere layer. It is built from structure points (sp, by rockets) for itself
// and for its half of every frame it joins, and from cell points (cp, by absorbed sails) for its
// share of every shell around it.
public class DysonNode
{
	public int id;

	public int protoId;

	public int layerId;

	public bool reserved;

	public Vector3 pos;

	public int sp;

	public int spMax;

	public int rid;

	public int modelIdx;

	public Color32 color;

	public List<DysonFrame> frames = new List<DysonFrame>();

	public List<DysonShell> shells = new List<DysonShell>();

	// Structure and cell points ordered (a rocket or a sail on its way) but not yet built.
	public int spOrdered;

	public int cpOrdered;

	public int totalSp;

	public int totalSpMax;

	public int totalCp;

	public int totalCpMax;

	public int spReqOrder => this.totalSpMax - this.totalSp - this.spOrdered;

	public int cpReqOrder => this.totalCpMax - this.totalCp - this.cpOrdered;

	public void SetEmpty()
	{
		this.id = 0;
		this.protoId = 0;
		this.layerId = 0;
		this.reserved = false;
		this.pos = Vector3.zero;
		this.sp = 0;
		this.spMax = 0;
		this.rid = 0;
		this.modelIdx = 0;
		this.color = new Color32(0, 0, 0, 0);
		this.frames.Clear();
		this.shells.Clear();
		this.spOrdered = 0;
		this.cpOrdered = 0;
		this.totalSp = 0;
		this.totalSpMax = 0;
		this.totalCp = 0;
		this.totalCpMax = 0;
	}

	public void Free()
	{
		this.SetEmpty();
	}

	public static DysonFrame FrameBetween(DysonNode nodeA, DysonNode nodeB)
	{
		if (nodeA == null || nodeB == null)
		{
			return null;
		}
		List<DysonFrame> list = nodeA.frames;
		for (int i = 0; i < list.Count; i++)
		{
			DysonFrame frame = list[i];
			if ((frame.nodeA == nodeA && frame.nodeB == nodeB) || (frame.nodeA == nodeB && frame.nodeB == nodeA))
			{
				return frame;
			}
		}
		return null;
	}

	// This node's share of a frame: the sp it has built there.
	private int FrameSp(DysonFrame frame)
	{
		return (frame.nodeA == this) ? frame.spA : frame.spB;
	}

	public void RecalcSpReq()
	{
		int total = this.sp;
		int totalMax = this.spMax;
		for (int i = 0; i < this.frames.Count; i++)
		{
			total += this.FrameSp(this.frames[i]);
			totalMax += this.frames[i].spMax / 2;
		}
		this.totalSp = total;
		this.totalSpMax = totalMax;
	}

	public void RecalcCpReq()
	{
		int total = 0;
		int totalMax = 0;
		for (int i = 0; i < this.shells.Count; i++)
		{
			DysonShell shell = this.shells[i];
			int index;
			if (shell.nodecps == null || shell.nodeIndexMap == null || !shell.nodeIndexMap.TryGetValue(this.id, out index))
			{
				continue;
			}
			total += shell.nodecps[index];
			totalMax += (shell.vertsqOffset[index + 1] - shell.vertsqOffset[index]) * shell.cpPerVertex;
		}
		this.totalCp = total;
		this.totalCpMax = totalMax;
	}

	public void OrderConstructSp()
	{
		this.spOrdered++;
	}

	// Builds one structure point: the node itself first, then its side of a frame. Returns what
	// was built, or null when nothing needed it.
	public object ConstructSp()
	{
		if (this.spOrdered > 0)
		{
			this.spOrdered--;
		}
		if (this.sp < this.spMax)
		{
			this.sp++;
			this.totalSp++;
			return this;
		}
		for (int i = 0; i < this.frames.Count; i++)
		{
			DysonFrame frame = this.frames[i];
			int half = frame.spMax / 2;
			if (frame.nodeA == this && frame.spA < half)
			{
				frame.spA++;
				this.totalSp++;
				return frame;
			}
			if (frame.nodeB == this && frame.spB < half)
			{
				frame.spB++;
				this.totalSp++;
				return frame;
			}
		}
		return null;
	}

	// Asks the swarm for sails to absorb, one per cell point still wanted.
	public void OrderConstructCp(long gameTick, DysonSwarm swarm)
	{
		while (this.cpReqOrder > 0 && swarm.AbsorbSail(this, gameTick))
		{
			this.cpOrdered++;
		}
	}

	public void CancelOrderConstructCp()
	{
		if (this.cpOrdered > 0)
		{
			this.cpOrdered--;
		}
	}

	// Builds one cell point into the first shell around this node that still wants one.
	public DysonShell ConstructCp()
	{
		if (this.cpOrdered > 0)
		{
			this.cpOrdered--;
		}
		for (int i = 0; i < this.shells.Count; i++)
		{
			DysonShell shell = this.shells[i];
			int index;
			if (shell.nodecps == null || shell.nodeIndexMap == null || !shell.nodeIndexMap.TryGetValue(this.id, out index))
			{
				continue;
			}
			int max = (shell.vertsqOffset[index + 1] - shell.vertsqOffset[index]) * shell.cpPerVertex;
			if (shell.nodecps[index] < max && shell.Construct(index, false))
			{
				this.totalCp++;
				return shell;
			}
		}
		return null;
	}

	// Energy a tick from the sp built in this node and in its sides of frames.
	public long EnergyGenCurrentTick(int energyGenPerNode, int energyGenPerFrame)
	{
		long gen = (long)this.sp * (long)energyGenPerNode;
		if (energyGenPerFrame != 0)
		{
			for (int i = 0; i < this.frames.Count; i++)
			{
				gen += (long)this.FrameSp(this.frames[i]) * (long)energyGenPerFrame;
			}
		}
		return gen;
	}

	// Looks for a loop of frames back to this node through the given nodes; the loop found is put
	// in cycle. Returns 1 when there is one, 0 otherwise.
	public int FindCycle(List<DysonNode> cycle, List<DysonNode> allowed)
	{
		cycle.Clear();
		Dictionary<DysonNode, DysonNode> parent = new Dictionary<DysonNode, DysonNode>();
		Queue<DysonNode> queue = new Queue<DysonNode>();
		// Breadth-first from each neighbour of this node, without using the first frame, gives
		// the shortest loop back to this node.
		for (int first = 0; first < this.frames.Count; first++)
		{
			DysonFrame start = this.frames[first];
			DysonNode startNode = (start.nodeA == this) ? start.nodeB : start.nodeA;
			if (startNode == null || !allowed.Contains(startNode))
			{
				continue;
			}
			parent.Clear();
			queue.Clear();
			parent[startNode] = null;
			queue.Enqueue(startNode);
			while (queue.Count > 0)
			{
				DysonNode node = queue.Dequeue();
				for (int i = 0; i < node.frames.Count; i++)
				{
					DysonFrame frame = node.frames[i];
					if (frame == start)
					{
						continue;
					}
					DysonNode next = (frame.nodeA == node) ? frame.nodeB : frame.nodeA;
					if (next == this)
					{
						cycle.Add(this);
						List<DysonNode> path = new List<DysonNode>();
						for (DysonNode n = node; n != null; n = parent[n])
						{
							path.Add(n);
						}
						path.Reverse();
						cycle.AddRange(path);
						return 1;
					}
					if (next == null || parent.ContainsKey(next) || !allowed.Contains(next))
					{
						continue;
					}
					parent[next] = node;
					queue.Enqueue(next);
				}
			}
		}
		return 0;
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.protoId);
		w.Write(this.layerId);
		w.Write(this.reserved);
		w.Write(this.pos.x);
		w.Write(this.pos.y);
		w.Write(this.pos.z);
		w.Write(this.sp);
		w.Write(this.spMax);
		w.Write(this.rid);
		w.Write(this.spOrdered);
		w.Write(this.cpOrdered);
		w.Write(this.color.r);
		w.Write(this.color.g);
		w.Write(this.color.b);
		w.Write(this.color.a);
	}

	public void Import(BinaryReader r)
	{
		this.SetEmpty();
		r.ReadByte();
		this.id = r.ReadInt32();
		this.protoId = r.ReadInt32();
		this.layerId = r.ReadInt32();
		this.reserved = r.ReadBoolean();
		this.pos.x = r.ReadSingle();
		this.pos.y = r.ReadSingle();
		this.pos.z = r.ReadSingle();
		this.sp = r.ReadInt32();
		this.spMax = r.ReadInt32();
		this.rid = r.ReadInt32();
		this.spOrdered = r.ReadInt32();
		this.cpOrdered = r.ReadInt32();
		this.color.r = r.ReadByte();
		this.color.g = r.ReadByte();
		this.color.b = r.ReadByte();
		this.color.a = r.ReadByte();
	}

	// A blueprint keeps the node's shape and colour; progress starts from nothing.
	public void ExportAsBlueprint(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.protoId);
		w.Write(this.reserved);
		w.Write(this.pos.x);
		w.Write(this.pos.y);
		w.Write(this.pos.z);
		w.Write(this.spMax);
		w.Write(this.color.r);
		w.Write(this.color.g);
		w.Write(this.color.b);
		w.Write(this.color.a);
	}

	public void ImportAsBlueprint(BinaryReader r, DysonSphere sphere, int _layerId)
	{
		this.SetEmpty();
		r.ReadByte();
		this.layerId = _layerId;
		this.id = r.ReadInt32();
		this.protoId = r.ReadInt32();
		this.reserved = r.ReadBoolean();
		this.pos.x = r.ReadSingle();
		this.pos.y = r.ReadSingle();
		this.pos.z = r.ReadSingle();
		this.spMax = r.ReadInt32();
		this.color.r = r.ReadByte();
		this.color.g = r.ReadByte();
		this.color.b = r.ReadByte();
		this.color.a = r.ReadByte();
	}
}
