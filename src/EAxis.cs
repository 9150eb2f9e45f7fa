// Axis or axis pair that a voxel filter works along; stored as a byte.
public enum EAxis
{
	None = 0,
	X = 1,
	Y = 2,
	Z = 3,
	XY = 4,
	XZ = 5,
	YX = 6,
	YZ = 7,
	ZX = 8,
	ZY = 9
}
