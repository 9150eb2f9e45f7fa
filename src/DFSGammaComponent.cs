/*
 * A pooled record of enemy and builder ids, saved as a zero byte and a ushort id, followed by both
 * ints only when id is above 0.
 */
using System.IO;

public struct DFSGammaComponent : IPoolElement
{
	public int id;

	public int enemyId;

	public int builderId;

	public int ID
	{
		get
		{
			return id;
		}
		set
		{
			id = value;
		}
	}

	public void Reset()
	{
		this = default(DFSGammaComponent);
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write((ushort)id);
		if (id > 0)
		{
			w.Write(enemyId);
			w.Write(builderId);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		id = r.ReadUInt16();
		if (id > 0)
		{
			enemyId = r.ReadInt32();
			builderId = r.ReadInt32();
		}
	}

	public void LogicTick(EnemyBuilderComponent[] builderPool)
	{
		// Only reads the builder's state and discards it, so nothing changes.
		_ = builderPool[builderId].state;
	}
}
