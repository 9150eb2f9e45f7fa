// Voxel filter class id as VoxelFilter.CreateInstance takes it.
public enum FilterType
{
	Curve = 1,
	Fan = 2,
	Extrude = 3
}
