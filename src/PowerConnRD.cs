/// <summary>
/// One power line as the power renderer uploads it: the network id and the two end points, 28 bytes.
/// </summary>
public struct PowerConnRD
{
	public uint netId;

	public float x0;

	public float y0;

	public float z0;

	public float x1;

	public float y1;

	public float z1;
}
