// A turret's range disk as the GPU reads it (24 bytes): position, inner and outer range and the
// turret type.
public struct TurretDiskRD
{
	public float x;

	public float y;

	public float z;

	public float minr;

	public float maxr;

	public uint type;
}
