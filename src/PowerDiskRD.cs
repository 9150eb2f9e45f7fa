/// <summary>
/// One power coverage disk as the power renderer uploads it: the network id, centre and radius, 20 bytes.
/// </summary>
public struct PowerDiskRD
{
	public uint netId;

	public float x;

	public float y;

	public float z;

	public float r;
}
