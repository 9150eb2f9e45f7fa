using System.IO;

/// <summary>
/// Base of the data objects that save themselves to a binary stream and read themselves back.
/// </summary>
public abstract class BinaryData
{
	public abstract void Export(BinaryWriter w);

	public abstract void Import(BinaryReader r);

	// Reads the object back from bytes that Export wrote.
	public void FromByte(byte[] data)
	{
		using (MemoryStream stream = new MemoryStream(data))
		using (BinaryReader r = new BinaryReader(stream))
		{
			this.Import(r);
		}
	}

	// Makes other a copy of this object through Export and Import.
	public void CopyTo(BinaryData other)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			using (BinaryWriter w = new BinaryWriter(stream))
			{
				this.Export(w);
			}
			other.FromByte(stream.ToArray());
		}
	}
}
