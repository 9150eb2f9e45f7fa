using System.IO;

// The mecha's own research lab: the research items it holds, by item id.
public class MechaLab
{
	public Mecha mecha;

	public ItemBundle itemPoints;

	public void Init(Mecha _mecha)
	{
		this.mecha = _mecha;
		this.itemPoints = new ItemBundle();
	}

	public void Free()
	{
		if (this.itemPoints != null)
		{
			this.itemPoints.Free();
			this.itemPoints = null;
		}
		this.mecha = null;
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.itemPoints.items.Count);
		foreach (var pair in this.itemPoints.items)
		{
			w.Write(pair.Key);
			w.Write(pair.Value);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.itemPoints.Clear();
		int count = r.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			int key = r.ReadInt32();
			this.itemPoints.items[key] = r.ReadInt32();
		}
	}
}
