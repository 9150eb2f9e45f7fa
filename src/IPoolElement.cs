using System.IO;

/// <summary>
/// An element of DataPool or ObjectPool: it carries its own slot id (0 when free), can be reset
/// to empty and saves itself.
/// </summary>
public interface IPoolElement
{
	int ID { get; set; }

	void Reset();

	void Export(BinaryWriter w);

	void Import(BinaryReader r);
}
