using System.IO;

// A fighter of the player's fleets: its craft, what it is doing and what it hates.
public struct UnitComponent : IPoolElement
{
	public int id;

	public int craftId;

	public EUnitBehavior behavior;

	public HatredList hatred;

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
		this.craftId = 0;
		this.behavior = EUnitBehavior.None;
		this.hatred = default(HatredList);
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.craftId);
		w.Write((int)this.behavior);
		this.hatred.Export(w);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.craftId = r.ReadInt32();
		this.behavior = (EUnitBehavior)r.ReadInt32();
		this.hatred.Import(r);
	}
}
