using System.IO;

/// <summary>
/// One player's record in a cluster, as the Milky Way server sends it. A zero seedKey is the null
/// record; isAnon is non-zero when the player uploaded without a name.
/// </summary>
public struct ClusterPlayerData
{
	public long seedKey;

	public string name;

	public long genCap;

	public byte isAnon;

	public bool IsNull()
	{
		return this.seedKey == 0L;
	}

	public void SetNull()
	{
		this = default(ClusterPlayerData);
	}

	public void Import(BinaryReader r)
	{
		this.seedKey = r.ReadInt64();
		this.name = r.ReadString();
		this.genCap = r.ReadInt64();
		this.isAnon = r.ReadByte();
	}
}
