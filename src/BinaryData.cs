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
}
