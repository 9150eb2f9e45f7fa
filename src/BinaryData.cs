using System.IO;

/// <summary>
/// Base of the data objects that save themselves to a binary stream and read themselves back.
/// </summary>
public abstract class BinaryData
{
	public abstract void Export(BinaryWriter w);

	public abstract void Import(BinaryReader r);
}
