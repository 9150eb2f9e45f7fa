using System.IO;
using UnityEngine;

// A rocket flying from a silo on planetId to a Dyson node, carrying one structure point. t at or
// below 0 is the flight, above 0 the final approach.
public struct DysonRocket
{
	public int id;

	public int planetId;

	public VectorLF3 uPos;

	public Quaternion uRot;

	public Vector3 uVel;

	public float uSpeed;

	public Vector3 launch;

	public float t;

	public int nodeLayerId;

	public int nodeId;

	public DysonNode node;

	public void SetEmpty()
	{
		this = default(DysonRocket);
	}

	// Ties the rocket to its target node; a node that is not in the sphere leaves node null.
	public void GiveRefNode(DysonSphere sphere, DysonNode _node)
	{
		this.node = null;
		this.nodeLayerId = 0;
		this.nodeId = 0;
		if (_node == null)
		{
			return;
		}
		this.node = sphere.FindNode(_node.layerId, _node.id);
		if (this.node != null)
		{
			this.nodeLayerId = this.node.layerId;
			this.nodeId = this.node.id;
		}
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.planetId);
		w.Write(this.uPos.x);
		w.Write(this.uPos.y);
		w.Write(this.uPos.z);
		w.Write(this.uRot.x);
		w.Write(this.uRot.y);
		w.Write(this.uRot.z);
		w.Write(this.uRot.w);
		w.Write(this.uVel.x);
		w.Write(this.uVel.y);
		w.Write(this.uVel.z);
		w.Write(this.uSpeed);
		w.Write(this.launch.x);
		w.Write(this.launch.y);
		w.Write(this.launch.z);
		w.Write(this.t);
		w.Write(this.nodeLayerId);
		w.Write(this.nodeId);
	}

	public void Import(BinaryReader r, DysonSphere sphere)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.planetId = r.ReadInt32();
		this.uPos.x = r.ReadDouble();
		this.uPos.y = r.ReadDouble();
		this.uPos.z = r.ReadDouble();
		this.uRot.x = r.ReadSingle();
		this.uRot.y = r.ReadSingle();
		this.uRot.z = r.ReadSingle();
		this.uRot.w = r.ReadSingle();
		this.uVel.x = r.ReadSingle();
		this.uVel.y = r.ReadSingle();
		this.uVel.z = r.ReadSingle();
		this.uSpeed = r.ReadSingle();
		this.launch.x = r.ReadSingle();
		this.launch.y = r.ReadSingle();
		this.launch.z = r.ReadSingle();
		this.t = r.ReadSingle();
		this.nodeLayerId = r.ReadInt32();
		this.nodeId = r.ReadInt32();
		this.node = (this.id > 0) ? sphere.FindNode(this.nodeLayerId, this.nodeId) : null;
	}
}
