using System.IO;

// A signal tower: its building and the power node it works through.
public struct BeaconComponent : IPoolElement
{
	public int id;

	public int entityId;

	public int pnId;

	public int ID
	{
		get
		{
			return this.id;
		}
		set
		{
			this.id = value;
		}
	}

	public void Reset()
	{
		this.id = 0;
		this.entityId = 0;
		this.pnId = 0;
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.pnId);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.pnId = r.ReadInt32();
	}
}
